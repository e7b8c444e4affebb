using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Lorvara
{
    public static class Extension
    {
        #region Public Static Methods
        /// <summary>
        /// Returns the first index from 0 below count for which skip is false, or count when
        /// there is none.
        /// </summary>
        public static Int32 Bypass(this Int32 count, Func<Int32, Boolean> skip)
            => Bypass(count, 0, skip);
        public static Int32 Bypass(this Int32 count, Int32 start, Func<Int32, Boolean> skip)
        {
            var i = start;
            while (i < count && skip(i))
                i++;
            return i;
        }

        public static TResult Cast<T, TResult>(this T value, Func<T, TResult> func)
            => func(value);

        public static UInt32 NetworkByteOrder(UInt32 value)
            => Net.Extension.NetworkByteOrder(value);

        public static void WriteBytes(this Stream stream, Byte[] data)
            => Net.Extension.WriteBytes(stream, data);

        public static Byte[] ReadBytes(this Stream stream, Int32 count)
            => Net.Extension.ReadBytes(stream, count);

        /// <summary>
        /// Copies length bytes of unmanaged memory starting at source to the stream.
        /// </summary>
        public static void CopyTo(this IntPtr source, Stream target, Int64 length)
        {
            var buffer = new Byte[(Int32)System.Math.Min(length, 80 * 1024)];
            for (Int64 done = 0; done < length;)
            {
                var n = (Int32)System.Math.Min(length - done, buffer.Length);
                Marshal.Copy(new IntPtr(source.ToInt64() + done), buffer, 0, n);
                target.Write(buffer, 0, n);
                done += n;
            }
        }

        /// <summary>
        /// "0A1b" gives { 0x0A, 0x1B }; an odd length or a character that is no hex digit throws.
        /// </summary>
        public static Byte[] FromHexToBytes(this String hex)
        {
            if ((hex.Length & 1) != 0)
                throw new ArgumentException("Hex text must have an even length", nameof(hex));
            var retVal = new Byte[hex.Length / 2];
            for (var i = 0; i < retVal.Length; i++)
                retVal[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return retVal;
        }

#if NETFRAMEWORK
        /// <summary>
        /// String.Contains(Char) as .NET has it.
        /// </summary>
        public static Boolean Contains(this String text, Char value)
            => text.IndexOf(value) >= 0;
#endif
        #endregion
    }
}
