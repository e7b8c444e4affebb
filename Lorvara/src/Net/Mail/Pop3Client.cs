/*
 * POP3 client built on MailClient, whose Command, ReceiveAnswer and mBuffer carry the traffic. On
 * connect it reads the greeting and tries STLS, switching the buffer to a TLS stream if the server
 * agrees. After that, each operation sends one command and requires a reply starting with +OK,
 * throwing ProtocolViolationException otherwise. Public operations lock the client, so commands
 * from several threads do not interleave on the connection.
 */
using Lorvara.IO;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;

namespace Lorvara.Net.Mail {
    public class POP3Client : MailClient {
        private const int DEFAULTPORT = 110;

        public override void Connect(string pHostname) { base.Connect(pHostname, DEFAULTPORT); }

        public override void Connect(IPAddress pIPAddress) { base.Connect(pIPAddress, DEFAULTPORT); }

        public override void Disconnect() {
            lock(this) {
                try {
                    // QUIT errors are ignored, so the local connection is closed even when the
                    // server is already gone.
                    Command("QUIT");
                    ReceiveAnswer();
                } catch { }
                base.Disconnect();
            }
        }

        protected override void ConnectAccept(string pHostname) {
            Welcome();

            Command("STLS");
            // A server that refuses STLS answers with something other than +OK, and the session
            // continues unencrypted.
            if (ReceiveAnswer().StartsWith("+OK", StringComparison.InvariantCultureIgnoreCase)) {
                // The callback accepts only certificates with no policy errors, so a bad
                // certificate makes AuthenticateAsClient throw.
                var ssl = new System.Net.Security.SslStream(mBuffer.BaseStream, false, delegate (object sender, X509Certificate cert, X509Chain chain, System.Net.Security.SslPolicyErrors error) { return error == System.Net.Security.SslPolicyErrors.None; });
                mBuffer.BaseStream = ssl;
                ssl.AuthenticateAsClient(pHostname ?? "");
            }
        }

        protected void Welcome() {
            // mCommand names the step for ThrowDefaultError's message; the greeting is then
            // checked like any other answer.
            mCommand = "welcome";
            ThrowOnError();
        }

        public override void Authenticate(string pUsername, string pPassword) {
            lock(this) {
                CommandAndThrowOnError("USER " + pUsername);
                if (!string.IsNullOrEmpty(pPassword)) CommandAndThrowOnError("PASS " + pPassword);
            }
        }

        public override int GetMessageCount() {
            lock (this) {
                Command("LIST");
                ThrowOnError();

                // The multi-line LIST reply ends with a line holding only a dot. Each line of the
                // reply that starts with digits counts as one message.
                mBuffer.GotoBeyond(Encoding.ASCII.GetBytes(".\r\n"));
                return Regex.Matches(mBuffer.GetString(Encoding.ASCII, true), "^[0-9]+", RegexOptions.CultureInvariant | RegexOptions.Multiline).Count;
            }
        }

        public override void GetMessage(int pSequenceNum, System.IO.Stream pTargetStream) {
            GetMessage(pSequenceNum, pTargetStream, true);
        }
        public void GetMessage(int pSequenceNum, System.IO.Stream pTargetStream, bool delete) {
            lock(this) {
                Command("RETR " + pSequenceNum);
                ThrowOnError();

                mBuffer.GotoBeyond(Encoding.ASCII.GetBytes("\r\n.\r\n"));
                var seg = mBuffer.PeekBytes(false);
                // Count - 3 drops the final ".\r\n" and keeps the CRLF that ends the message's
                // last line.
                pTargetStream.Write(seg.Array, seg.Offset, seg.Count - 3);
                mBuffer.Remove(true);

                // The two-argument overload passes true, so by default a message is deleted after
                // it is copied. Under POP3, DELE only takes effect when QUIT ends the session.
                if (delete) DeleteMessage(pSequenceNum);
            }
        }

        public void DeleteMessage(int pSequenceNum) {
            lock(this) {
                CommandAndThrowOnError("DELE " + pSequenceNum);
            }
        }

        protected void ThrowOnError() {
            ThrowOnError(ReceiveAnswer());
        }

        protected void ThrowOnError(string answer) {
            if (!answer.StartsWith("+OK", StringComparison.InvariantCultureIgnoreCase)) {
                ThrowDefaultError();
            }
        }

        protected void CommandAndThrowOnError(string command) {
            Command(command);
            ThrowOnError();
        }

        protected void ThrowDefaultError() { throw new ProtocolViolationException("Server did not respond with +OK on " + mCommand); }
    }
}
