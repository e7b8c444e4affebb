/*
 * Receives UDP datagrams on one bound IPv4 socket and passes each one to a caller-supplied
 * callback. The callback gets a fresh buffer, the byte count and the sender. Each completed
 * receive posts the next on the same socket, so receiving continues until Stop or a restart
 * replaces the socket. Sending uses the same socket.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace Lorvara.Net
{
  public class UdpServer : IDisposable
  {
    private class UdpState
    {
      public byte[] Data;
      /// <summary>
      /// Called with the buffer, the number of bytes received and the sender's endpoint.
      /// </summary>
      public Action<byte[], int, IPEndPoint> Callback;
      public EndPoint EndPoint;
      /// <summary>
      /// Compared with the current socket to tell whether the server was stopped or restarted since
      /// this receive was posted.
      /// </summary>
      public Socket Socket;
      
      public UdpState(byte[] pData, Action<byte[], int, IPEndPoint> pCallback, EndPoint pEndPoint)
	    {
        Data = pData;
        Callback = pCallback;
        EndPoint = pEndPoint;
      }
    }

    #region Private variables

    private Socket mSocket;
    
    #endregion
		#region Constructors

		~UdpServer()
		{
			Dispose(false);
		}

		public IPEndPoint LocalEndPoint
		{
			get { return (IPEndPoint)mSocket.LocalEndPoint; }
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			Stop();
		}

		#endregion
		#region Public methods
		
		public void Start(int pPort, Action<byte[], int, IPEndPoint> pReceiveCallback)
		{
			Start(IPAddress.Any, pPort, 1024, pReceiveCallback);
		}

		public void Start(int pPort, int pBufferLength, Action<byte[], int, IPEndPoint> pReceiveCallback)
		{
			Start(IPAddress.Any, pPort, pBufferLength, pReceiveCallback);
		}

		public void Start(IPAddress pAddress, int pPort, int pBufferLength, Action<byte[], int, IPEndPoint> pReceiveCallback)
		{
			Start(new IPEndPoint(pAddress, pPort), pBufferLength, pReceiveCallback);
		}
		
		public void Start(IPEndPoint pLocalEndPoint, int pBufferLength, Action<byte[], int, IPEndPoint> pReceiveCallback)
		{
			// Lengths below 1 fall back to 1024 bytes, the size the shortest overload uses.
			if (pBufferLength < 1)
			{
				pBufferLength = 1024;
			}
			
			lock (this)
			{
				Stop();
				
				mSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

				try
				{
				  mSocket.Bind(pLocalEndPoint);				
				}
				catch (Exception)
				{
				  // Disposes the unbound socket so a failed start leaves the server stopped.
				  Stop();
				  throw;
				}
				
			  BeginReceiveFrom(pBufferLength, pReceiveCallback);
			}
		}
		
		public void Stop()
		{
			// Hard stop.
			lock (this)
			{
				if (mSocket != null)
				{
					mSocket.Dispose();
					mSocket = null;
				}
			}
		}
		
		private void BeginReceiveFrom(int pBufferLength, Action<byte[], int, IPEndPoint> pReceiveCallback)
		{
		  // Each receive gets its own buffer, so the next receive, posted before the callback
		  // runs, cannot overwrite data the callback is reading.
		  var buffer = new byte[pBufferLength];

		  // Placeholder that EndReceiveFrom replaces with the sender's address.
		  var endPoint = (EndPoint) new IPEndPoint(IPAddress.Any, 0);
		  mSocket.BeginReceiveFrom(buffer, 0, buffer.Length, SocketFlags.None, ref endPoint, ReceiveFromCallback, new UdpState(buffer, pReceiveCallback, endPoint) { Socket = mSocket });
		}
		
		private void ReceiveFromCallback(IAsyncResult ar)
		{
		  var state = ar.AsyncState as UdpState;

		  try
		  {
		    // The next receive is posted before this one ends, so listening continues even if the
		    // callback throws. After Stop, or a restart on a new socket, the chain ends.
		    lock (this)
		      if (state.Socket == mSocket)
		        BeginReceiveFrom(state.Data.Length, state.Callback);
			}
			catch
			{
			}

			try
			{
			  // Errors, including those after Stop disposes the socket, are dropped without
			  // calling the callback.
			  var len = state.Socket.EndReceiveFrom(ar, ref state.EndPoint);
			
			  state.Callback(state.Data, len, (IPEndPoint)state.EndPoint);
			}
			catch
			{
			}
		}
		
		public void Send(byte[] data, IPAddress remoteAddress, int remotePort)
		{
		  Send(data, new IPEndPoint(remoteAddress, remotePort));
		}

		public void Send(byte[] data, IPEndPoint remote)
		{
		  // Sends from the bound socket, so replies leave from the listening port. Start must have
		  // been called first.
		  mSocket.SendTo(data, remote);
    }

		#endregion
  }
}
