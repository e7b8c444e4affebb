using System;
using System.IO;

namespace Lorvara.Net
{
    /// <summary>
    /// Per-frame header fields plus the state for XOR-unmasking its payload, which may arrive in
    /// several buffers.
    /// </summary>
    class WebSocketFrameHeader
    {
        public WebSocketFrameType Type;

        public bool Fin;

        /// <summary>
        /// Masking key indexed modulo 4; when null, ApplyMask leaves the data unchanged.
        /// </summary>
        public byte[] Mask;

        public ulong DataLength;

        /// <summary>
        /// Position in the key cycle, kept between ApplyMask calls so a payload split across
        /// buffers continues where the previous chunk stopped.
        /// </summary>
        long MaskOffset;

        /// <summary>
        /// XORs the bytes in place, so applying the same key sequence twice restores them. Example:
        /// a 6-byte call ends with MaskOffset 6, reduced to 2, so the next call starts at Mask[2].
        /// </summary>
        public void ApplyMask(byte[] buffer, int offset, int count)
        {
            if (Mask != null)
            {
                var i = 0;

                while (i < count)
                {
                    var byteIndex = offset + i;

                    buffer[byteIndex] ^= Mask[MaskOffset % 4];

                    i++;
                    MaskOffset++;
                }

                // Reducing modulo 4 selects the same key byte next time while keeping the counter
                // small.
                MaskOffset %= 4;
            }
        }
    }

    /// <summary>
    /// Exposes a web socket as a forward-only Stream; reads and writes go straight to the socket's
    /// binary-data calls and timeouts map to its receive and send timeouts.
    /// </summary>
    public class WebSocketStream : Stream
    {
        /// <summary>
        /// The socket the web socket stream is based on
        /// </summary>
        WebSocket mWebSocket;

        /// <summary>
        /// Whether disposing the stream disconnects the web socket.
        /// </summary>
        bool mOwnsSocket;

        /// <summary>
        /// Creates a stream over the given web socket.
        /// </summary>
        public WebSocketStream(WebSocket webSocket)
        {
            // Ownership stays false here, so disposing this stream leaves the socket connected.
            mWebSocket = webSocket;
        }

        public WebSocketStream(WebSocket webSocket, bool ownsSocket)
        {
            mWebSocket = webSocket;
            mOwnsSocket = ownsSocket;
        }

        public override bool CanRead { get { return true; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return true; } }
        public override bool CanTimeout { get { return true; } }
        public override long Length { get { throw new NotSupportedException("Cannot seek this stream."); } }
        public override long Position { get { throw new NotSupportedException("Cannot seek this stream."); } set { throw new NotSupportedException("Cannot seek this stream."); } }
        public override int ReadTimeout { get { return mWebSocket.ReceiveTimeout; } set { mWebSocket.ReceiveTimeout = value; } }
        public override int WriteTimeout { get { return mWebSocket.SendTimeout; } set { mWebSocket.SendTimeout = value; } }

        protected override void Dispose(bool disposing)
        {
            // Clearing the field lets a second Dispose call do nothing.
            if (mWebSocket != null)
            {
                if (mOwnsSocket)
                    mWebSocket.Disconnect(disposing);

                mWebSocket = null;
            }
        }

        /// <summary>
        /// Write hands data straight to the socket, so this stream holds nothing to flush.
        /// </summary>
        public override void Flush()
        {
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            bool disconnected;

            // The disconnected flag is not passed on; callers see only the returned byte count.
            return mWebSocket.ReceiveBinaryData(buffer, offset, count, out disconnected);
        }

        public override long Seek(long offset, System.IO.SeekOrigin origin)
        {
            throw new NotSupportedException("Cannot seek this stream.");
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException("Cannot seek this stream.");
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            mWebSocket.SendBinaryData(buffer, offset, count);
        }
    }
}
