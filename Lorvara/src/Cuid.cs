/*
 * Stores a 20-byte identifier, a 32-bit seed from Security.Cryptography.Seed followed by a Guid,
 * and writes it as 32 characters from a 32-symbol alphabet. ToString and Parse are inverses. Each
 * walks the struct's raw bytes through a pointer in four groups of 5 bytes; 40 bits make exactly 8
 * characters of 5 bits. Equality, ordering and hashing all use the same two fields, with the seed
 * compared before the Guid.
 */
using System;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace Lorvara
{
    /// <summary>
    /// Explicit offsets put mSeed in bytes 0–3 and mGuid in bytes 4–19, so the byte pointers in
    /// Parse and ToString see exactly 20 bytes in this order.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct Cuid : IComparable, IComparable<Cuid>, IEquatable<Cuid>
    {
        /// <summary>
        /// A character's position in this string is its 5-bit value, and MapCharacter returns the
        /// same position, so 'A' is 0 and '7' is 31.
        /// </summary>
        private const String ENCODING_CHARS = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

        [FieldOffset(0)]
        private Int32 mSeed;

        [FieldOffset(sizeof(Int32))]
        private Guid mGuid;

        /// <summary>
        /// != is written as the exact negation of ==, so the two operators can't disagree.
        /// </summary>
        public static Boolean operator ==(Cuid a, Cuid b) => a.mSeed == b.mSeed && a.mGuid == b.mGuid;
        public static Boolean operator !=(Cuid a, Cuid b) => a.mSeed != b.mSeed || a.mGuid != b.mGuid;

        private static UInt64 MapCharacter(Char c)
        {
            switch (c)
            {
                case 'A': return 0x00;
                case 'B': return 0x01;
                case 'C': return 0x02;
                case 'D': return 0x03;
                case 'E': return 0x04;
                case 'F': return 0x05;
                case 'G': return 0x06;
                case 'H': return 0x07;
                case 'I': return 0x08;
                case 'J': return 0x09;
                case 'K': return 0x0A;
                case 'L': return 0x0B;
                case 'M': return 0x0C;
                case 'N': return 0x0D;
                case 'O': return 0x0E;
                case 'P': return 0x0F;
                case 'Q': return 0x10;
                case 'R': return 0x11;
                case 'S': return 0x12;
                case 'T': return 0x13;
                case 'U': return 0x14;
                case 'V': return 0x15;
                case 'W': return 0x16;
                case 'X': return 0x17;
                case 'Y': return 0x18;
                case 'Z': return 0x19;
                case '2': return 0x1A;
                case '3': return 0x1B;
                case '4': return 0x1C;
                case '5': return 0x1D;
                case '6': return 0x1E;
                case '7': return 0x1F;

                default:
                    throw new ArgumentException("Invalid character", nameof(c));
            }
        }

        /// <summary>
        /// Each call draws a fresh seed and a new Guid.
        /// </summary>
        public static Cuid NewCuid() => new Cuid
        {
            mSeed = Security.Cryptography.Seed(),
            mGuid = Guid.NewGuid()
        };
        /// <summary>
        /// Null, any length other than 32, and any character outside ENCODING_CHARS (lowercase
        /// letters included) are rejected before decoding starts.
        /// </summary>
        public static unsafe Cuid Parse(String cuid)
        {
            UInt64 t;
            if (cuid == null) 
                throw new ArgumentException("Value must not be null!", nameof(cuid));
            if (cuid.Length != 32) 
                throw new ArgumentException("Value must have 32 characters!", nameof(cuid));

            for (Int32 i = 0; i < cuid.Length; i++)
                if (!ENCODING_CHARS.Contains(cuid[i])) 
                    throw new ArgumentException("Value contains invalid charcaters!", nameof(cuid));

            var retVal = new Cuid();
            // Writing through a byte pointer fills the fields by their layout, with group i
            // landing in bytes i*5 to i*5+4.
            var val = (Byte*)&retVal;

            for (Int32 i = 0; i < 4; i++)
            {
                // The group's first character supplies the lowest 5 bits of t. For example,
                // "BAAAAAAA" gives t = 1, so that group's first byte is 1 and its other four bytes
                // are 0.
                t  = MapCharacter(cuid[i * 8 + 0]);
                t |= MapCharacter(cuid[i * 8 + 1]) << (5 * 1);
                t |= MapCharacter(cuid[i * 8 + 2]) << (5 * 2);
                t |= MapCharacter(cuid[i * 8 + 3]) << (5 * 3);
                t |= MapCharacter(cuid[i * 8 + 4]) << (5 * 4);
                t |= MapCharacter(cuid[i * 8 + 5]) << (5 * 5);
                t |= MapCharacter(cuid[i * 8 + 6]) << (5 * 6);
                t |= MapCharacter(cuid[i * 8 + 7]) << (5 * 7);

                for (Int32 j = 0; j < 5; j++)
                    val[i * 5 + j] = unchecked((Byte)(t >> (8 * j)));
            }

            return retVal;
        }

        /// <summary>
        /// The 32-character text that Parse reads back: each 5 bytes become 8 characters, the
        /// lowest 5 bits first.
        /// </summary>
        public override unsafe String ToString()
        {
            // A local copy has an address that can be taken without pinning, and it holds the same
            // bytes as this instance.
            var copy = this;
            var val = (Byte*)&copy;
            var chars = new Char[32];

            for (Int32 i = 0; i < 4; i++)
            {
                UInt64 t = 0;
                for (Int32 j = 0; j < 5; j++)
                    t |= (UInt64)val[i * 5 + j] << (8 * j);
                for (Int32 j = 0; j < 8; j++)
                    chars[i * 8 + j] = ENCODING_CHARS[(Int32)((t >> (5 * j)) & 0x1F)];
            }

            return new String(chars);
        }

        #region IComparable Member
        /// <summary>
        /// Any argument that is not a Cuid, null included, throws instead of being ordered.
        /// </summary>
        Int32 IComparable.CompareTo(Object obj)
        {
            if (obj is Cuid cuid)
                return ((IComparable<Cuid>)this).CompareTo(cuid);

            throw new ArgumentException("Required to have Cuid");
        }
        #endregion

        #region IComparable<Cuid> Member
        Int32 IComparable<Cuid>.CompareTo(Cuid other)
        {
            // Seeds are compared as signed Int32 values; only equal seeds fall through to the Guid
            // order.
            if (mSeed < other.mSeed)
                return -1;
            if (mSeed > other.mSeed)
                return 1;

            return mGuid.CompareTo(other.mGuid);
        }
        #endregion

        #region IEquatable<Cuid> Member
        Boolean IEquatable<Cuid>.Equals(Cuid other) => this == other;
        #endregion

        public override Boolean Equals(Object obj) => obj is Cuid && ((IEquatable<Cuid>)this).Equals((Cuid)obj);
        /// <summary>
        /// Equal values under == have equal fields, so they always get equal hashes.
        /// </summary>
        public override Int32 GetHashCode() => mSeed.GetHashCode() ^ mGuid.GetHashCode();
    }
}
