/*
 * POP3 over implicit TLS on port 995. The TLS handshake runs before the greeting is read, instead
 * of the STLS upgrade the plain client attempts.
 */
using Lorvara.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;

namespace Lorvara.Net.Mail {
    public class POP3SSLClient : POP3Client {
        private const int DEFAULTPORT = 995;
        public override void Connect(string pHostname) {
            base.Connect(pHostname, DEFAULTPORT);
        }

        public override void Connect(IPAddress pIPAddress) {
            base.Connect(pIPAddress, DEFAULTPORT);
        }
        protected override void ConnectAccept(string pHostname) {
            // Only certificates with no policy errors are accepted, and a null pHostname becomes
            // an empty target name.
            var ssl = new System.Net.Security.SslStream(mBuffer.BaseStream, false, delegate (object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors error) { return error == SslPolicyErrors.None; });
            mBuffer.BaseStream = ssl;
            ssl.AuthenticateAsClient(pHostname ?? "");
            Welcome();
        }
    }
}
