/*
 * Bridges TcpServer's per-connection callback to Telnet. It wraps each connection's stream in a
 * Telnet and disposes that wrapper once the subclass's ProcessAsync(Socket, Telnet) returns or
 * throws.
 */
using System.Net.Sockets;
using System.IO;

namespace Lorvara.Net
{
    public abstract class TelnetServer : TcpServer
    {
        protected override void ProcessAsync(Socket sock, Stream strm)
        {
            using (Telnet telnet = new Telnet(strm))
            {
                ProcessAsync(sock, telnet);
            }
        }

        protected abstract void ProcessAsync(Socket sock, Telnet telnet);
    }
}
