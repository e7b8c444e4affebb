/*
 * Implements an FTP command server on the telnet server, paired with a passive data listener that
 * starts, stops and keeps its black list together with it. The paired Start overloads set a
 * thread-static flag so that the inherited single-endpoint Start methods only run from inside
 * them, and any failure stops both listeners. FtpServer<T> runs one session per connection: a
 * command loop handles login, the AUTH TLS upgrade and CCC downgrade, PORT and PASV data-channel
 * setup, and file commands that go to overridable Process methods working on a virtual file system
 * of type T. RNFR keeps its target in a local so that the next RNTO can complete the rename.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using Lorvara.IO;

namespace Lorvara.Net
{
	/// <summary>
	/// Base for the FTP command server; every start, stop and black list change is mirrored onto
	/// the passive data server so both listeners keep the same settings.
	/// </summary>
	public abstract class FtpServer : TelnetServer
	{
		/// <summary>
		/// Owned by this server: it is disposed with it and started and stopped together with the
		/// command listener.
		/// </summary>
		protected FtpPasvServer mPasvServer = new FtpPasvServer();

		protected override void Dispose(bool disposing)
		{
			mPasvServer.Dispose();
			base.Dispose(disposing);
		}
				        
		public IPEndPoint LocalDataEndPoint
		{
			get
			{
				return mPasvServer.LocalEndPoint;
			}
		}

		public Func<string, string, bool> AuthenticateUser
		{
			get;
			set;
		}

		public override bool TreatBlackListAsWhiteList
		{
			get
			{
				return base.TreatBlackListAsWhiteList;
			}
			set
			{
				base.TreatBlackListAsWhiteList = value;
				mPasvServer.TreatBlackListAsWhiteList = value;
			}
		}

		/// <summary>
		/// Thread-static, so a Start call on another thread cannot pass the guard; only the thread
		/// currently inside a paired Start sees true.
		/// </summary>
		[ThreadStatic]
		private static bool IsCallingFromThis = false;

		public virtual void Start()
		{
			// Set before base.Start so the overridden Start(int) below accepts the call; the
			// finally block resets it even when starting fails.
			IsCallingFromThis = true;
			try
			{
				// Plain FTP uses ports 21 and 20; with a certificate set, the implicit TLS ports
				// 990 and 989 are used instead. The data server itself accepts in clear text; a
				// data connection becomes TLS after PROT P, when its command does the handshake.
				base.Start(ServerCertificate == null ? 21 : 990);
				mPasvServer.Start(ServerCertificate == null ? 20 : 989);
			}
			catch(Exception)
			{
				// On any failure both listeners are stopped before rethrowing, so a half-started
				// pair does not stay up.
				Stop();
				mPasvServer.Stop();
				throw;
			}
			finally
			{
				IsCallingFromThis = false;
			}
		}

		public override void Start(int port)
		{
			// Rejects outside calls, because starting only the command listener would leave no
			// data listener running.
			if(!IsCallingFromThis)
			{
				throw new NotSupportedException("Calling this method directly is not supported.");
			}
			base.Start(port);
		}

		public void Start(int commandPort, int dataPort)
		{
			IsCallingFromThis = true;
			try
			{
				base.Start(commandPort);
				mPasvServer.Start(dataPort);
			}
			catch(Exception)
			{
				Stop();
				mPasvServer.Stop();
				throw;
			}
			finally
			{
				IsCallingFromThis = false;
			}
		}

		public override void Start(IPAddress address, int port)
		{
			if(!IsCallingFromThis)
			{
				throw new NotSupportedException("Calling this method directly is not supported.");
			}
			base.Start(address, port);
		}

		public void Start(IPAddress address, int commandPort, int dataPort)
		{
			IsCallingFromThis = true;
			try
			{
				base.Start(address, commandPort);
				mPasvServer.Start(address, dataPort);
			}
			catch(Exception)
			{
				Stop();
				mPasvServer.Stop();
				throw;
			}
			finally
			{
				IsCallingFromThis = false;
			}
		}

		public override void Start(IPEndPoint ep)
		{
			if(!IsCallingFromThis)
			{
				throw new NotSupportedException("Calling this method directly is not supported.");
			}
			base.Start(ep);
		}

		public void Start(IPEndPoint commandEp, IPEndPoint dataEp)
		{
			IsCallingFromThis = true;
			try
			{
				base.Start(commandEp);
				mPasvServer.Start(dataEp);
			}
			catch(Exception)
			{
				Stop();
				mPasvServer.Stop();
				throw;
			}
			finally
			{
				IsCallingFromThis = false;
			}
		}

		public override void Stop()
		{
			base.Stop();
			mPasvServer.Stop();
		}
				
		public override void AddToBlackList(params string[] addresses)
		{
			base.AddToBlackList(addresses);
			mPasvServer.AddToBlackList(addresses);
		}

		public override void ClearBlackList()
		{
			base.ClearBlackList();
			mPasvServer.ClearBlackList();
		}

		public override void RemoveFromBlackList(params string[] addresses)
		{
			base.RemoveFromBlackList(addresses);
			mPasvServer.RemoveFromBlackList(addresses);
		}

		/// <summary>
		/// Parses one regex group as a decimal byte; a value above 255 makes Convert.ToByte throw,
		/// which the PORT handler answers with 501.
		/// </summary>
		protected static byte GetGroupByte(Match m, int index)
		{
			return Convert.ToByte(m.Groups[index].Value, NumberFormatInfo.InvariantInfo);
		}
	}

	public class FtpServer<T> : FtpServer where T: VirtualFileOrDirectory<T>
	{
		/// <summary>
		/// Each connection gets a fresh T from its parameterless constructor; override this to
		/// choose the file system per socket.
		/// </summary>
		protected virtual T CreateFileSystem(Socket sock)
		{
			return Activator.CreateInstance<T>();
		}

		protected override void ProcessAsync(Socket sock, Telnet telnet)
		{
			// The session object is disposed however the loop ends: on QUIT, too many errors,
			// ReadCommand returning null, or an exception.
			using(var ftp = new Ftp<T>(this, CreateFileSystem(sock), telnet))
			{
				ProcessAsync(sock, ftp);
			}
		}
				
		protected void ProcessAsync(Socket sock, Ftp<T> ftp)
		{
			ftp.WriteLine("220 LORVARA FTP READY");

			// Non-null only while AUTH TLS is active on the command channel; it holds the plain
			// stream that CCC restores.
			Stream nakedBaseStream = null;
			// True when the command channel is already an SslStream at the start; USER and PASS
			// then count as protected without AUTH.
			bool baseIsSslStream = ftp.BaseStream is SslStream;

			// At five errors of either kind, the next command read gets 221 and ends the session.
			// For example, after the fifth failed PASS has been answered 530, the following
			// command closes the connection.
			int userErrors = 0;
			int passErrors = 0;

			// Holds the RNFR target until RNTO; any other command in between clears it and gets
			// 503.
			T fileSystem = default(T);

			// Set to the user name after a successful PASS; while it is null and AuthenticateUser
			// is set, only AUTH, USER and PASS get past the login gate.
			string fileSystemPath = null;

			string lastUsername = null;

			for(var command = ftp.ReadCommand(); command != null; command = ftp.ReadCommand())
			{
				if(userErrors >= 5 || passErrors >= 5)
				{
					ftp.WriteLine("221 BYE");
					return;
				}

				if(AuthenticateUser != null && fileSystemPath == null)
				{
					switch(command)
					{
						// Every other command before login is refused and counts as a pass error.
						default:
							passErrors++;
							ftp.WriteLine("530 NOT LOGGED IN");
							continue;
						// AUTH falls through to the main switch so TLS can be negotiated before
						// login.
						case "AUTH":
							break;
						case "USER":
							// Credentials are only accepted over a protected command channel:
							// after AUTH, or on a stream that is already TLS.
							if(nakedBaseStream == null && !baseIsSslStream)
							{
								passErrors++;
								ftp.WriteLine("503 AUTH REQUIRED");
								continue;
							}

							// A second USER without a PASS in between counts as an error but still
							// replaces the name.
							if(lastUsername != null)
							{
								passErrors++;
							}

							lastUsername = ftp.GetCommandArguments();

							ftp.WriteLine("331 USER NAME OKAY, NEED PASSWORD");
							continue;
						case "PASS":
							if(nakedBaseStream == null && !baseIsSslStream)
							{
								passErrors++;
								ftp.WriteLine("503 AUTH REQUIRED");
								continue;
							}

							if(lastUsername == null)
							{
								passErrors++;
								ftp.WriteLine("503 BAD SEQUENCE");
								continue;
							}

							var password = ftp.GetCommandArguments();

							// A null callback counts as failure through the ?. and ?? operators.
							if(AuthenticateUser?.Invoke(lastUsername, password) ?? false)
							{
								fileSystemPath = lastUsername;
								lastUsername = null;
								ftp.WriteLine("230 OK");
								continue;
							}

							passErrors++;
							// A failed PASS clears the name, so the client has to send USER again.
							lastUsername = null;
							ftp.WriteLine("530 NOT LOGGED IN");
							continue;
					}
				}

				// A non-null fileSystem means the previous command was a successful RNFR.
				if(fileSystem != null && command != "RNTO")
				{
					// failed rename detected
					fileSystem = default(T);
					ftp.WriteLine("503 BAD SEQUENCE");
					continue;
				}

				switch(command)
				{
					// Reached after login, or when AuthenticateUser is not set; in both cases USER
					// is answered 230 with no further check.
					case "USER":
						ftp.WriteLine("230 OK");
						break;
					case "AUTH":
						// Refused while TLS is active; CCC clears nakedBaseStream, so AUTH works
						// again after it.
						if(nakedBaseStream != null)
						{
							ftp.WriteLine("503 AUTH ALREADY ISSUED");
							continue;
						}

						var args = ftp.GetCommandArgumentsToUpper();
						if(args != "TLS" && args != "SSL")
						{
							ftp.WriteLine("504 COMMAND NOT IMPLEMENTED FOR PARAMETER");
							continue;
						}

						if(ServerCertificate == null)
						{
							ftp.WriteLine("451 SERVER HAS NO CERTIFICATE");
							continue;
						}

						// The 234 reply goes out over the plain stream before the handshake
						// starts.
						ftp.WriteLine("234 OK");
						
						// backup base stream so that we can restore it from a protected channel.
						nakedBaseStream = ftp.BaseStream;

						// Due to its architecture our SslStream cannot reuse data we've read from the Stream -
						// so we start its work as early as possible.
						var sslStrm = new SslStream(nakedBaseStream, true, delegate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
						{
							// no client certificate is required; a presented one must be valid
							return sslPolicyErrors == SslPolicyErrors.None || sslPolicyErrors == SslPolicyErrors.RemoteCertificateNotAvailable;
						});
						
						try
						{
							// The SslStream was built with leaveInnerStreamOpen true, so disposing
							// it on a failed handshake leaves the socket stream open; the rethrow
							// ends the session.
							sslStrm.AuthenticateAsServer(ServerCertificate, false, ServerProtocols, false);
						}
						catch(Exception)
						{
							sslStrm.Dispose();
							throw;
						}

						ftp.BaseStream = sslStrm;
						ftp.OwnsStream = true;

						ftp.Clear();

						break;
					case "CCC":	//Clear command channel 
						if(nakedBaseStream == null)
						{
							ftp.WriteLine("533 UNPROTECTED");
							continue;
						}

						ftp.WriteLine("200 OK");

						// ends the SSL stream in a clear manner - potentially reuses the SslStream's input 			
						ftp.BaseStream.Dispose();

						// restore the base stream back to the original naked socket stream
						ftp.BaseStream = nakedBaseStream;
						// Clearing it lets a later AUTH start TLS again.
						nakedBaseStream = null;
						break;
					case "PBSZ":
						var arg = ftp.GetCommandArgumentsToUpper();
						int i;
						// The round-trip comparison rejects forms that TryParse accepts: "00"
						// parses to 0, but "0" differs from "00", so the reply is 501.
						if(int.TryParse(arg, out i) && arg == i.ToString(CultureInfo.InvariantCulture))
						{
							if(i == 0)
							{
								// just ok
								ftp.WriteLine("200 OK");
							}
							else
							{
								// we don't support anything different from 0 (and clients aren't supposed to)
								ftp.WriteLine("200 PBSZ=0");
							}
						}
						else
						{
							ftp.WriteLine("501 INVALID BUFFER SIZE");
						}
						break;
					case "PROT":
						var prot = ftp.GetCommandArgumentsToUpper();
						if(prot == "C")
						{
							// Sets the data-channel mode kept on the session; later transfers
							// handshake when they receive an SslStream.
							ftp.ProtectChannel = false;
							ftp.WriteLine("200 OK");
						}
						else if(prot == "P")
						{
							ftp.ProtectChannel = true;
							ftp.WriteLine("200 OK");
						}
						else
						{
							ftp.WriteLine("504 COMMAND NOT IMPLEMENTED FOR PARAMETER");
							continue;
						}
						break;
					case "OPTS":
					case "TYPE":	//ASCII/Binary mode
					case "STRU":	//File transfer structure
					case "MODE":	//Transfer mode
					case "NOOP":	//Do nothing
						// These five commands share one path: only the listed arguments are
						// checked, so NOOP with any argument, or OPTS with an unknown option,
						// still gets 200.
						var argOpts = ftp.GetCommandArgumentsToUpper();
						if(command == "OPTS" && argOpts == "UTF8 ON")
						{
							ftp.CommandEncoding = new UTF8Encoding(false);
						}
						else if(command == "OPTS" && argOpts == "UTF8 OFF")
						{
							ftp.CommandEncoding = Encoding.ASCII;
						}
						else if(
							(command == "TYPE" && (argOpts != "A" && argOpts != "A N" && argOpts != "I")) ||
							(command == "STRU" && argOpts != "F") ||
							(command == "MODE" && argOpts != "S")
						)
						{
							ftp.WriteLine("504 COMMAND NOT IMPLEMENTED FOR PARAMETER");
							continue;
						}
						ftp.WriteLine("200 OK");
						break;

					case "RMD":		//Delete directory
						ProcessRMD(ftp);
						break;
					case "MKD":		//Create directory
						ProcessMKD(ftp);
						break;
					case "CWD":		//Change working directory
						ProcessCWD(ftp);
						break;
					case "PWD":		//Print working directory
						ftp.Write("257 ");
						ftp.WriteDirectory();
						ftp.WriteLine();
						break;
					case "CDUP":	//Change to parent directory
						ftp.Update(ftp.FileSystem.Parent);
						ftp.WriteLine("250 OK");
						break;
					case "PORT":	//Specifies an address and port to which the server should connect.
						ftp.ResetDataPort();
						var port = Regex.Match(ftp.GetCommandArguments(), @"([0-9]+),([0-9]+),([0-9]+),([0-9]+),([0-9]+),([0-9]+)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
						if(port.Success)
						{
							try
							{
								var dataEndPoint = new IPEndPoint(
									new IPAddress(new byte[]{
										GetGroupByte(port, 1),
										GetGroupByte(port, 2),
										GetGroupByte(port, 3),
										GetGroupByte(port, 4)
									}),
									GetGroupByte(port, 5) * 256 + GetGroupByte(port, 6)
								);

								// the data connection may only go back to the client of this command channel
								var clientAddress = ((IPEndPoint) sock.RemoteEndPoint).Address;
								// An IPv4 client on a dual-mode socket appears as an IPv4-mapped
								// IPv6 address; mapping it back lets it compare equal to the four
								// PORT bytes.
								if(clientAddress.IsIPv4MappedToIPv6)
									clientAddress = clientAddress.MapToIPv4();
								if(!dataEndPoint.Address.Equals(clientAddress))
								{
									ftp.WriteLine("501 INVALID HOST PORT");
									continue;
								}

								ftp.EndPoint = dataEndPoint;
							}
							catch(Exception)
							{
								// A group above 255 throws in GetGroupByte and ends up here.
								ftp.WriteLine("501 INVALID HOST PORT");
								continue;
							}
							ftp.WriteLine("200 OK");
						}
						else
						{
							ftp.WriteLine("501 INVALID HOST PORT");
						}
						break;
					case "PASV":	//Enter passive mode
						ftp.ResetDataPort();
						try
						{
							// The ticket is registered under the client's address before the 227
							// reply is sent, so a data connection that arrives right after it
							// finds the ticket.
							ftp.Ticket = mPasvServer.Register((IPEndPoint) sock.RemoteEndPoint);
							if(ftp.Ticket == null)
								throw new TimeoutException("Waiting for free data channel slot failed.");
						}
						catch(Exception)
						{
							ftp.WriteLine("425 ALL PORTS IN USE");
							continue;
						}
											
						// Only four address bytes are sent, so the reply fits IPv4 command
						// connections only; one through a dual-mode listener sends its IPv4 address.
						var ipArr = ((IPEndPoint) sock.LocalEndPoint).Address.MapToIPv4().GetAddressBytes(); //Data-Sender-Address, where the client shall connect to. We need to send it to them, so that they know which address to use.
						var localPort = LocalDataEndPoint.Port;

						// The data port is sent as two bytes, high then low. For example, port
						// 50000 gives 195,80, since 195*256 = 49920 and 49920 + 80 = 50000.
						ftp.WriteLine(string.Format(CultureInfo.InvariantCulture, "227 Entering Passive Mode ({0},{1},{2},{3},{4},{5}).", ipArr[0], ipArr[1], ipArr[2], ipArr[3], localPort / 256, localPort % 256));
						break;
					case "RETR":	//Retrieve a file
						ProcessRETR(ftp);
						break;
					case "LIST":	//Retrieve a file/directory listing
						ProcessLIST(ftp);
						break;
					case "STOR":	//Store a file
						ProcessSTOR(ftp);
						break;
					case "DELE":	//Delete a file
						ProcessDELE(ftp);
						break;
					case "RNFR":	//Specify a file to rename
						T newRnFrPath;
						// On false this case breaks without writing a reply itself.
						if(!ftp.NavigateTo(out newRnFrPath))
							break;
						if(newRnFrPath.Exists)
						{
							// The check at the top of the loop makes RNTO the only command
							// accepted next.
							fileSystem = newRnFrPath;
							ftp.WriteLine("350 OK, GO AHEAD");
						}
						else
						{
							ftp.WriteLine("550 NO SUCH FILE OR DIRECTORY");
						}
						break;
					case "RNTO":	//Specify a new name for the previously specified file
						if(fileSystem == null)
						{
							ftp.WriteLine("503 BAD SEQUENCE");
							break;
						}
						T newRnToPath;
						if(!ftp.NavigateTo(out newRnToPath))
							break;
						// An existing target is never overwritten; the pending rename is dropped.
						if(newRnToPath.Exists)
						{
							fileSystem = default(T);
						    ftp.WriteLine("553 FILENAME ALREADY EXISTS");
						}
						else
						{
							fileSystem.MoveTo(newRnToPath);
							fileSystem = default(T);
							ftp.WriteLine("250 OK");
						}
						break;
					case "QUIT":	//Close the connection
						ftp.WriteLine("221 BYE");
						return;
					case "SITE":	//Site-specific commands
					case "HELP":	//Help text.
					case "FEAT":
					case "SYST":	//Implemented system type
						ftp.WriteLine("502 COMMAND NOT IMPLEMENTED");
						break;
					default:
						// Only unrecognised commands raise userErrors.
						userErrors++;
						ftp.WriteLine("500 INVALID");
						break;
				}
			}
		}

		protected virtual void ProcessMKD(Ftp<T> ftp)
		{
			T newMkDPath;
			if(!ftp.NavigateTo(out newMkDPath))
				return;
			try
			{
				// Any exception from Add, such as a missing parent, becomes 550.
				newMkDPath.Add(false);
			}
			catch(Exception)
			{
				ftp.WriteLine("550 NO SUCH PARENT DIRECTORY");
				return;
			}
			ftp.Write("257 ");
			ftp.WriteDirectory(newMkDPath);
			ftp.WriteLine(" OK");
		}

		protected virtual void ProcessCWD(Ftp<T> ftp)
		{
			T newCwDFileSystem;
			if(!ftp.NavigateTo(out newCwDFileSystem))
				return;
			try
			{
				// Throwing here sends a missing path or a file through the same 550 reply as a
				// failing Update.
				if(!newCwDFileSystem.Exists || newCwDFileSystem.IsFile)
					throw new IOException("No such directory!");
				ftp.Update(newCwDFileSystem);
			}
			catch(Exception)
			{
				ftp.WriteLine("550 NO SUCH DIRECTORY");
				return;
			}
			ftp.WriteLine("250 OK");
		}

		protected virtual void ProcessRMD(Ftp<T> ftp)
		{
			T newRMdFileSystem;
			if(!ftp.NavigateTo(out newRMdFileSystem))
				return;
			if(newRMdFileSystem.Exists && !newRMdFileSystem.IsFile)
			{
				// When the removed directory is the current one, the session first moves to its
				// parent so the working directory does not point at the removed one.
				if(ftp.FileSystem == newRMdFileSystem)
				{
					ftp.Update(newRMdFileSystem.Parent);
				}
				newRMdFileSystem.Remove();
				ftp.WriteLine("250 OK");
			}
			else
			{
				ftp.WriteLine("550 NO SUCH DIRECTORY");
			}
		}

		protected virtual void ProcessRETR(Ftp<T> ftp)
		{
			T newRetrFileSystem;
			if(!ftp.NavigateTo(out newRetrFileSystem))
				return;
			if(newRetrFileSystem.Exists && newRetrFileSystem.IsFile)
			{
				Stream strm;
				// On false this method returns without sending 150.
				if(!ftp.EnsureDataChannel(out strm))
					return;
				try
				{
					ftp.WriteLine("150 OK");
					// With an SslStream data channel, the server-side handshake runs here after
					// the 150 reply; a failed handshake is answered with 451 like a failed copy.
					try
					{
						(strm as SslStream)?.AuthenticateAsServer(ServerCertificate, false, ServerProtocols, false);

						using(var inStm = newRetrFileSystem.OpenOrCreateContentStream())
						{
							// Seekable content is rewound so the whole file is sent.
							if(inStm.CanSeek)
								inStm.Position = 0;
							inStm.CopyTo(strm);
						}
					}
					catch(Exception)
					{
						ftp.WriteLine("451 FAILED TO TRANSFER FILE");
						return;
					}

					// The data stream is closed before 226, since closing the data connection
					// marks the end of the file; nulling it keeps the finally block from disposing
					// it twice.
					strm.Dispose();
					strm = null;
					ftp.WriteLine("226 OK");
				}
				finally
				{
					// On the 451 path this still closes the data stream.
					strm?.Dispose();
				}
			}
			else
			{
				ftp.WriteLine("550 FILE DOES NOT EXIST");
			}
		}

		protected virtual void ProcessLIST(Ftp<T> ftp)
		{
			T newListFileSystem;
			if(!ftp.NavigateTo(out newListFileSystem))
				return;
			if(newListFileSystem.Exists && !newListFileSystem.IsFile)
			{
				Stream strm;
				if(!ftp.EnsureDataChannel(out strm))
					return;

				try
				{
					ftp.WriteLine("150 OK");
					try
					{
						(strm as SslStream)?.AuthenticateAsServer(ServerCertificate, false, ServerProtocols, false);
						ftp.WriteListing(strm);
					}
					catch(Exception)
					{
						ftp.WriteLine("451 FAILED TO LIST DIRECTORY");
						return;
					}
					strm.Dispose();
					strm = null;
					ftp.WriteLine("226 OK");
				}
				finally
				{
					strm?.Dispose();
				}
			}
			else
			{
				ftp.WriteLine("550 DIRECTORY DOES NOT EXIST");
			}
		}

		protected virtual void ProcessSTOR(Ftp<T> ftp)
		{
			T newStorFileSystem;
			if(!ftp.NavigateTo(out newStorFileSystem))
				return;
			try
			{
				// An existing directory is rejected, and a missing file is created first so
				// CreateNewContentStream has a target.
				if(newStorFileSystem.Exists)
				{
					if(!newStorFileSystem.IsFile)
						throw new IOException("Target is not a file!");
				}
				else
				{
					newStorFileSystem.Add(true);
				}
			}
			catch(Exception)
			{
				ftp.WriteLine("550 NO SUCH FILE OR DIRECTORY");
				return;
			}
			Stream strm;
			if(!ftp.EnsureDataChannel(out strm))
				return;
			// Here the data stream is disposed after the 226 reply, while RETR and LIST close it
			// before theirs.
			using(strm)
			{
				ftp.WriteLine("150 OK");

				try
				{
					(strm as SslStream)?.AuthenticateAsServer(ServerCertificate, false, ServerProtocols, false);

					using(var outStm = newStorFileSystem.CreateNewContentStream())
					{
						// Copies until the client closes its end of the data connection.
						strm.CopyTo(outStm);
					}
				}
				catch(Exception)
				{
					ftp.WriteLine("451 FAILED TO TRANSFER FILE");
					return;
				}

				ftp.WriteLine("226 OK");
			}
		}

		protected virtual void ProcessDELE(Ftp<T> ftp)
		{
			T newDeleFileSystem;
			if(!ftp.NavigateTo(out newDeleFileSystem))
				return;
			// Anything that is not a file, including a directory, gets 550.
			if(newDeleFileSystem.IsFile)
			{
				newDeleFileSystem.Remove();
				ftp.WriteLine("250 OK");
			}
			else
			{
				ftp.WriteLine("550 NO SUCH FILE");
			}
		}
	}
}
