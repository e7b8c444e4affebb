/*
 * Wraps a native pointer and frees it with Marshal.FreeHGlobal on release, so it should only hold
 * memory from Marshal.AllocHGlobal. Zero and -1 count as invalid handles.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;

namespace Lorvara
{
    [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
    [SecurityPermission(SecurityAction.InheritanceDemand, UnmanagedCode = true)]
    public class HGLOBAL : SafeHandleZeroOrMinusOneIsInvalid
    {
        protected HGLOBAL() : base(true)
        {
        }

        public HGLOBAL(IntPtr hPreexisting) : base(true)
        {
            SetHandle(hPreexisting);
        }

        /// <summary>
        /// When ownsHandle is false, this wrapper never releases the handle.
        /// </summary>
        public HGLOBAL(IntPtr hPreexisting, Boolean ownsHandle) : base(ownsHandle)
        {
            SetHandle(hPreexisting);
        }

        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        protected override Boolean ReleaseHandle()
        {
            if (handle != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(handle);
                handle = IntPtr.Zero;
            }
            return true;
        }
    }
}
