/*
 * Accepts passive-mode FTP data connections and hands each one to a ticket registered earlier for
 * the connecting client's IP address. Register, called by the command side, gets or creates the
 * per-address state in the shared dictionary and issues a ticket from it. ProcessAsync looks up
 * the connecting address, releases a ticket and gives it the raw socket stream. It clears the
 * wrapper's ownership flag before passing the inner stream on.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Lorvara.IO;

namespace Lorvara.Net
{
	public class FtpPasvServer : TcpServer
	{
		/// <summary>
		/// Keyed by the client IP address as an upper-cased string, so every command session from
		/// one address shares one state; data connections are matched by address only, not by port.
		/// </summary>
		private ConcurrentDictionary<string, FtpPasvState> mReg = new ConcurrentDictionary<string, FtpPasvState>();
				
		protected override void CreateServerSocket(IPEndPoint ep)
		{
			mServerSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			mServerSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.IpTimeToLive, true);
			mServerSocket.Bind(ep);
			mServerSocket.Listen(100);		
		}

		public FtpPasvTicket Register(IPEndPoint remoteEndPoint)
		{
			// Returns null while stopped; the PASV handler turns that null into a 425 reply.
			return IsRunning ? mReg.GetOrAdd(remoteEndPoint.Address.ToString().ToUpperInvariant(), _ => new FtpPasvState()).CreateTicket() : null;
		}

		public override void Stop()
		{
			base.Stop();
			mReg.Clear();
		}

		protected override void ProcessAsync(Socket sock, Stream strm)
		{
			if(!IsRunning)
				return;
			FtpPasvState td;
			// Connections from an address with no registered state, or with no ticket left, are
			// dropped by returning.
			if(!mReg.TryGetValue(((IPEndPoint) sock.RemoteEndPoint).Address.ToString().ToUpperInvariant(), out td))
				return;
			var tc = td.ReleaseTicket();
			if(tc == null)
				return;

			// steal the base stream from our temporary WrapperStream
			var w = ((WrapperStream) strm);
			w.OwnsStream = false;
			tc.Stream = w.BaseStream;


			tc.Set();
		}

		protected override Stream CreateStream(Socket sock)
		{
			return new WrapperStream(base.CreateStream(sock), true);
		}

	}
}
