using System;
using Microsoft.Win32.SafeHandles;

namespace Lorvara.Windows
{
    /// <summary>
    /// A Service Control Manager or service handle, closed by CloseServiceHandle. It reads as
    /// true when it is open; a null handle reads as false.
    /// </summary>
    public class HSERVICE : SafeHandleZeroOrMinusOneIsInvalid
    {
        public HSERVICE() : base(true)
        {
        }

        protected override bool ReleaseHandle()
        {
            return Win32.CloseServiceHandle(handle);
        }

        public static implicit operator bool(HSERVICE h)
        {
            return h != null && !h.IsInvalid && !h.IsClosed;
        }

        public static implicit operator IntPtr(HSERVICE h)
        {
            return h == null ? IntPtr.Zero : h.DangerousGetHandle();
        }
    }
}
