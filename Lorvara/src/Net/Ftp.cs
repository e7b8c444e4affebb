using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;

namespace Lorvara.Net
{
	/// <summary>
	/// One FTP session on a command channel: working directory, data channel and the replies
	/// that go with them.
	/// </summary>
	public class Ftp<T> : Telnet where T : VirtualFileOrDirectory<T>
	{
		private const int DATA_TIMEOUT = 30 * 1000;

		private T mTarget;

		public Ftp(FtpServer<T> server, T fileSystem, Telnet telnet)
			: base(telnet)
		{
			FileSystem = fileSystem;
			CommandEncoding = Encoding.ASCII;
		}

		/// <summary>
		/// The working directory.
		/// </summary>
		public T FileSystem { get; private set; }

		/// <summary>
		/// Set by PROT P: data connections are then TLS, authenticated by the command that uses
		/// them.
		/// </summary>
		public bool ProtectChannel { get; set; }

		public Encoding CommandEncoding { get; set; }

		/// <summary>
		/// The client's data port from PORT, for an active connection.
		/// </summary>
		public IPEndPoint EndPoint { get; set; }

		/// <summary>
		/// The wait for a passive connection from PASV.
		/// </summary>
		public FtpPasvTicket Ticket { get; set; }

		public void Update(T fileSystem)
		{
			FileSystem = fileSystem;
		}

		public void ResetDataPort()
		{
			EndPoint = null;
			Ticket = null;
		}

		/// <summary>
		/// Writes a directory's path in quotes, by default the working directory's.
		/// </summary>
		public void WriteDirectory(T directory = null)
		{
			Write("\"" + (directory ?? FileSystem).Path.Replace("\"", "\"\"") + "\"", CommandEncoding);
		}

		/// <summary>
		/// The entry the command's argument names, relative to the working directory; without an
		/// argument the working directory itself. Replies 501 when the argument is no path.
		/// </summary>
		public bool NavigateTo(out T target)
		{
			target = null;
			var path = GetCommandArguments(CommandEncoding);
			if (path != null && path.IndexOf('\0') >= 0)
			{
				WriteLine("501 INVALID PATH");
				return false;
			}
			target = mTarget = string.IsNullOrEmpty(path) ? FileSystem : FileSystem.Navigate(path);
			return true;
		}

		/// <summary>
		/// Opens the data connection that PASV or PORT prepared. Replies 425 when there is none.
		/// </summary>
		public bool EnsureDataChannel(out Stream strm)
		{
			strm = null;
			try
			{
				if (Ticket != null)
				{
					var ticket = Ticket;
					Ticket = null;
					if (!ticket.Wait(DATA_TIMEOUT))
						throw new TimeoutException("No data connection arrived.");
					strm = ticket.Stream;
				}
				else if (EndPoint != null)
				{
					var sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
					try
					{
						sock.Connect(EndPoint);
					}
					catch (Exception)
					{
						sock.Dispose();
						throw;
					}
					EndPoint = null;
					strm = new NetworkStream(sock, true);
				}
				else
				{
					WriteLine("425 USE PORT OR PASV FIRST");
					return false;
				}
			}
			catch (Exception)
			{
				WriteLine("425 CAN'T OPEN DATA CONNECTION");
				return false;
			}
			strm.ReadTimeout = strm.WriteTimeout = DATA_TIMEOUT;
			if (ProtectChannel)
				strm = new SslStream(strm, false);
			return true;
		}

		/// <summary>
		/// Writes the directory last navigated to as "ls -l" lines.
		/// </summary>
		public void WriteListing(Stream strm)
		{
			var sb = new StringBuilder();
			foreach (var entry in (mTarget ?? FileSystem).GetChildren())
			{
				var time = entry.LastWriteTime;
				sb.AppendFormat(CultureInfo.InvariantCulture, "{0} 1 owner group {1,12} {2} {3}\r\n",
					entry.IsFile ? "-rw-r--r--" : "drwxr-xr-x",
					entry.IsFile ? entry.Length : 0,
					time.ToString(time.Year == DateTime.Now.Year ? "MMM dd HH:mm" : "MMM dd  yyyy", CultureInfo.InvariantCulture),
					entry.Name);
			}
			var bytes = CommandEncoding.GetBytes(sb.ToString());
			strm.Write(bytes, 0, bytes.Length);
		}
	}
}
