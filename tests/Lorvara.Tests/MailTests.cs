/*
 * Exercises Lorvara's SMTP server and mail parser. The theory starts an Inbox on a free loopback
 * port and sends a sample message with curl, optionally upgraded with STARTTLS; Inbox keeps the
 * raw bytes, which MailMessage then parses. The other tests parse the sample file or inline text
 * directly. They check decoded headers, parts and attachments, save the message again without
 * attachments, and decode RFC 2047 encoded words with QEncodingString.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Lorvara.Net;
using Lorvara.Net.Mail;
using Xunit;

namespace Lorvara.Tests
{
    public class MailTests
    {
        private static readonly string MESSAGE = NetTests.DataPath("mail", "multipart.eml");

        private class Inbox : SmtpServer
        {
            /// <summary>
            /// Filled on the server's connection thread and taken by the test with a timeout, so a
            /// message that never arrives fails the test after five seconds.
            /// </summary>
            public readonly BlockingCollection<byte[]> Messages = new BlockingCollection<byte[]>();

            // Connections start in clear text; the certificate serves STARTTLS only.
            protected override Stream CreateSecureStream(Stream strm) => strm;

            protected override void ProcessIncomingMessage(IPEndPoint ep, Stream strm)
            {
                var ms = new MemoryStream();
                // The whole incoming stream is kept as raw bytes for the test to parse later.
                strm.CopyTo(ms);
                Messages.Add(ms.ToArray());
            }
        }

        private static void Curl(params string[] args)
        {
            var psi = new ProcessStartInfo("curl") { RedirectStandardError = true, RedirectStandardOutput = true };
            // -sS hides progress output but keeps error messages, and --max-time 20 stops curl
            // from hanging the test.
            foreach (var a in new[] { "-sS", "--max-time", "20" }.Concat(args))
                psi.ArgumentList.Add(a);
            using (var p = Process.Start(psi))
            {
                var err = p.StandardError.ReadToEnd() + p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                // The collected output becomes the assertion message when curl fails.
                Assert.True(p.ExitCode == 0, err);
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SmtpServer_ReceivesAMessageFromCurl(bool startTls)
        {
            using (var server = new Inbox { ServerCertificate = startTls ? NetTests.Certificate() : null })
            {
                server.Start(IPAddress.Loopback, 0);
                // The server was started on port 0, so LocalEndPoint supplies the port the system
                // actually assigned for curl's URL.
                var url = "smtp://127.0.0.1:" + server.LocalEndPoint.Port;
                var args = new[] { "--url", url, "--mail-from", "j@example.org", "--mail-rcpt", "a@example.org", "--upload-file", MESSAGE };
                if (startTls)
                    args = args.Concat(new[] { "--ssl-reqd", "--cacert", NetTests.DataPath("tls", "cert.pem") }).ToArray();
                Curl(args);
                Assert.True(server.Messages.TryTake(out var received, 5000));
                using (var mail = new MailMessage(new MemoryStream(received)))
                {
                    Assert.Equal("Grüße aus Berlin", mail.Subject);
                    // The sample message is expected to parse into three top-level parts.
                    Assert.Equal(3, mail.Parts.Length);
                }
            }
        }

        [Fact]
        public void MailMessage_ParsesPartsAndSavesWithoutAttachments()
        {
            using (var mail = new MailMessage(new MemoryStream(File.ReadAllBytes(MESSAGE))))
            {
                Assert.Equal("Jürgen M <j@example.org>", mail.From);
                Assert.Equal("Grüße aus Berlin", mail.Subject);
                // Content is compared after decoding, starting with the first text part's lines
                // joined by CRLF.
                Assert.StartsWith("Hallo Jürgen,\r\nsee the file.", mail.Parts[0].GetContentString());
                var attachments = mail.FlattenAttachments();
                // FlattenAttachments returns the attachments in message order with their file
                // names.
                Assert.Equal(new[] { "data.bin", "ab.txt" }, attachments.Select(x => x.Filename));
                Assert.Equal(new byte[] { 0, 1, 2, 3, 4 }, attachments[0].GetContentBytes());
                Assert.Equal("ab", Encoding.ASCII.GetString(attachments[1].ToByteArray()));

                var saved = new MemoryStream();
                // Saving drops the attachment parts, so the first part is followed directly by the
                // closing boundary XYZ.
                mail.SaveAsMessageWithoutAttachments(saved);
                var text = Encoding.UTF8.GetString(saved.ToArray());
                Assert.Contains("see the file.\r\n--XYZ--", text);
                saved.Position = 0;
                // Parsing the saved form again must give one part, no attachments and the same
                // text.
                using (var back = new MailMessage(saved))
                {
                    Assert.Single(back.Parts);
                    Assert.Empty(back.FlattenAttachments());
                    Assert.Equal(mail.Parts[0].GetContentString(), back.Parts[0].GetContentString());
                }
            }
        }

        [Fact]
        public void MailMessage_DeepInspectionOpensAForwardedMessageInANestedPart()
        {
            // The forwarded message sits two multipart levels down: a message/rfc822 part inside
            // boundary B, which is inside boundary A.
            var text = "Content-Type: multipart/mixed; boundary=\"A\"\r\n\r\n--A\r\nContent-Type: multipart/mixed; boundary=\"B\"\r\n\r\n"
                + "--B\r\nContent-Type: message/rfc822\r\n\r\nContent-Type: text/plain\r\n\r\nforwarded\r\n--B--\r\n--A--\r\n";
            // The second argument turns on deep inspection, under which the rfc822 part is parsed
            // as a message so that its content is the text/plain body without its header lines;
            // TrimEnd removes the trailing line break.
            using (var mail = new MailMessage(new MemoryStream(Encoding.ASCII.GetBytes(text)), true))
                Assert.Equal("forwarded", mail.Parts[0].Parts[0].GetContentString().TrimEnd());
        }

        [Fact]
        public void QEncoding_DecodesUnderscoresAndJoinsAdjacentWords()
        {
            // Underscores in a Q word decode to spaces, and the whitespace between two adjacent
            // encoded words is dropped, so the two words join directly.
            Assert.Equal("a b c", QEncodingString.Decode("=?utf-8?Q?a_b?= =?utf-8?B?IGM=?="));
            // Text that only starts like an encoded word but is incomplete is returned unchanged.
            Assert.Equal("x =?bad", QEncodingString.Decode("x =?bad"));
            // Q hex escapes are decoded in the named charset, and the space before plain text that
            // follows an encoded word is kept.
            Assert.Equal("Grüße und", QEncodingString.Decode("=?iso-8859-1?Q?Gr=FC=DFe?= und"));
        }
    }
}
