using System.Runtime.InteropServices;

namespace DorteNex.Driver.UserPopup
{
    /// <summary>
    /// The record published in shared memory for the printer driver: this process and the
    /// address of the callback it hands print job data to.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MemPtr
    {
        public uint ProcessId;
        public ulong Routine;
    }
}
