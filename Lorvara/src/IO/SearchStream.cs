using System;
using System.IO;
using Lorvara.Net;

namespace Lorvara.IO {
    /// <summary>
    /// Finds byte patterns in a seekable stream from the position it had when made or last reset.
    /// Position is the offset of the last hit from there.
    /// </summary>
    public class SearchStream {
        private readonly Stream mStream;
        private long mOrigin;

        public SearchStream(Stream strm) {
            mStream = strm;
            Reset();
        }

        public int Position { get; private set; }

        public void Reset() {
            mOrigin = mStream.Position;
            Position = 0;
        }

        /// <summary>
        /// True when pattern stands behind the origin; the stream's position is left anywhere.
        /// </summary>
        public bool Find(byte[] pattern) {
            mStream.Position = mOrigin;
            var window = new byte[System.Math.Max(8192, pattern.Length * 2)];
            var filled = 0;
            long windowOffset = 0;
            for (int n; (n = mStream.Read(window, filled, window.Length - filled)) > 0;) {
                filled += n;
                var i = window.IndexOf(pattern, 0, filled);
                if (i >= 0) {
                    Position = (int)(windowOffset + i);
                    return true;
                }
                // Keeps the last bytes, which may hold the start of a hit.
                var keep = System.Math.Min(filled, pattern.Length - 1);
                Array.Copy(window, filled - keep, window, 0, keep);
                windowOffset += filled - keep;
                filled = keep;
            }
            return false;
        }
    }
}
