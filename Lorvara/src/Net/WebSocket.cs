/*
 * Runs the WebSocket framing over an already upgraded stream. ReceiveBinaryData parses headers,
 * answers control frames inline and hands out data payload bytes, possibly over several calls per
 * frame. SendFrame writes each frame whole under a lock, so a Pong sent from the reading thread
 * cannot interleave with another thread's send. The two close flags drive a closing handshake
 * shared by Disconnect and the receive path, and mStream becomes null once the connection is over.
 */
using System;
using System.IO;

namespace Lorvara.Net
{
    /// <summary>
    /// An RFC 6455 connection over a stream whose opening handshake is done. A server reads
    /// masked frames and sends unmasked ones. Ping is answered, Close is confirmed and ends
    /// the data.
    /// </summary>
    public class WebSocket : IDisposable
    {
        private readonly object mSendLock = new object();
        private Stream mStream;
        private readonly bool mOwnsStream;
        /// <summary>
        /// The data frame being read and how many of its payload bytes are still unread.
        /// </summary>
        private WebSocketFrameHeader mFrame;
        private ulong mFrameLeft;
        /// <summary>
        /// Close frames sent and received; together they decide when the stream is released.
        /// </summary>
        private bool mCloseSent;
        private bool mCloseReceived;

        public WebSocket(Stream strm, bool ownsStream)
        {
            mStream = strm;
            mOwnsStream = ownsStream;
        }

        public int ReceiveTimeout { get { return mStream.ReadTimeout; } set { mStream.ReadTimeout = value; } }
        public int SendTimeout { get { return mStream.WriteTimeout; } set { mStream.WriteTimeout = value; } }

        private byte[] ReadExactly(int count) => Extension.ReadExactly(mStream, count);

        private WebSocketFrameHeader ReadHeader()
        {
            // Byte 0 holds FIN (0x80) and the opcode in its low 4 bits; byte 1 holds the mask bit
            // and a 7-bit length.
            var head = ReadExactly(2);
            var frame = new WebSocketFrameHeader
            {
                Fin = (head[0] & 0x80) != 0,
                Type = (WebSocketFrameType)(head[0] & 0x0F),
                DataLength = (ulong)(head[1] & 0x7F),
            };
            // 126 means a 16-bit big-endian length follows and 127 a 64-bit one, e.g. a 300-byte
            // payload arrives as 126, 0x01, 0x2C.
            if (frame.DataLength == 126)
                frame.DataLength = mStream.ReadUInt16().NetworkByteOrder();
            else if (frame.DataLength == 127)
            {
                frame.DataLength = 0;
                foreach (var b in ReadExactly(8))
                    frame.DataLength = (frame.DataLength << 8) | b;
            }
            if ((head[1] & 0x80) != 0)
                frame.Mask = ReadExactly(4);
            return frame;
        }

        private byte[] ReadPayload(WebSocketFrameHeader frame)
        {
            var data = ReadExactly((int)frame.DataLength);
            frame.ApplyMask(data, 0, data.Length);
            return data;
        }

        private void SendFrame(WebSocketFrameType type, byte[] buffer, int offset, int count)
        {
            var frame = new MemoryStream();
            // FIN is always set, so every message goes out as one frame, and no mask bit is sent.
            frame.WriteByte((byte)(0x80 | (int)type));
            // Length coding as on receipt: 100 is one byte, 1000 is 126 plus a 16-bit length, and
            // 70000 is 127 plus eight length bytes whose upper four are zero.
            if (count < 126)
                frame.WriteByte((byte)count);
            else if (count <= ushort.MaxValue)
            {
                frame.WriteByte(126);
                frame.WriteInt16(((short)(ushort)count).NetworkByteOrder());
            }
            else
            {
                frame.WriteByte(127);
                frame.WriteInt32(0);
                frame.WriteInt32(count.NetworkByteOrder());
            }
            frame.Write(buffer, offset, count);
            lock (mSendLock)
            {
                mStream.Write(frame.GetBuffer(), 0, (int)frame.Length);
                mStream.Flush();
            }
        }

        /// <summary>
        /// Reads payload bytes of data frames; 0 with disconnected set once the peer closed.
        /// </summary>
        public int ReceiveBinaryData(byte[] buffer, int offset, int count, out bool disconnected)
        {
            disconnected = false;
            // Any exception counts as a disconnect once Close was sent or the stream is gone;
            // otherwise only EndOfStreamException does, and other exceptions reach the caller.
            try
            {
                // Loops until a data frame with unread bytes is current; zero-length data frames
                // fall through to the next header.
                while (mFrame == null || mFrameLeft == 0)
                {
                    if (mCloseReceived)
                    {
                        disconnected = true;
                        return 0;
                    }
                    var frame = ReadHeader();
                    switch (frame.Type)
                    {
                        case WebSocketFrameType.Ping:
                            var ping = ReadPayload(frame);
                            SendFrame(WebSocketFrameType.Pong, ping, 0, ping.Length);
                            break;
                        case WebSocketFrameType.Pong:
                            ReadPayload(frame);
                            break;
                        case WebSocketFrameType.Close:
                            var close = ReadPayload(frame);
                            mCloseReceived = true;
                            // Sends the peer's status code back unless a Close was already sent;
                            // as mCloseReceived is set first, this also releases the stream, and
                            // the next pass reports disconnected.
                            Disconnect(true, close);
                            break;
                        default:
                            mFrame = frame;
                            mFrameLeft = frame.DataLength;
                            break;
                    }
                }
            }
            catch (Exception) when (mStream == null || mCloseSent)
            {
                disconnected = true;
                return 0;
            }
            catch (EndOfStreamException)
            {
                disconnected = true;
                return 0;
            }

            // Reads no further than the current frame, so the next header stays in the stream; 0
            // from Read means the stream ended.
            var n = mStream.Read(buffer, offset, (int)System.Math.Min((ulong)count, mFrameLeft));
            if (n <= 0)
            {
                disconnected = true;
                return 0;
            }
            mFrame.ApplyMask(buffer, offset, n);
            mFrameLeft -= (ulong)n;
            return n;
        }

        /// <summary>
        /// Sends the bytes as one binary frame.
        /// </summary>
        public void SendBinaryData(byte[] buffer, int offset, int count)
        {
            SendFrame(WebSocketFrameType.Binary, buffer, offset, count);
        }

        /// <summary>
        /// Ends the connection: graceful sends a Close frame first (status 1000).
        /// </summary>
        public void Disconnect(bool graceful)
        {
            Disconnect(graceful, new byte[] { 0x03, 0xE8 });
        }

        private void Disconnect(bool graceful, byte[] closePayload)
        {
            if (graceful && !mCloseSent && mStream != null)
            {
                mCloseSent = true;
                try
                {
                    // Only the 2-byte status code is echoed, not the peer's reason text; an empty
                    // payload sends an empty Close.
                    SendFrame(WebSocketFrameType.Close, closePayload, 0, System.Math.Min(closePayload.Length, 2));
                }
                catch (IOException)
                {
                }
            }
            // After a graceful Close the stream stays open until the peer's Close arrives through
            // ReceiveBinaryData; an abortive disconnect releases it at once.
            if (!graceful || mCloseReceived)
            {
                if (mOwnsStream)
                    mStream?.Dispose();
                mStream = null;
            }
        }

        public void Dispose()
        {
            // Graceful, so the stream is released here only if the peer's Close has already
            // arrived.
            Disconnect(true);
        }
    }
}
