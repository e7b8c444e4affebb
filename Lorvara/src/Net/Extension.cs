using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace Lorvara.Net
{
    /// <summary>
    /// Byte and stream helpers of the network code. Integers are read and written in the
    /// machine's order; NetworkByteOrder turns them to and from big-endian.
    /// </summary>
    public static class Extension
    {
        public static Int16 NetworkByteOrder(this Int16 value) => IPAddress.HostToNetworkOrder(value);
        public static UInt16 NetworkByteOrder(this UInt16 value) => unchecked((UInt16)IPAddress.HostToNetworkOrder((Int16)value));
        public static Int32 NetworkByteOrder(this Int32 value) => IPAddress.HostToNetworkOrder(value);
        public static UInt32 NetworkByteOrder(this UInt32 value) => unchecked((UInt32)IPAddress.HostToNetworkOrder((Int32)value));

        /// <summary>
        /// Reads count bytes, or fewer when the stream ends first.
        /// </summary>
        public static Byte[] ReadBytes(this Stream stream, Int32 count)
        {
            var retVal = new Byte[count];
            var read = 0;
            for (int n; read < count && (n = stream.Read(retVal, read, count - read)) > 0;)
                read += n;
            if (read < count)
                Array.Resize(ref retVal, read);
            return retVal;
        }

        /// <summary>
        /// Reads count bytes; throws EndOfStreamException when the stream ends first.
        /// </summary>
        internal static Byte[] ReadExactly(Stream stream, Int32 count)
        {
            var retVal = ReadBytes(stream, count);
            if (retVal.Length != count)
                throw new EndOfStreamException();
            return retVal;
        }

        public static Int16 ReadInt16(this Stream stream) => BitConverter.ToInt16(ReadExactly(stream, 2), 0);
        public static UInt16 ReadUInt16(this Stream stream) => BitConverter.ToUInt16(ReadExactly(stream, 2), 0);
        public static Int32 ReadInt32(this Stream stream) => BitConverter.ToInt32(ReadExactly(stream, 4), 0);
        public static String ReadUTF8(this Stream stream, Int32 count) => Encoding.UTF8.GetString(ReadExactly(stream, count));
        public static String ReadASCII(this Stream stream, Int32 count) => Encoding.ASCII.GetString(ReadExactly(stream, count));

        public static void WriteInt16(this Stream stream, Int16 value) => WriteBytes(stream, BitConverter.GetBytes(value));
        public static void WriteInt32(this Stream stream, Int32 value) => WriteBytes(stream, BitConverter.GetBytes(value));
        public static void WriteBytes(this Stream stream, Byte[] data) => stream.Write(data, 0, data.Length);
        public static void WriteBytes(this Stream stream, ArraySegment<Byte> data) => stream.Write(data.Array, data.Offset, data.Count);
        public static void WriteASCII(this Stream stream, String text) => WriteBytes(stream, Encoding.ASCII.GetBytes(text));

        /// <summary>
        /// Copies length bytes from the stream's position; throws when it ends first.
        /// </summary>
        public static void CopyTo(this Stream source, Stream target, Int64 length)
        {
            var buffer = new Byte[80 * 1024];
            while (length > 0)
            {
                var n = source.Read(buffer, 0, (Int32)System.Math.Min(buffer.Length, length));
                if (n <= 0)
                    throw new EndOfStreamException();
                target.Write(buffer, 0, n);
                length -= n;
            }
        }

        /// <summary>
        /// The first index, at or after from, at which pattern stands in data before end (the
        /// length of data when end is negative), or -1.
        /// </summary>
        public static Int32 IndexOf(this Byte[] data, Byte[] pattern, Int32 from = 0, Int32 end = -1)
        {
            for (var i = from; i <= (end < 0 ? data.Length : end) - pattern.Length; i++)
            {
                var j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                    j++;
                if (j == pattern.Length)
                    return i;
            }
            return -1;
        }

        public static Boolean Equals(Byte[] a, Byte[] b)
            => a == b || (a != null && b != null && a.Length == b.Length && IndexOf(a, b) == 0);

        public static T[] Create<T>(this Int32 count, Func<Int32, T> create)
        {
            var retVal = new T[count];
            for (var i = 0; i < count; i++)
                retVal[i] = create(i);
            return retVal;
        }

        /// <summary>
        /// The first item with the smallest key, or default(T) when there are none.
        /// </summary>
        public static T MinOrDefault<T>(this IEnumerable<T> items, Func<T, Int32> key)
        {
            var retVal = default(T);
            var min = 0;
            var first = true;
            foreach (var item in items)
            {
                var k = key(item);
                if (first || k < min)
                {
                    retVal = item;
                    min = k;
                    first = false;
                }
            }
            return retVal;
        }
    }
}
