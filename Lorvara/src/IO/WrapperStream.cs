using System;
using System.IO;

namespace Lorvara.IO {
    /// <summary>
    /// Passes every call on to BaseStream; the base stream is disposed with this one only when
    /// OwnsStream is set.
    /// </summary>
    public class WrapperStream : Stream {
        public WrapperStream(Stream strm) : this(strm, false) {
        }

        public WrapperStream(Stream strm, bool ownsStream) {
            BaseStream = strm;
            OwnsStream = ownsStream;
        }

        public Stream BaseStream { get; protected set; }
        public bool OwnsStream { get; set; }

        public override bool CanRead => BaseStream.CanRead;
        public override bool CanSeek => BaseStream.CanSeek;
        public override bool CanWrite => BaseStream.CanWrite;
        public override bool CanTimeout => BaseStream.CanTimeout;
        public override long Length => BaseStream.Length;
        public override long Position { get => BaseStream.Position; set => BaseStream.Position = value; }
        public override int ReadTimeout { get => BaseStream.ReadTimeout; set => BaseStream.ReadTimeout = value; }
        public override int WriteTimeout { get => BaseStream.WriteTimeout; set => BaseStream.WriteTimeout = value; }

        public override void Flush() => BaseStream.Flush();
        public override int Read(byte[] buffer, int offset, int count) => BaseStream.Read(buffer, offset, count);
        public override long Seek(long offset, SeekOrigin origin) => BaseStream.Seek(offset, origin);
        public override void SetLength(long value) => BaseStream.SetLength(value);
        public override void Write(byte[] buffer, int offset, int count) => BaseStream.Write(buffer, offset, count);

        protected override void Dispose(bool disposing) {
            if (disposing && OwnsStream)
                BaseStream?.Dispose();
            base.Dispose(disposing);
        }
    }
}
