using System;
using Microsoft.Win32.SafeHandles;

namespace Lorvara
{
    /// <summary>
    /// A kernel object handle, closed by CloseHandle.
    /// </summary>
    public class HANDLE : SafeHandleZeroOrMinusOneIsInvalid
    {
        public HANDLE() : base(true)
        {
        }

        protected override bool ReleaseHandle() => Win32.CloseHandle(handle);

        public static explicit operator IntPtr(HANDLE h) => h.DangerousGetHandle();
    }
}
