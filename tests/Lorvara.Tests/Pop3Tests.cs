/*
 * Runs the POP3 client tests against real dovecot server processes. A class fixture starts one
 * instance without TLS and one that serves STLS on one port and implicit TLS on another. It writes
 * a one-user password file and adds the test certificate to the current user's root store so that
 * the clients' chain check passes. xUnit builds the fixture once for the test class and disposes
 * it afterwards, which kills the servers, deletes the temp folder and removes the certificate.
 * Each read test first drops two copies of a sample message into the shared maildir, then reads
 * and deletes over two sessions.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Lorvara.Net.Mail;
using Xunit;

namespace Lorvara.Tests
{
    /// <summary>
    /// Debian's dovecot as the POP3 server: one instance without TLS, one with STLS and POP3S.
    /// </summary>
    public sealed class Dovecot : IDisposable
    {
        /// <summary>
        /// Each fixture gets its own temp folder, named with a fresh GUID. It holds the password
        /// file, both server configs and their run state, and the maildir, and Dispose deletes it
        /// recursively.
        /// </summary>
        private readonly string mDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "dovecot-" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly Process[] mProcesses;
        public readonly int PlainPort, StlsPort, SslPort;

        /// <summary>
        /// Binding to port 0 lets the OS pick an unused loopback port, and the number is read back
        /// from the bound endpoint. The listener is stopped at once so that dovecot can bind that
        /// number.
        /// </summary>
        private static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public Dovecot()
        {
            // The plain instance uses PlainPort. The TLS instance serves STLS on StlsPort and
            // implicit TLS on SslPort.
            PlainPort = FreePort(); StlsPort = FreePort(); SslPort = FreePort();
            File.WriteAllText(Path.Combine(mDir, "passwd"), "bob:secret\n");
            // Start returns only once the server accepts TCP connections, so tests can connect as
            // soon as the fixture exists. The plain instance is given 0 as its pop3s port.
            mProcesses = new[] { Start("plain", false, PlainPort, 0), Start("tls", true, StlsPort, SslPort) };
            // Trusts the test certificate for this user, as the POP3 clients check the chain.
            using (var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Add(X509CertificateLoader.LoadCertificateFromFile(NetTests.DataPath("tls", "cert.pem")));
            }
        }

        /// <summary>
        /// Writes a dovecot.conf into a per-instance subfolder and launches dovecot with it. It
        /// then polls the given port until a TCP connect succeeds. Both instances point at the same
        /// passwd file and maildir under mDir, so a message delivered once is visible on every
        /// port.
        /// </summary>
        private Process Start(string name, bool ssl, int port, int sslPort)
        {
            var dir = Path.Combine(mDir, name);
            Directory.CreateDirectory(dir);
            var conf = Path.Combine(dir, "dovecot.conf");
            // Doubled braces are literal braces in the interpolated string. With ssl off, the
            // cert, key and dh lines collapse to an empty line. The userdb maps every user to uid
            // and gid 65534, and Deliver chowns the maildir to match.
            File.WriteAllText(conf, $@"base_dir = {dir}/run
state_dir = {dir}/state
log_path = {dir}/log
protocols = pop3
listen = 127.0.0.1
ssl = {(ssl ? "yes" : "no")}
{(ssl ? $"ssl_cert = <{NetTests.DataPath("tls", "cert.pem")}\nssl_key = <{NetTests.DataPath("tls", "key.pem")}\nssl_dh = </usr/share/dovecot/dh.pem" : "")}
disable_plaintext_auth = no
mail_location = maildir:{mDir}/mail/%u
passdb {{
  driver = passwd-file
  args = scheme=PLAIN {mDir}/passwd
}}
userdb {{
  driver = static
  args = uid=65534 gid=65534 home={mDir}/home/%u
}}
service pop3-login {{
  inet_listener pop3 {{
    port = {port}
  }}
  inet_listener pop3s {{
    port = {sslPort}
    ssl = yes
  }}
}}
");
            // -F keeps dovecot in the foreground, so this Process is the server itself and Dispose
            // can kill it.
            var p = Process.Start(new ProcessStartInfo("dovecot", $"-F -c {conf}") { RedirectStandardError = true, RedirectStandardOutput = true });
            // Retries every 100 ms. The exception filter stops catching once i reaches 100, so a
            // server that is not up after about ten seconds makes fixture construction throw.
            using (var c = new TcpClient())
                for (var i = 0; ; i++)
                    try { c.Connect(IPAddress.Loopback, port); break; }
                    catch (SocketException) when (i < 100) { Thread.Sleep(100); }
            return p;
        }

        /// <summary>
        /// Puts the test message into bob's mailbox count times.
        /// </summary>
        public void Deliver(int count)
        {
            // Builds the maildir layout that mail_location expects: new, cur and tmp under mail
            // and the user name. CreateDirectory does nothing for existing folders, so repeated
            // calls only add messages.
            var box = Path.Combine(mDir, "mail", "bob");
            foreach (var sub in new[] { "new", "cur", "tmp" })
                Directory.CreateDirectory(Path.Combine(box, sub));
            // Each copy gets a unique GUID file name in new, so messages pile up across tests
            // instead of replacing each other.
            for (var i = 0; i < count; i++)
                File.Copy(NetTests.DataPath("mail", "multipart.eml"), Path.Combine(box, "new", Guid.NewGuid().ToString("N") + ".eml"));
            // Hands the files to uid and gid 65534, the ids the userdb assigns. WaitForExit makes
            // sure the ownership change is done before a test connects.
            Process.Start("chown", $"-R 65534:65534 {mDir}/mail").WaitForExit();
        }

        /// <summary>
        /// Kills each server together with its child processes and waits for it to exit before the
        /// folder it writes into is deleted. It then removes the certificate that the constructor
        /// added.
        /// </summary>
        public void Dispose()
        {
            foreach (var p in mProcesses)
            {
                p.Kill(true);
                p.WaitForExit();
            }
            Directory.Delete(mDir, true);
            using (var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Remove(X509CertificateLoader.LoadCertificateFromFile(NetTests.DataPath("tls", "cert.pem")));
            }
        }
    }

    /// <summary>
    /// IClassFixture shares one Dovecot across every test in this class. Because the mailbox is
    /// shared, the tests check count &gt;= 2 rather than exact counts.
    /// </summary>
    public class Pop3Tests : IClassFixture<Dovecot>
    {
        private readonly Dovecot mDovecot;

        public Pop3Tests(Dovecot dovecot)
        {
            mDovecot = dovecot;
        }

        /// <summary>
        /// Shared body of the three read tests, varied only by client factory and port. It delivers
        /// two messages, reads message 1 in a first session and checks the decoded subject. In a
        /// second session it expects one message fewer, then deletes message 1. Example: with an
        /// empty box beforehand, the first session counts 2 and the second expects 1.
        /// </summary>
        private void ReadAndDelete(Func<POP3Client> create, int port)
        {
            mDovecot.Deliver(2);
            using (var client = create())
            {
                client.Connect("localhost", port);
                client.Authenticate("bob", "secret");
                var count = client.GetMessageCount();
                Assert.True(count >= 2);
                var ms = new MemoryStream();
                client.GetMessage(1, ms);
                // Rewinds the stream that GetMessage wrote into, so MailMessage parses from the
                // start.
                ms.Position = 0;
                using (var mail = new MailMessage(ms))
                    Assert.Equal("Grüße aus Berlin", mail.Subject);
                client.Disconnect();

                // Reconnects the same client object after Disconnect, so Connect must work on a
                // disconnected client.
                client.Connect("localhost", port);
                client.Authenticate("bob", "secret");
                Assert.Equal(count - 1, client.GetMessageCount());
                client.DeleteMessage(1);
                client.Disconnect();
            }
        }

        [Fact]
        public void POP3Client_ReadsAndDeletesInClearText() => ReadAndDelete(() => new POP3Client(), mDovecot.PlainPort);

        [Fact]
        public void POP3Client_SwitchesToTlsWithStls() => ReadAndDelete(() => new POP3Client(), mDovecot.StlsPort);

        [Fact]
        public void POP3SSLClient_ReadsOverTls() => ReadAndDelete(() => new POP3SSLClient(), mDovecot.SslPort);

        [Fact]
        public void POP3Client_RefusesAWrongPassword()
        {
            using (var client = new POP3Client())
            {
                client.Connect("localhost", mDovecot.PlainPort);
                // A rejected password is expected to surface as ProtocolViolationException from
                // Authenticate, not as a return value.
                Assert.Throws<ProtocolViolationException>(() => client.Authenticate("bob", "wrong"));
            }
        }
    }
}
