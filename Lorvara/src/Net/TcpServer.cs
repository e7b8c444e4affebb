/*
 * Runs a TCP listener that hands each accepted client, on its own task, to the subclass's
 * ProcessAsync through a stream that is wrapped in TLS when a server certificate is set. Each
 * accept callback posts the next accept and then blocks until its session ends. The address list
 * is either a blacklist or a whitelist. Every list change cancels a shared token, so each waiting
 * session rechecks its client and drops it if the client is no longer allowed. Stop and Start
 * share a lock, and Stop cancels the token tied to the current run, which ends that run's
 * sessions.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace Lorvara.Net
{
	public abstract class TcpServer : IDisposable
	{
		#region Class AcceptSocket

		/// <summary>
		/// Pairs the listening socket with the stop token of the Start call that created it, so the
		/// accept chain and sessions of one run end together.
		/// </summary>
		private class AcceptSocket
		{
			public Socket Socket { get; set; }
			public CancellationToken Token { get; set; }
		}

		#endregion
		#region Private variables

		protected Socket mServerSocket;
		protected string[] mBlackList;
		/// <summary>
		/// Cancelled and replaced when the list changes while listening, which wakes every waiting
		/// session so it rechecks its client's address.
		/// </summary>
		private CancellationTokenSource mUpdateBlackList;
		private CancellationTokenSource mStopServerSource;

		#endregion
		#region Constructors

		protected TcpServer()
		{
			mUpdateBlackList = new CancellationTokenSource();

			ServerProtocols = SslProtocols.Tls12;
		}

		~TcpServer()
		{
			Dispose(false);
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
		#region Public properties

		public string[] BlackList
		{
			get
			{
				lock (this)
				{
					return mBlackList;
				}
			}
		}

		public bool IsRunning
		{
			get
			{
				lock (this)
				{
					// False when no socket exists; otherwise the AcceptConnection option reports
					// whether the socket is listening.
					return (mServerSocket != null) ? Convert.ToBoolean(mServerSocket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.AcceptConnection)) : false;
				}
			}
		}

		public IPEndPoint LocalEndPoint
		{
			get
			{
				return (IPEndPoint)mServerSocket?.LocalEndPoint;
			}
		}

		public virtual bool TreatBlackListAsWhiteList
		{
			get;
			set;
		}

		public virtual X509Certificate2 ServerCertificate
		{
			get;
			set;
		}

		public virtual SslProtocols ServerProtocols
		{
			get;
			set;
		}

		#endregion
		#region Public methods

		public void AddToBlackList(params IPAddress[] addresses)
		{
			AddToBlackList(addresses.Select(x => x.ToString()).ToArray());
		}

		public virtual void AddToBlackList(params string[] addresses)
		{
			lock (this)
			{
				if (mBlackList == null)
				{
					mBlackList = addresses;
				}
				else
				{
					mBlackList = mBlackList.Union(addresses, StringComparer.InvariantCultureIgnoreCase).ToArray();
				}

				UpdateBlackListTokens();
			}
		}

		public virtual void ClearBlackList()
		{
			lock (this)
			{
				mBlackList = null;
				UpdateBlackListTokens();
			}
		}

		public void RemoveFromBlackList(params IPAddress[] addresses)
		{
			RemoveFromBlackList(addresses.Select(x => x.ToString()).ToArray());
		}
		
		public virtual void RemoveFromBlackList(params string[] addresses)
		{
			lock (this)
			{
				if (mBlackList != null)
				{
					// Sessions are woken only when a list exists; removing from a null list does
					// nothing.
					mBlackList = mBlackList.Except(addresses, StringComparer.InvariantCultureIgnoreCase).ToArray();
					UpdateBlackListTokens();
				}
			}
		}

		private void UpdateBlackListTokens()
		{
			if (IsRunning)
			{
				// Swaps in a fresh source before cancelling the old one, so sessions that wake and
				// loop wait on the new token.
				var src = mUpdateBlackList;

				if (src.IsCancellationRequested == false)
				{
					mUpdateBlackList = new CancellationTokenSource();
				}

				src.Cancel();
			}
		}

		#endregion
		#region Public methods

		public virtual void Start(int port)
		{
			Start(IPAddress.Any, port);
		}

		public virtual void Start(IPAddress address, int port)
		{
			Start(new IPEndPoint(address, port));
		}

		public virtual void Start(IPEndPoint ep)
		{
			lock (this)
			{
				// Restarting releases the previous socket and cancels the previous run's accept
				// chain and sessions.
				Stop();
				CreateServerSocket(ep);

				mStopServerSource = new CancellationTokenSource();
				BeginAccept(new AcceptSocket() { Socket = mServerSocket, Token = mStopServerSource.Token });
			}
		}

		protected virtual void CreateServerSocket(IPEndPoint ep)
		{
			mServerSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			mServerSocket.Bind(ep);
			// Up to 100 pending connections queue before being accepted.
			mServerSocket.Listen(100);
		}

		public virtual void Stop()
		{
			lock (this)
			{
				if (mServerSocket != null)
				{
					mServerSocket.Dispose();
					mServerSocket = null;
				}

				if (mStopServerSource != null)
				{
					// Waiting sessions of this run throw on this token and leave, disposing their
					// streams.
					mStopServerSource.Cancel();
					mStopServerSource = null;
				}
			}
		}

		#endregion
		#region Private async accept methods

		private void BeginAccept(AcceptSocket accept)
		{
			accept.Socket.BeginAccept(new AsyncCallback(BeginAcceptCallback), accept);
		}

		private void BeginAcceptCallback(IAsyncResult ar)
		{
			var state = (AcceptSocket)ar.AsyncState;

			// Spawns the next accept on another thread: a connection already waiting completes it
			// inline, and its session must not hold up this one.
			Task.Run(() =>
			{
				try
				{
					BeginAccept(state);
				}
				catch (Exception)
				{
				}
			});

			Socket sock = null;
			try
			{
				sock = state.Socket.EndAccept(ar);
				// Rejected or failed clients are closed before any stream is created.
				if (!CheckForIPAddress(sock))
				{
					throw new Exception("Client blocked.");
				}
			}
			catch (Exception)
			{
				sock?.Dispose();
				return;
			}

			// Clients connect from here.
			try
			{
				using (var strm = CreateStream(sock))
				{
					// These are best practices to avoid deadlock situations when reading/writing
					// to the stream, if one side or the other ceases to communicate.
					strm.ReadTimeout = 30 * 1000;
					strm.WriteTimeout = 30 * 1000;

					// Starts a new task that waits for completion. This is better for dealing with
					// cancellation tokens, since the async stuff in .NET is...questionable.
					var t = Task.Run(() =>
					{
						TryProcessAsync(sock, strm);
					});

					// Wait for task to complete...
					do
					{
						// Combine the token with the update blacklist token; disposed after each
						// wait, so its links to the server's tokens do not pile up.
						using var cts = CancellationTokenSource.CreateLinkedTokenSource(mUpdateBlackList.Token, state.Token);

						try
						{
							t.Wait(cts.Token);
							break;
						}
						catch (OperationCanceledException)
						{
							// A stop leaves through the outer catch. A list change loops back to
							// the address check, and a client no longer allowed falls out of the
							// loop. The using block then disposes the stream and, through it, the
							// socket.
							state.Token.ThrowIfCancellationRequested();
						}
					}
					while (CheckForIPAddress(sock));
				}
			}
			catch (Exception)
			{
			}
		}

		private void TryProcessAsync(Socket sock, Stream strm)
		{
			try
			{
				ProcessAsync(sock, strm);
			}
			catch (Exception)
			{
			}
		}

		#endregion
		#region Protected methods

		private bool CheckForIPAddress(Socket sock)
		{
			// Reads the field once so the whole check uses one array even if the list is replaced
			// meanwhile.
			var addre = mBlackList;
			if (addre == null || addre.Length == 0)
			{
				// With an empty or null list, whitelist mode admits nobody and blacklist mode
				// admits everybody.
				return TreatBlackListAsWhiteList ? false : true;
			}

			var ipAddress = ((IPEndPoint)sock.RemoteEndPoint).Address.ToString();
			var isInList = addre.Contains(ipAddress, StringComparer.InvariantCultureIgnoreCase);

			if (TreatBlackListAsWhiteList)
			{
				if (!isInList)
				{
					return false;
				}
			}
			else
			{
				if (isInList)
				{
					return false;
				}
			}

			return true;
		}

		protected virtual Stream CreateStream(Socket sock)
		{
			Stream strm;

			try
			{
				// The stream owns the socket, so disposing it closes the client. If creating the
				// stream fails, the socket is closed here because the caller never receives a
				// stream.
				strm = new NetworkStream(sock, true);
			}
			catch (Exception)
			{
				sock.Dispose();
				throw;
			}

			return CreateSecureStream(strm);
		}

		protected virtual Stream CreateSecureStream(Stream strm)
		{
			try
			{
				if (ServerCertificate != null)
				{
					// Accepts a client certificate that has no errors, or no certificate at all.
					var sslStrm = new SslStream(strm, leaveInnerStreamOpen: false, userCertificateValidationCallback: (a, b, c, d) => d == SslPolicyErrors.None || d == SslPolicyErrors.RemoteCertificateNotAvailable);
					strm = sslStrm;

					// The handshake runs synchronously, before the caller sets timeouts. On
					// failure the stream and socket are disposed and the exception rethrown.
					sslStrm.AuthenticateAsServer(ServerCertificate, clientCertificateRequired: false, enabledSslProtocols: ServerProtocols, checkCertificateRevocation: false);
				}
			}
			catch (Exception)
			{
				strm.Dispose();
				throw;
			}

			return strm;
		}

		/// <summary>
		/// Called on a worker task for each client, and any exception it throws is swallowed. The
		/// session ends when it returns, or earlier if a stop or a list change closes the stream.
		/// </summary>
		protected abstract void ProcessAsync(Socket sock, Stream strm);

		#endregion
	}
}
