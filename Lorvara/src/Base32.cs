/*
 * Extension methods write a number's raw bits as base-32 text, five bits per digit with the most
 * significant digit first, and drop leading 'A' (zero) digits; float, double and DateTime values
 * are reinterpreted bit for bit, not converted.
 */
using System;

namespace Lorvara
{
    public static class Base32
    {
        private const string BASE32_CHARS = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

        public static string ToBase32(this int value)
        {
            // Seven digits cover 35 bits, enough for 32; the arithmetic shift sign-extends
            // negatives, so -1 gives "7777777".
            char[] tBuffer = new char[7];
            for (int i = tBuffer.Length - 1; i >= 0; i--)
            {
                tBuffer[i] = BASE32_CHARS[(value & 0x1F)];
                value >>= 5;
            }

            // For example, 33 gives "BB", and zero trims to an empty string.
            return (new string(tBuffer)).TrimStart('A');
        }
        public static string ToBase32(this uint value) { return ToBase32((int)value); }
        public static unsafe string ToBase32(this float value) { return ToBase32(*((int*)&value)); }
        public static string ToBase32(this long value)
        {
            // Thirteen digits cover 65 bits for the 64-bit overloads.
            char[] tBuffer = new char[13];
            for (int i = tBuffer.Length - 1; i >= 0; i--)
            {
                tBuffer[i] = BASE32_CHARS[(int)(value & 0x1F)];
                value >>= 5;
            }

            return (new string(tBuffer)).TrimStart('A');
        }
        public static string ToBase32(this ulong value) { return ToBase32((long)value); }
        public static unsafe string ToBase32(this double value) { return ToBase32(*((long*)&value)); }
        public static unsafe string ToBase32(this DateTime value) { return ToBase32(*((long*)&value)); }

    }
}
