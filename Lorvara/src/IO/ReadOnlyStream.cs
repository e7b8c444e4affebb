using System;
using System.IO;

namespace Lorvara.IO {
    /// <summary>
    /// Passes reads on to the base stream and refuses every write.
    /// </summary>
    public class ReadOnlyStream : WrapperStream {
        public ReadOnlyStream(Stream strm, bool ownsStream) : base(strm, ownsStream) {
        }

        public override bool CanWrite => false;
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
    }
}
