using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Lorvara.Security
{
    public static class Cryptography
    {
        private const String PASSWORD_CHARS = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789!#$%&*+-=?@_";

        private static Byte[] GetRandomBytes(Int32 count)
        {
            var retVal = new Byte[count];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(retVal);
            return retVal;
        }

        /// <summary>
        /// A random 32-bit value from the cryptographic generator.
        /// </summary>
        public static Int32 Seed()
            => BitConverter.ToInt32(GetRandomBytes(sizeof(Int32)), 0);

        public static String GeneratePassword(Int32 length)
        {
            var sb = new StringBuilder(length);
            foreach (var b in GetRandomBytes(length * sizeof(UInt32)).AsUInt32s())
                sb.Append(PASSWORD_CHARS[(Int32)(b % (UInt32)PASSWORD_CHARS.Length)]);
            return sb.ToString();
        }

        private static UInt32[] AsUInt32s(this Byte[] data)
        {
            var retVal = new UInt32[data.Length / sizeof(UInt32)];
            Buffer.BlockCopy(data, 0, retVal, 0, retVal.Length * sizeof(UInt32));
            return retVal;
        }

        /// <summary>
        /// AES in CBC mode with key and IV derived from the password and salt (PBKDF2).
        /// </summary>
        public static Byte[] Encrypt(Byte[] data, String password, Byte[] salt, Int32 iterations)
            => Transform(data, password, salt, iterations, true);

        /// <summary>
        /// Throws CryptographicException when the password, salt or iterations differ from those
        /// the data was encrypted with.
        /// </summary>
        public static Byte[] Decrypt(Byte[] data, String password, Byte[] salt, Int32 iterations)
            => Transform(data, password, salt, iterations, false);

        private static Byte[] Transform(Byte[] data, String password, Byte[] salt, Int32 iterations, Boolean encrypt)
        {
            using (var derive = new Rfc2898DeriveBytes(password, salt, iterations))
            using (var aes = Aes.Create())
            {
                aes.Key = derive.GetBytes(32);
                aes.IV = derive.GetBytes(16);
                using (var transform = encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor())
                using (var ms = new MemoryStream())
                {
                    using (var cs = new CryptoStream(ms, transform, CryptoStreamMode.Write))
                        cs.Write(data, 0, data.Length);
                    return ms.ToArray();
                }
            }
        }

        /// <summary>
        /// CRC-16 of the bytes, least significant bit first, for a reflected polynomial such as
        /// 0x8408, with no final XOR.
        /// </summary>
        public static UInt16 CRC16(Byte[] data, UInt16 poly, UInt16 init)
        {
            var crc = init;
            foreach (var b in data)
            {
                crc ^= b;
                for (var i = 0; i < 8; i++)
                    crc = (crc & 1) != 0 ? (UInt16)((crc >> 1) ^ poly) : (UInt16)(crc >> 1);
            }
            return crc;
        }
    }
}
