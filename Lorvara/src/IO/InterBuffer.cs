using System;
using System.IO;
using System.Text;
using Lorvara.Net;

namespace Lorvara.IO {
    /// <summary>
    /// Reads ahead from BaseStream into a buffer with a movable cursor. The buffered bytes run
    /// from the start (the first byte not yet removed) to the end (the last byte read); the cursor
    /// lies between them and marks what PeekBytes, GetString and Remove take. A bool named remove
    /// drops the taken bytes from the buffer. Reading the stream returns buffered bytes first,
    /// writing goes straight to BaseStream. Buffers made from another share its state.
    /// </summary>
    public class InterBuffer : Stream {
        private const int CHUNK = 8192;

        private class State {
            public Stream BaseStream;
            public byte[] Buffer = new byte[CHUNK];
            public int Start;
            public int Cursor;
            public int End;
            public bool Keep;
            public int KeepStart;
        }

        private readonly State mState;

        public InterBuffer(Stream strm) : this(strm, false) {
        }

        public InterBuffer(Stream strm, bool ownsStream) {
            mState = new State { BaseStream = strm };
            OwnsStream = ownsStream;
        }

        public InterBuffer(InterBuffer buffer) {
            mState = buffer.mState;
        }

        public Stream BaseStream { get => mState.BaseStream; set => mState.BaseStream = value; }
        public bool OwnsStream { get; set; }

        /// <summary>
        /// The cursor's distance from the first buffered byte.
        /// </summary>
        public int BufferPosition => mState.Cursor - mState.Start;

        /// <summary>
        /// While set, removed bytes stay in memory so that ResetBuffer can return to them.
        /// </summary>
        protected bool KeepBytes {
            get => mState.Keep;
            set {
                if (value && !mState.Keep)
                    mState.KeepStart = mState.Start;
                mState.Keep = value;
            }
        }

        /// <summary>
        /// How many bytes were removed since KeepBytes was set.
        /// </summary>
        protected int RemovedBytes => mState.Start - mState.KeepStart;

        protected void ResetBuffer() {
            mState.Start = mState.Cursor = mState.KeepStart;
        }

        protected void DropRemovedBytes() {
            mState.KeepStart = mState.Start;
            Compact();
        }

        private void Compact() {
            var s = mState;
            var from = s.Keep ? s.KeepStart : s.Start;
            if (from > 0) {
                Array.Copy(s.Buffer, from, s.Buffer, 0, s.End - from);
                s.Start -= from;
                s.Cursor -= from;
                s.End -= from;
                s.KeepStart = s.Keep ? s.KeepStart - from : s.Start;
            }
        }

        /// <summary>
        /// Reads more bytes from BaseStream behind the end; false when it has no more.
        /// </summary>
        private bool Fill() {
            var s = mState;
            Compact();
            if (s.Buffer.Length - s.End < CHUNK)
                Array.Resize(ref s.Buffer, System.Math.Max(s.Buffer.Length * 2, s.End + CHUNK));
            var n = s.BaseStream.Read(s.Buffer, s.End, s.Buffer.Length - s.End);
            if (n <= 0)
                return false;
            s.End += n;
            return true;
        }

        /// <summary>
        /// Moves the cursor to the next occurrence of pattern, reading as needed. False when the
        /// stream ends first; the cursor is then at the end.
        /// </summary>
        public bool Goto(byte[] pattern) {
            var s = mState;
            // Kept relative to the start, which stays valid when reading moves the bytes.
            var from = s.Cursor - s.Start;
            for (; ; ) {
                var idx = s.Buffer.IndexOf(pattern, s.Start + from, s.End);
                if (idx >= 0) {
                    s.Cursor = idx;
                    return true;
                }
                from = System.Math.Max(s.Cursor, s.End - pattern.Length + 1) - s.Start;
                if (!Fill()) {
                    s.Cursor = s.End;
                    return false;
                }
            }
        }

        /// <summary>
        /// As Goto, with the cursor behind the pattern.
        /// </summary>
        public bool GotoBeyond(byte[] pattern) {
            if (!Goto(pattern))
                return false;
            mState.Cursor += pattern.Length;
            return true;
        }

        public bool Find(out bool atHit, byte[] pattern) => Find(false, out atHit, pattern);

        /// <summary>
        /// Looks for pattern from the cursor. On a hit the cursor moves to it and atHit is set;
        /// otherwise the cursor moves on as far as no part of pattern can start, reading when it
        /// cannot move. False only when the stream ended with no hit and no move.
        /// </summary>
        public bool Find(bool remove, out bool atHit, byte[] pattern) {
            var s = mState;
            for (; ; ) {
                var idx = s.Buffer.IndexOf(pattern, s.Cursor, s.End);
                atHit = idx >= 0;
                var next = atHit ? idx : s.End - pattern.Length + 1;
                if (atHit || next > s.Cursor) {
                    s.Cursor = next;
                    if (remove)
                        Remove(false);
                    return true;
                }
                if (!Fill())
                    return false;
            }
        }

        public bool Forward(int count) => Forward(count, false);

        /// <summary>
        /// Moves the cursor count bytes on, reading as needed; false when the stream ends first.
        /// </summary>
        public bool Forward(int count, bool remove) {
            var s = mState;
            while (s.End - s.Cursor < count)
                if (!Fill())
                    return false;
            s.Cursor += count;
            if (remove)
                Remove(false);
            return true;
        }

        public void Rewind(int count) {
            mState.Cursor = System.Math.Max(mState.Start, mState.Cursor - count);
        }

        /// <summary>
        /// Moves the cursor behind the last byte read so far.
        /// </summary>
        public void BufferEnd() {
            mState.Cursor = mState.End;
        }

        /// <summary>
        /// The next byte behind the cursor without taking it, or -1 at the end of the stream.
        /// </summary>
        protected int PeekByte() {
            var s = mState;
            if (s.Cursor == s.End && !Fill())
                return -1;
            return s.Buffer[s.Cursor];
        }

        /// <summary>
        /// The bytes from the start to the cursor. The segment is valid until the next read.
        /// </summary>
        public ArraySegment<byte> PeekBytes(bool remove) {
            var s = mState;
            var seg = new ArraySegment<byte>(s.Buffer, s.Start, s.Cursor - s.Start);
            if (remove)
                Remove(false);
            return seg;
        }

        /// <summary>
        /// The first count bytes from the start, reading as needed; fewer at the end of the stream.
        /// </summary>
        public ArraySegment<byte> PeekBytes(int count, bool remove) {
            var s = mState;
            while (s.End - s.Start < count && Fill()) {
            }
            count = System.Math.Min(count, s.End - s.Start);
            var seg = new ArraySegment<byte>(s.Buffer, s.Start, count);
            if (remove)
                Remove(count, false);
            return seg;
        }

        /// <summary>
        /// Drops the bytes from the start to the cursor; optimize also frees their memory now.
        /// </summary>
        public void Remove(bool optimize) => Remove(mState.Cursor - mState.Start, optimize);

        public void Remove(int count, bool optimize) {
            var s = mState;
            s.Start = System.Math.Min(s.End, s.Start + count);
            s.Cursor = System.Math.Max(s.Cursor, s.Start);
            if (optimize && !s.Keep)
                Compact();
        }

        public string GetString(bool remove) => GetString(Encoding.ASCII, remove);

        public string GetString(Encoding encoding, bool remove) {
            var seg = PeekBytes(false);
            var retVal = encoding.GetString(seg.Array, seg.Offset, seg.Count);
            if (remove)
                Remove(false);
            return retVal;
        }

        /// <summary>
        /// Drops everything buffered, for example the clear text read before a TLS handshake.
        /// </summary>
        public void Clear() {
            var s = mState;
            s.Start = s.Cursor = s.End = s.KeepStart = 0;
        }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => BaseStream.CanWrite;
        public override bool CanTimeout => BaseStream.CanTimeout;
        public override int ReadTimeout { get => BaseStream.ReadTimeout; set => BaseStream.ReadTimeout = value; }
        public override int WriteTimeout { get => BaseStream.WriteTimeout; set => BaseStream.WriteTimeout = value; }
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        /// <summary>
        /// Buffered bytes come first; with none buffered the base stream is read directly.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count) {
            var s = mState;
            if (s.End > s.Start) {
                count = System.Math.Min(count, s.End - s.Start);
                Array.Copy(s.Buffer, s.Start, buffer, offset, count);
                Remove(count, false);
                return count;
            }
            return BaseStream.Read(buffer, offset, count);
        }

        public override void Write(byte[] buffer, int offset, int count) => BaseStream.Write(buffer, offset, count);
        public override void Flush() => BaseStream.Flush();
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();

        protected override void Dispose(bool disposing) {
            if (disposing && OwnsStream)
                BaseStream?.Dispose();
            base.Dispose(disposing);
        }
    }
}
