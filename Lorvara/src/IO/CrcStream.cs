/*
 * Applies a position-dependent XOR transform to the bytes that pass through a wrapped stream, in
 * both directions, using one or more repeating keys. Each key is stored with its first four bytes
 * appended, so a four-byte read starting at any key offset stays inside the array and wraps to the
 * key's start. mNumBytes holds the stream offset of the next byte and selects the key offset.
 * Setting Position and calling Seek reset it from the inner stream. Because XOR undoes itself,
 * bytes written through one instance read back unchanged through another instance that has the
 * same keys.
 */
using System;
using System.IO;

namespace Lorvara.IO {
    public class CrcStream : WrapperStream {
        private long mNumBytes;
        private byte[][] mKeys;
        private int[] mKeysLengths;

        public CrcStream(Stream strm, params byte[][] keys) : this(strm, false, keys) {
        }
        public CrcStream(Stream strm, bool ownsStream, params byte[][] keys) : base(strm, ownsStream) {
            if (keys != null) {
                for (var x = 0; x < keys.Length; x++) {
                    if ((keys[x].Length & 0x03) != 0) {
                        throw new ArgumentException("Key length at index (" + x + ") must be a multiple of 4!", nameof(keys));
                    }
                }
            }
            // A null keys array passes the check above but fails here. The copy leaves the
            // caller's key arrays as they were.
            mKeys = (byte[][])keys.Clone();
            mKeysLengths = new int[mKeys.Length];
            for (int x = 0; x < mKeys.Length; x++) {
                var key = mKeys[x];
                mKeysLengths[x] = key.Length;
                // Example: key {a,b,c,d,e,f,g,h} becomes {a,...,h,a,b,c,d}. A word read at offset
                // 6 then gets g,h,a,b, which is what a byte-by-byte wrap would give. mKeysLengths
                // keeps the real length 8 for the modulo.
                mKeys[x] = new byte[mKeys[x].Length + 4];
                Array.Copy(key, mKeys[x], key.Length);
                Array.Copy(key, 0, mKeys[x], key.Length, 4);
            }
        }

        public override long Position {
            get {
                return base.Position;
            }
            set {
                base.Position = value;
                // Ties the key offset to the inner stream's position, so bytes at the new offset
                // are XORed with the same key bytes they had when they were written at that
                // offset.
                mNumBytes = base.Position;
            }
        }

        protected override void Dispose(bool disposing) {
            base.Dispose(disposing);
            if (mKeys != null) {
                mKeys = null;
            }
            if (mKeysLengths != null) {
                mKeysLengths = null;
            }
        }

        public override int Read(byte[] buffer, int offset, int count) {
            // The inner read fills the caller's buffer, and the decoding is then done in place
            // over the count bytes actually read.
            count = base.Read(buffer, offset, count);

            if (count == 0)
                return 0;

            // Whole words are XORed as words, the last 1 to 3 bytes one by one, so nothing past
            // count is touched.
            var words = count & ~0x03;

            if (mKeys != null) {
                unsafe {
                    fixed (byte* bufferptr = buffer) {
                        // Each key is XORed over the whole block in turn; the order of the keys
                        // does not change the result.
                        for (var x = 0; x < mKeys.Length; x++) {
                            fixed (byte* keysptr = mKeys[x]) {
                                // Example: with mNumBytes 6 and key length 8, the word at y=0
                                // takes key offsets 6,7,0,1 through the padding, and y=4 takes
                                // offsets 2 to 5.
                                for (var y = 0; y < words; y += 4) {
                                    *(int*)(bufferptr + offset + y) ^= *(int*)(keysptr + (mNumBytes + y) % mKeysLengths[x]);
                                }
                                for (var y = words; y < count; y++) {
                                    // The tail continues from the key offset after the last whole
                                    // word. The four padding bytes cover up to three bytes past
                                    // the key's real end.
                                    bufferptr[offset + y] ^= keysptr[(mNumBytes + words) % mKeysLengths[x] + y - words];
                                }
                            }
                        }
                    }
                }
            }

            // Advanced only by the bytes actually read, so the next call continues at the right
            // key offset.
            mNumBytes += count;

            return count;
        }

        public override long Seek(long offset, SeekOrigin origin) {
            var ret = base.Seek(offset, origin);
            mNumBytes = base.Position;
            return ret;
        }

        /// <summary>
        /// Scratch buffer that lets Write transform the data without changing the caller's array.
        /// Its size is a multiple of 4, so the word loop on a full chunk stays inside it.
        /// </summary>
        private byte[] mBytes = new byte[80 * 1024];
        public override void Write(byte[] buffer, int offset, int count) {
            while (count > 0) {
                var rd = count > mBytes.Length ? mBytes.Length : count;
                Array.Copy(buffer, offset, mBytes, 0, rd);
                offset += rd;
                count -= rd;

                if (mKeys != null) {
                    unsafe {
                        fixed (byte* bufferptr = mBytes) {
                            for (var x = 0; x < mKeys.Length; x++) {
                                fixed (byte* keysptr = mKeys[x]) {
                                    // A trailing 1 to 3 bytes are XORed as part of a whole word.
                                    // The extra bytes lie past rd in mBytes and are never written
                                    // out. A word XOR acts byte by byte, so it gives the same
                                    // bytes as Read's byte loop.
                                    for (var y = 0; y < rd; y += 4) {
                                        *(int*)(bufferptr + y) ^= *(int*)(keysptr + (mNumBytes + y) % mKeysLengths[x]);
                                    }
                                }
                            }
                        }
                    }
                }

                // Advanced per chunk, so the next chunk's key offset continues from this one.
                mNumBytes += rd;
                base.Write(mBytes, 0, rd);
            }
        }
    }
}
