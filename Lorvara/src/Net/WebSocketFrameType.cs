namespace Lorvara.Net
{
    /// <summary>
    /// Frame opcodes of RFC 6455.
    /// </summary>
    public enum WebSocketFrameType
    {
        Continuation = 0x0,
        Text = 0x1,
        Binary = 0x2,
        Close = 0x8,
        Ping = 0x9,
        Pong = 0xA,
    }
}
