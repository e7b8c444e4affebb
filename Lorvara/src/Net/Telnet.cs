/*
 * Reads and writes CRLF-terminated text commands on an InterBuffer. ReadCommand takes one line and
 * returns its first word in upper case. It keeps the raw bytes after the first space for the
 * GetCommandArguments methods, which therefore reflect the most recent ReadCommand. The Write
 * methods encode strings, ASCII by default, and WriteLine adds CRLF.
 */
using Lorvara.IO;
using Lorvara.Net;
using System;
using System.IO;
using System.Globalization;
using System.Net.Sockets;
using System.Text;

namespace Lorvara.Net
{
    public class Telnet : InterBuffer
    {
        private static readonly Byte[] CRLF = new Byte[] { 0x0D, 0x0A };

        /// <summary>
        /// Argument bytes of the last command line; null when that line had no space.
        /// </summary>
        private Byte[] mRemData;

        public Telnet(Stream strm)
            : this(strm, false)
        { }
        public Telnet(Stream strm, Boolean ownsStream)
            : base(strm, ownsStream)
        { }
        public Telnet(InterBuffer buffer)
            : base(buffer)
        { }

        public String ReadCommand()
        {
            // The method returns null when Goto cannot reach the CRLF marker or Forward cannot
            // step over it.
            if (!Goto(CRLF))
            {
                return null;
            }
            ArraySegment<Byte> seg = PeekBytes(false);
            if (!Forward(CRLF.Length, false))
            {
                return null;
            }
            String str = Encoding.ASCII.GetString(seg.Array, seg.Offset, seg.Count);
            // ASCII decoding yields one char per byte, so this char index is also the byte offset
            // into seg. For example, "user Bob" gives idx 4, copies 8 - 4 - 1 = 3 bytes "Bob" and
            // returns "USER".
            Int32 idx = str.IndexOf(' ');

            try
            {
                if (idx < 0)
                {
                    // Clears the previous command's arguments so they are not returned for this
                    // one.
                    mRemData = null;
                    return str.ToUpper(CultureInfo.InvariantCulture);
                }
                mRemData = new Byte[seg.Count - idx - 1];
                Array.Copy(seg.Array, seg.Offset + idx + 1, mRemData, 0, mRemData.Length);
                return str.Remove(idx).ToUpper(CultureInfo.InvariantCulture);
            }
            finally
            {
                // Runs on both return paths, once the command and its arguments have been taken
                // out.
                Remove(true);
            }
        }
        public virtual String GetCommandArguments()
        {
            return GetCommandArguments(Encoding.ASCII);
        }
        public virtual String GetCommandArguments(Encoding encoding)
        {
            if (mRemData == null)
            {
                return null;
            }
            return encoding.GetString(mRemData);
        }
        public virtual String GetCommandArgumentsToUpper()
        {
            return GetCommandArgumentsToUpper(Encoding.ASCII);
        }
        /// <summary>
        /// Returns null when there are no arguments; otherwise the text is upper-cased with
        /// invariant culture rules.
        /// </summary>
        public virtual String GetCommandArgumentsToUpper(Encoding encoding)
        {
            String str = GetCommandArguments(encoding);
            if (str == null)
            {
                return str;
            }
            return str.ToUpper(CultureInfo.InvariantCulture);
        }
        public virtual void Write(String str)
        {
            Write(str, Encoding.ASCII);
        }
        public virtual void Write(String str, Encoding encoding)
        {
            this.WriteBytes(encoding.GetBytes(str));
        }
        public virtual void WriteLine()
        {
            this.WriteBytes(CRLF);
        }
        public virtual void WriteLine(String str)
        {
            Write(str);
            WriteLine();
        }
        public virtual void WriteLine(String str, Encoding encoding)
        {
            Write(str, encoding);
            WriteLine();
        }
    }
}
