/*
 * Abstract SMTP receiver on the TelnetServer base. Each connection runs ProcessAsync, which
 * answers commands through a small state machine. The body of each DATA command is passed as a
 * stream to the subclass's ProcessIncomingMessage. A session ends on QUIT, on a repeated EXPN,
 * VRFY or HELP, on the command after the fifth failure, or when ReadCommand returns null. When
 * ServerCertificate is set, STARTTLS swaps the connection's stream for a TLS stream.
 */
using Lorvara.IO;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;

namespace Lorvara.Net.Mail {
    public abstract class SmtpServer : TelnetServer {
        protected abstract void ProcessIncomingMessage(System.Net.IPEndPoint ep, System.IO.Stream strm);

        public virtual void Start() {
            // The port depends only on whether ServerCertificate is set: 25 without one, 465 with
            // one.
            base.Start(ServerCertificate == null ? 25 : 465);
        }

        protected override void ProcessAsync(Socket sock, Lorvara.Net.Telnet telnet) {
            telnet.WriteLine("220 LORVARA SMTP READY");

            System.IO.Stream oldstrm = null;
            bool helloSent = false;
            bool mailFromSent = false;
            bool mailToSent = false;
            bool expn = false, vrfy = false, help = false;
            // Counts out-of-sequence and unknown commands. It is checked before each command is
            // handled, so the command after the fifth failure gets 221 BYE and is not run.
            int fails = 0;
            for(string command = telnet.ReadCommand(); command != null; command = telnet.ReadCommand()) {
                if (fails >= 5) {
                    telnet.WriteLine("221 BYE");
                    return;
                }

                switch (command) {
                    case "HELO":
                        // A second greeting is a sequence error. STARTTLS clears helloSent, so the
                        // client has to greet again over TLS.
                        if (!helloSent) {
                            helloSent = true;
                            telnet.WriteLine("250 OK");
                        } else {
                            fails++;
                            telnet.WriteLine("503 BAD SEQUENCE");
                        }
                        break;
                    case "EHLO":
                        if (!helloSent) {
                            helloSent = true;
                            telnet.WriteLine("250-OK");
                            // Every line of the multi-line reply except the last starts with 250-.
                            // STARTTLS is advertised even without a certificate, and in that case
                            // the command answers 454.
                            telnet.WriteLine("250 STARTTLS");
                        } else {
                            fails++;
                            telnet.WriteLine("503 BAD SEQUENCE");
                        }
                        break;
                    case "STARTTLS":
                        // A non-null oldstrm marks that TLS has already started, so a second
                        // STARTTLS answers 503.
                        if (oldstrm == null) {
                            if (ServerCertificate != null) {
                                telnet.WriteLine("220 TLS OK");
                                oldstrm = telnet.BaseStream;
                                // The inner stream is left open when the SslStream is disposed.
                                // The callback would accept any client certificate, but
                                // AuthenticateAsServer is told not to require one.
                                var strm = new SslStream(oldstrm, true, (sender, cert, chain, error) => true);
                                try {
                                    strm.AuthenticateAsServer(ServerCertificate, false, ServerProtocols, false);
                                } catch (Exception) {
                                    strm.Dispose();
                                    // A failed handshake disposes the TLS wrapper and rethrows,
                                    // which ends the session with that exception.
                                    throw;
                                }
                                telnet.BaseStream = strm;
                                telnet.OwnsStream = true;

                                telnet.Clear();

                                helloSent = false;
                            } else
                                telnet.WriteLine("454 SERVER HAS NO CERTIFICATE");
                        } else
                            telnet.WriteLine("503 STARTTLS ALREADY ISSUED");
                        break;
                    case "MAIL":
                        // MAIL needs a greeting and is accepted once per transaction; RSET or a
                        // completed DATA opens the next transaction.
                        if (helloSent && !mailFromSent) {
                            mailFromSent = true;
                            telnet.WriteLine("250 OK");
                        } else {
                            fails++;
                            telnet.WriteLine("503 BAD SEQUENCE");
                        }
                        break;
                    case "RCPT":
                        // Any number of RCPT commands is accepted after MAIL.
                        if (mailFromSent) {
                            mailToSent = true;
                            telnet.WriteLine("250 OK");
                        } else {
                            fails++;
                            telnet.WriteLine("503 BAD SEQUENCE");
                        }
                        break;
                    case "NOOP":
                        telnet.WriteLine("250 OK");
                        break;
                    case "RSET":
                        // Clears only the transaction; the greeting and TLS state stay as they
                        // are.
                        mailFromSent = false;
                        mailToSent = false;
                        telnet.WriteLine("250 OK");
                        break;
                    case "DATA":
                        if (mailToSent) {
                            telnet.WriteLine("354 START MAIL INPUT; END WITH <CRLF>.<CRLF>");

                            // The telnet object is passed as the InterBuffer, so the body is read
                            // from the same buffered connection as the commands.
                            using (var strm = new DataStream(telnet)) {
                                ProcessIncomingMessage((IPEndPoint)sock.RemoteEndPoint, strm);

                                // Consumes any body the handler left unread, up to and including
                                // the dot line, so the next command is read from after it.
                                strm.EnsureEndOfFile();
                            }

                            mailFromSent = false;
                            mailToSent = false;

                            telnet.WriteLine("250 OK");
                        } else {
                            fails++;
                            telnet.WriteLine("503 BAD SEQUENCE");
                        }
                        break;
                    case "QUIT":
                        telnet.WriteLine("221 BYE");
                        return;
                    case "EXPN":
                        // The first EXPN, VRFY or HELP gets 502; a second of the same kind ends
                        // the session.
                        if (expn) {
                            telnet.WriteLine("221 BYE");
                            return;
                        }
                        expn = true;
                        telnet.WriteLine("502 COMMAND NOT IMPLEMENTED");
                        break;
                    case "VRFY":
                        if (vrfy) {
                            telnet.WriteLine("221 BYE");
                            return;
                        }
                        vrfy = true;
                        telnet.WriteLine("502 COMMAND NOT IMPLEMENTED");
                        break;
                    case "HELP":
                        if (help) {
                            telnet.WriteLine("221 BYE");
                            return;
                        }
                        help = true;
                        telnet.WriteLine("502 COMMAND NOT IMPLEMENTED");
                        break;
                    default:
                        // Unknown commands count toward the failure limit.
                        fails++;
                        telnet.WriteLine("500 INVALID");
                        break;
                }
            }
        }

        /// <summary>
        /// Read-only stream over the DATA body. It hands out buffered bytes up to the CRLF.CRLF
        /// terminator and returns 0 once the terminator is reached.
        /// </summary>
        private class DataStream : Lorvara.IO.ReadOnlyStream {
            /// <summary>
            /// mEndOfFile is set once the terminator is in the buffer. mEndOfFileWritten is set
            /// once the terminator's final three bytes have been consumed.
            /// </summary>
            private bool mEndOfFile;
            private bool mEndOfFileWritten;
            private InterBuffer mBuffer;

            public DataStream(InterBuffer buffer) : base(buffer, false) {
                mBuffer = buffer;
            }

            public override int Read(byte[] buffer, int offset, int count) {
                if (mEndOfFile) {
                    var rd = CopyBytes(buffer, offset, count);
                    if (rd > 0) {
                        return rd;
                    }

                    EnsureEndOfFileWritten();
                    return 0;
                }

                // Find sets mEndOfFile through its out parameter; a false return ends the read
                // with an exception.
                if (!mBuffer.Find(out mEndOfFile, new byte[] { 13, 10, 46, 13, 10 })) {
                    throw new Exception("No more data to read.");
                }

                if (mEndOfFile) {
                    // The five-byte terminator is split into 2 and 3. This step passes 2 so the
                    // CRLF before the dot stays part of the body, and the remaining ".\r\n" is
                    // skipped once by EnsureEndOfFileWritten.
                    mBuffer.Forward(2, false);
                }

                return CopyBytes(buffer, offset, count);
            }

            /// <summary>
            /// Copies at most count of the bytes PeekBytes exposes and removes exactly those from
            /// the buffer. It returns 0 when none are left.
            /// </summary>
            private int CopyBytes(byte[] buffer, int offset, int count) {
                var local = mBuffer.PeekBytes(false);
                if (count > local.Count)
                    count = local.Count;

                if (count > 0) {
                    Array.Copy(local.Array, local.Offset, buffer, offset, count);
                    mBuffer.Remove(count, true);
                }
                return count;
            }

            private void EnsureEndOfFileWritten() {
                if (!mEndOfFileWritten) {
                    mEndOfFileWritten = true;
                    mBuffer.Forward(3, true);
                }
            }

            public bool EnsureEndOfFile() {
                if (!mEndOfFile) {
                    // When the terminator has not been found yet, GotoBeyond moves past it, and
                    // its result sets both flags, since the whole terminator is then consumed.
                    return mEndOfFile = mEndOfFileWritten = mBuffer.GotoBeyond(new byte[] { 13, 10, 46, 13, 10 });
                }
                EnsureEndOfFileWritten();
                return mEndOfFile;
            }
        }
    }
}
