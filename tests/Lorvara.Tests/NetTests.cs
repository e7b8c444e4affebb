/*
 * Covers Lorvara.Net's socket servers and helpers over loopback. UpperServer answers one line in
 * upper case and EchoTelnetServer echoes parsed Telnet commands; Ask and Say connect, send one
 * line and read one line back, returning null when no answer comes. The tests check TLS, the black
 * and white list, two clients at once, Telnet command splitting, UDP handler replacement and
 * replies, HostnamePort parsing and LoadBalancedSocket reconnects. DataPath and Certificate are
 * public, so MailTests and PdfTests use the same test data.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Lorvara.Net;
using Lorvara.Net.Mail;
using Xunit;

namespace Lorvara.Tests
{
    public class NetTests
    {
        /// <summary>
        /// Builds paths under the Data folder next to the test assembly; for example
        /// DataPath("tls", "cert.pem") gives BaseDirectory/Data/tls/cert.pem.
        /// </summary>
        public static string DataPath(params string[] parts) => Path.Combine(new[] { AppContext.BaseDirectory, "Data" }.Concat(parts).ToArray());

        public static X509Certificate2 Certificate()
        {
            using (var pem = X509Certificate2.CreateFromPemFile(DataPath("tls", "cert.pem"), DataPath("tls", "key.pem")))
                return X509CertificateLoader.LoadPkcs12(pem.Export(X509ContentType.Pfx), null);
        }

        private class UpperServer : TcpServer
        {
            /// <summary>
            /// Handles exactly one line per connection and then returns; the LoadBalancedSocket
            /// test relies on the connection not being read again after that.
            /// </summary>
            protected override void ProcessAsync(Socket sock, Stream strm)
            {
                var reader = new StreamReader(strm);
                var line = reader.ReadLine();
                var bytes = Encoding.ASCII.GetBytes(line.ToUpperInvariant() + "\n");
                strm.Write(bytes, 0, bytes.Length);
                strm.Flush();
            }
        }

        private class EchoTelnetServer : TelnetServer
        {
            protected override void ProcessAsync(Socket sock, Telnet telnet)
            {
                // Commands come back in upper case, so the lowercase "quit" the test sends also
                // ends the loop; a null command ends it as well.
                for (var cmd = telnet.ReadCommand(); cmd != null && cmd != "QUIT"; cmd = telnet.ReadCommand())
                    telnet.WriteLine(cmd + ":" + telnet.GetCommandArguments());
                telnet.WriteLine("BYE");
            }
        }

        private static string Ask(TcpServer server, string line, bool tls = false)
        {
            using (var client = new TcpClient())
            {
                // Each call opens a new connection, so any change to the server's lists or
                // certificate applies to it.
                client.Connect(IPAddress.Loopback, server.LocalEndPoint.Port);
                Stream strm = client.GetStream();
                if (tls)
                {
                    // The validation callback accepts the test certificate whatever its chain, and
                    // the client authenticates against the host name "localhost".
                    var ssl = new SslStream(strm, false, (a, b, c, d) => true);
                    ssl.AuthenticateAsClient("localhost");
                    strm = ssl;
                }
                return Say(strm, line);
            }
        }

        /// <summary>
        /// Sends a line and reads the answer; null when none comes.
        /// </summary>
        private static string Say(Stream strm, string line)
        {
            // With a five-second read timeout, a server that never answers causes an IOException,
            // which is returned as null below; a server that closes the connection makes ReadLine
            // return null directly.
            strm.ReadTimeout = 5000;
            var bytes = Encoding.ASCII.GetBytes(line + "\n");
            strm.Write(bytes, 0, bytes.Length);
            try
            {
                return new StreamReader(strm).ReadLine();
            }
            catch (IOException)
            {
                return null;
            }
        }

        [Fact]
        public void TcpServer_AnswersOverTlsAndKeepsToItsLists()
        {
            using (var server = new UpperServer { ServerCertificate = Certificate() })
            {
                server.Start(IPAddress.Loopback, 0);
                Assert.True(server.IsRunning);
                Assert.Equal("HELLO", Ask(server, "hello", true));

                // The certificate is cleared so that later connections are plain, matching the Ask
                // calls made without the tls flag.
                server.ServerCertificate = null;
                // Loopback is now listed, and while the list works as a black list the connection
                // gets no answer.
                server.AddToBlackList(IPAddress.Loopback);
                Assert.Null(Ask(server, "blocked"));

                // When the list works as a white list, the same entry admits loopback.
                server.TreatBlackListAsWhiteList = true;
                Assert.Equal("LISTED", Ask(server, "listed"));
                server.RemoveFromBlackList(IPAddress.Loopback);
                // With the entry removed the white list is empty, so loopback is refused again.
                Assert.Null(Ask(server, "unlisted"));
            }
        }

        [Fact]
        public void TcpServer_AnswersTwoClientsConnectedTogether()
        {
            using (var server = new UpperServer())
            using (TcpClient first = new TcpClient(), second = new TcpClient())
            {
                server.Start(IPAddress.Loopback, 0);
                first.Connect(IPAddress.Loopback, server.LocalEndPoint.Port);
                second.Connect(IPAddress.Loopback, server.LocalEndPoint.Port);
                // Both connections are open before either one sends, and each must receive the
                // answer to its own line.
                Assert.Equal("ONE", Say(first.GetStream(), "one"));
                Assert.Equal("TWO", Say(second.GetStream(), "two"));
            }
        }

        [Fact]
        public void TelnetServer_ReadsCommandsWithTheirArguments()
        {
            using (var server = new EchoTelnetServer())
            {
                server.Start(IPAddress.Loopback, 0);
                using (var client = new TcpClient())
                {
                    client.Connect(IPAddress.Loopback, server.LocalEndPoint.Port);
                    var strm = client.GetStream();
                    strm.ReadTimeout = 5000;
                    var reader = new StreamReader(strm);
                    // Two commands in one write, the second split across writes.
                    strm.Write(Encoding.ASCII.GetBytes("user bob smith\r\nNOOP\r"));
                    // The pause lets the server read "NOOP\r" on its own before the "\n" arrives,
                    // so the line ending must be joined across two reads.
                    Thread.Sleep(50);
                    strm.Write(Encoding.ASCII.GetBytes("\nquit\r\n"));
                    // The command word is upper-cased, and everything after the first space is
                    // kept as the arguments.
                    Assert.Equal("USER:bob smith", reader.ReadLine());
                    Assert.Equal("NOOP:", reader.ReadLine());
                    Assert.Equal("BYE", reader.ReadLine());
                }
            }
        }

        [Fact]
        public void UdpServer_ReceivesAnswersAndRestartsCleanly()
        {
            var first = new ConcurrentQueue<string>();
            var second = new BlockingCollection<(string, IPEndPoint)>();
            using (var server = new UdpServer())
            using (var client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // Calling Start a second time replaces the first handler; the Empty check on
                // first, below, shows that it received nothing.
                server.Start(IPAddress.Loopback, 0, 512, (data, len, ep) => first.Enqueue(Encoding.ASCII.GetString(data, 0, len)));
                server.Start(IPAddress.Loopback, 0, 512, (data, len, ep) => second.Add((Encoding.ASCII.GetString(data, 0, len), ep)));
                for (var i = 0; i < 3; i++)
                    client.Send(Encoding.ASCII.GetBytes("ping" + i), 5, server.LocalEndPoint);
                var got = new (string, IPEndPoint)[3];
                for (var i = 0; i < 3; i++)
                    Assert.True(second.TryTake(out got[i], 5000));
                // Datagrams may be handled out of order, so the texts are sorted before they are
                // compared.
                Assert.Equal(new[] { "ping0", "ping1", "ping2" }, got.Select(x => x.Item1).OrderBy(x => x));
                Assert.Empty(first);
                // The endpoint passed to the handler is the client's address, so the server can
                // reply to it.
                server.Send(Encoding.ASCII.GetBytes("pong"), got[0].Item2);
                client.Client.ReceiveTimeout = 5000;
                IPEndPoint from = null;
                Assert.Equal("pong", Encoding.ASCII.GetString(client.Receive(ref from)));
            }
        }

        [Fact]
        public void LoadBalancedSocket_SpreadsCallsOverItsConnections()
        {
            using (var server = new UpperServer())
            {
                server.Start(IPAddress.Loopback, 0);
                var hp = HostnamePort.Parse("127.0.0.1:" + server.LocalEndPoint.Port, 1);
                Assert.Equal("127.0.0.1", hp.Hostname);
                // A bracketed IPv6 address is split from its port, while an unbracketed one is
                // taken whole as the host name.
                Assert.Equal(21, HostnamePort.Parse("[::1]:21", 1).Port);
                Assert.Equal("::1", HostnamePort.Parse("::1", 1).Hostname);

                var inits = 0;
                // Two connections are used; the callback counts each time a socket is set up,
                // including reconnects.
                var balanced = new LoadBalancedSocket(2, hp.Hostname, hp.Port, s => Interlocked.Increment(ref inits));
                string Call(string text) => balanced.Do(sock =>
                {
                    sock.Send(Encoding.ASCII.GetBytes(text + "\n"));
                    var buffer = new byte[64];
                    // Reads whatever one Receive returns, at most 64 bytes, and strips the
                    // server's newline.
                    return Encoding.ASCII.GetString(buffer, 0, sock.Receive(buffer)).TrimEnd('\n');
                });
                Assert.Equal("ONE", Call("one"));
                // The server closes after one line, so the next call on that socket fails and
                // reconnects on the following one.
                Assert.ThrowsAny<Exception>(() => { Call("x"); Call("y"); Call("z"); });
                Assert.Equal("TWO", Call("two"));
                // The count is only bounded from below, because how many sockets were set up
                // depends on which connections the failing calls used.
                Assert.True(inits >= 2);
            }
        }
    }
}
