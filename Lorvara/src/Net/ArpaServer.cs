using System.IO;
using System.Net.Sockets;

namespace Lorvara.Net
{
    public abstract class ArpaServer : TcpServer
    {
        protected override void ProcessAsync(Socket sock, Stream strm)
        {
            // The Arpa wrapper does not own the stream, so disposing it leaves closing the stream
            // to the caller.
            using (Arpa arpa = new Arpa(strm, false))
            {
                ProcessAsync(sock, arpa);
            }
        }

        protected abstract void ProcessAsync(Socket sock, Arpa arpa);
    }
}
