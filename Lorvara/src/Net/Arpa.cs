using System;
using System.IO;
using System.Text;
using Lorvara.IO;

namespace Lorvara.Net
{
    /// <summary>
    /// Line and header reading for text protocols in the ARPA style (CRLF lines, RFC 822 headers).
    /// </summary>
    public class Arpa : InterBuffer
    {
        private static readonly byte[] CRLF = new byte[] { 13, 10 };

        public Arpa(Stream strm, bool ownsStream)
            : base(strm, ownsStream)
        { }

        public Arpa(Arpa arpa)
            : base(arpa)
        { }

        /// <summary>
        /// While set, the bytes read are kept, so Reset can go back to where keeping began.
        /// </summary>
        public bool KeepBuffer { get => KeepBytes; set => KeepBytes = value; }

        /// <summary>
        /// How many kept bytes have been taken since keeping began.
        /// </summary>
        public int BufferSkip => RemovedBytes;

        /// <summary>
        /// Goes back to the first kept byte.
        /// </summary>
        public void Reset() => ResetBuffer();

        /// <summary>
        /// Frees the kept bytes now.
        /// </summary>
        public void ForceOptimize() => DropRemovedBytes();

        public string GetString() => GetString(false);

        /// <summary>
        /// The line from the first buffered byte to the next CRLF, which is taken with it; null
        /// when the stream ends first.
        /// </summary>
        public string ReadLine()
        {
            if (!Goto(CRLF))
                return null;
            var line = GetString(false);
            Forward(CRLF.Length, true);
            return line;
        }

        /// <summary>
        /// One header with its folded continuation lines joined; "" for the blank line that ends
        /// the headers, null at the end of the stream.
        /// </summary>
        public string ReadHeader()
        {
            var line = ReadLine();
            if (string.IsNullOrEmpty(line))
                return line;
            var sb = new StringBuilder(line);
            for (int next; (next = PeekByte()) == ' ' || next == '\t';)
            {
                var more = ReadLine();
                if (more == null)
                    return null;
                sb.Append(' ').Append(more.Trim(' ', '\t'));
            }
            return sb.ToString();
        }

        public void Write(string str)
        {
            var bytes = Encoding.ASCII.GetBytes(str);
            Write(bytes, 0, bytes.Length);
        }

        public void WriteLine()
        {
            Write(CRLF, 0, CRLF.Length);
        }

        public void WriteLine(string str)
        {
            Write(str);
            WriteLine();
        }
    }
}
