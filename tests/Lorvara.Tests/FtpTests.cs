/*
 * Runs FtpServer<FolderTree> against real clients. The curl command line uploads, lists, renames
 * and downloads, plain and over AUTH TLS, and a raw TcpClient pipelines commands and checks each
 * reply code. FolderTree maps each virtual path onto a file or folder under Root. Every connection
 * gets a new tree over the same temporary folder, so files written in one curl session are seen in
 * the next. UploadListDownload ends with the folder empty, which checks that delete and remove
 * reached the disk.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Lorvara.Net;
using Xunit;

namespace Lorvara.Tests
{
    /// <summary>
    /// A virtual file tree over a folder.
    /// </summary>
    public class FolderTree : VirtualFileOrDirectory<FolderTree>
    {
        public string Root;

        /// <summary>
        /// The leading slash is trimmed because Path.Combine drops Root when its second part is
        /// rooted.
        /// </summary>
        private string Full => System.IO.Path.Combine(Root, Path.TrimStart('/'));

        public override bool Exists => File.Exists(Full) || Directory.Exists(Full);
        public override bool IsFile => File.Exists(Full);
        public override long Length => new FileInfo(Full).Length;
        public override DateTime LastWriteTime => File.GetLastWriteTime(Full);
        /// <summary>
        /// Each entry comes back as a child node reached through Navigate by file name alone.
        /// </summary>
        public override IEnumerable<FolderTree> GetChildren() => Directory.EnumerateFileSystemEntries(Full).Select(x => Navigate(System.IO.Path.GetFileName(x)));
        public override void MoveTo(FolderTree target) { if (IsFile) File.Move(Full, target.Full); else Directory.Move(Full, target.Full); }
        public override void Remove() { if (IsFile) File.Delete(Full); else Directory.Delete(Full); }
        /// <summary>
        /// Opens the file for reading; OpenOrCreate makes an empty file first if none exists.
        /// </summary>
        public override Stream OpenOrCreateContentStream() => File.Open(Full, FileMode.OpenOrCreate, FileAccess.Read);
        public override Stream CreateNewContentStream() => File.Create(Full);

        public override void Add(bool isFile)
        {
            // A missing parent folder throws, which the raw session below sees as 550 for MKD
            // no/sub.
            if (!Directory.Exists(Parent.Full))
                throw new IOException("No parent directory.");
            if (isFile)
                File.Create(Full).Dispose();
            else
                Directory.CreateDirectory(Full);
        }
    }

    public class FtpTests
    {
        private class Server : FtpServer<FolderTree>
        {
            /// <summary>
            /// Each server instance gets its own new folder in the temp path.
            /// </summary>
            public readonly string Root = Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ftp-" + Guid.NewGuid().ToString("N"))).FullName;

            /// <summary>
            /// A new tree per accepted socket, all rooted at the same folder.
            /// </summary>
            protected override FolderTree CreateFileSystem(Socket sock) => new FolderTree { Root = Root };

            // Explicit FTPS: the command channel starts in clear text, AUTH TLS secures it.
            protected override Stream CreateSecureStream(Stream strm) => strm;
        }

        /// <summary>
        /// Listens for IPv6 and IPv4 on one socket, so an IPv4 client's local address is IPv4-mapped.
        /// </summary>
        private class DualModeServer : Server
        {
            /// <summary>
            /// Replaces the base socket with one dual-mode IPv6 socket bound to every address on
            /// the asked port. IPv4 clients, such as the raw test's loopback connection, reach it
            /// through IPv4-mapped addresses.
            /// </summary>
            protected override void CreateServerSocket(IPEndPoint ep)
            {
                mServerSocket = new Socket(AddressFamily.InterNetworkV6, SocketType.Stream, ProtocolType.Tcp) { DualMode = true };
                mServerSocket.Bind(new IPEndPoint(IPAddress.IPv6Any, ep.Port));
                // A backlog of up to 100 pending connections.
                mServerSocket.Listen(100);
            }
        }

        private static string Curl(Server server, string path, params string[] args)
        {
            var psi = new ProcessStartInfo("curl") { RedirectStandardError = true, RedirectStandardOutput = true };
            // -sS hides progress but keeps errors, --max-time bounds each run at 20 seconds, and
            // --disable-epsv makes curl use PASV.
            foreach (var a in new[] { "-sS", "--max-time", "20", "--disable-epsv" }.Concat(args))
                psi.ArgumentList.Add(a);
            psi.ArgumentList.Add($"ftp://127.0.0.1:{server.LocalEndPoint.Port}{path}");
            using (var p = Process.Start(psi))
            {
                var output = p.StandardOutput.ReadToEnd();
                var error = p.StandardError.ReadToEnd();
                p.WaitForExit();
                // A failing run returns its exit code and error text, which tests match by prefix.
                return p.ExitCode == 0 ? output : "error " + p.ExitCode + ": " + error;
            }
        }

        private static Server Started(Server server)
        {
            // Port 0 lets the system pick a free port, read back through LocalEndPoint.
            server.Start(IPAddress.Loopback, 0, 0);
            Assert.True(server.IsRunning);
            return server;
        }

        private static void UploadListDownload(Server server, params string[] login)
        {
            var file = System.IO.Path.GetTempFileName();
            File.WriteAllText(file, "first file\r\n");
            // The upload prints nothing on success; the 12 bytes are ten characters plus CR LF.
            Assert.Equal("", Curl(server, "/up.txt", login.Concat(new[] { "-T", file }).ToArray()));
            // -Q commands run before the transfer, so the folder exists and the file is renamed
            // into it before /docs/ is listed.
            var listing = Curl(server, "/docs/", login.Concat(new[] { "-Q", "MKD /docs", "-Q", "RNFR /up.txt", "-Q", "RNTO /docs/moved.txt" }).ToArray());
            // One line for the moved file in Unix ls form, with size 12.
            Assert.Matches(@"^-rw-r--r-- 1 owner group +12 .* moved\.txt\r?\n$", listing);
            Assert.Equal("first file\r\n", Curl(server, "/docs/moved.txt", login));
            // Deletes the file and removes the folder before listing the root, which must no
            // longer name docs.
            Assert.DoesNotContain("docs", Curl(server, "/", login.Concat(new[] { "-Q", "DELE /docs/moved.txt", "-Q", "RMD /docs" }).ToArray()));
            Assert.Empty(Directory.EnumerateFileSystemEntries(server.Root));
        }

        [Fact]
        public void FtpServer_ServesTheTreeToCurl()
        {
            using (var server = Started(new Server()))
            {
                UploadListDownload(server);
                // The port in use: the start fails and says so.
                using (var other = new Server())
                    Assert.ThrowsAny<SocketException>(() => other.Start(IPAddress.Loopback, server.LocalEndPoint.Port, 0));
            }

            using (var server = Started(new DualModeServer()))
            using (var client = new TcpClient())
            {
                client.Connect(IPAddress.Loopback, server.LocalEndPoint.Port);
                var strm = client.GetStream();
                strm.ReadTimeout = 5000;
                var reader = new StreamReader(strm);
                // All commands go in one write, and each reply is read in order. The expected
                // sequence is the greeting, USER accepted with no password, CWD, MKD sub, MKD
                // under a missing parent, PWD, RMD of a missing folder, and PASV.
                strm.Write(Encoding.ASCII.GetBytes("USER x\r\nCWD /\r\nMKD sub\r\nMKD no/sub\r\nPWD\r\nRMD nothere\r\nPASV\r\n"));
                Assert.StartsWith("220", reader.ReadLine());
                Assert.StartsWith("230", reader.ReadLine());
                Assert.StartsWith("250", reader.ReadLine());
                Assert.Equal("257 \"/sub\" OK", reader.ReadLine());
                Assert.StartsWith("550", reader.ReadLine());
                Assert.Equal("257 \"/\"", reader.ReadLine());
                Assert.StartsWith("550", reader.ReadLine());
                // Although the socket is IPv6, the passive reply gives the IPv4 address 127,0,0,1.
                Assert.StartsWith("227 Entering Passive Mode (127,0,0,1,", reader.ReadLine());
            }
        }

        [Fact]
        public void FtpServer_ServesOverAuthTlsWithProtectedData()
        {
            // User bob with password secret is the only login accepted.
            using (var server = Started(new Server { ServerCertificate = NetTests.Certificate(), AuthenticateUser = (u, p) => u == "bob" && p == "secret" }))
            {
                // --ssl-reqd makes curl demand TLS, trusting the test certificate through
                // --cacert.
                var tls = new[] { "--ssl-reqd", "--cacert", NetTests.DataPath("tls", "cert.pem") };
                UploadListDownload(server, tls.Concat(new[] { "-u", "bob:secret" }).ToArray());
                // A wrong password ends curl with exit code 67, its code for a refused login.
                Assert.StartsWith("error 67", Curl(server, "/", tls.Concat(new[] { "-u", "bob:wrong" }).ToArray()));
                // The right credentials without TLS also fail against this server.
                Assert.StartsWith("error", Curl(server, "/", "-u", "bob:secret"));
            }
        }
    }
}
