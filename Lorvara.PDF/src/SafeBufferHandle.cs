using System;
using Microsoft.Win32.SafeHandles;

namespace Lorvara.PDF
{
    /// <summary>
    /// A safe handle used to handle array pointers in a safer way 
    /// </summary>
    public class SafeBufferHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        private LorvaraPDF mOwner;

        /// <summary>
        /// Constructs the safe handle
        /// </summary>
        /// <param name="owner"> The PDF converter object that owns the handle. This is necessary as the handle should only be released by the owner </param>
        /// <param name="preexistingHandle"> Address pointer </param>
        /// <param name="ownsHandle"> true if the current object owns the handle, false otherwise (handle will not be released when object is destructed)</param>
        public SafeBufferHandle(LorvaraPDF owner, IntPtr preexistingHandle, bool ownsHandle) : base(ownsHandle)
        {
            mOwner = owner;
            // The base class treats 0 and -1 as invalid, so a handle set to either value is never
            // released.
            this.SetHandle(preexistingHandle);
        }

        /// <summary>
        /// Releaseses the handle
        /// This will get automatically called by the .Net runtime when the object gets destructed - IF it owns the handle
        /// </summary>
        /// <returns> false if the buffer could not be released</returns>
        protected override bool ReleaseHandle()
        {
            // The native call reports success as 1; any other value makes this return false, which
            // the runtime treats as a failed release. Release goes through the owner's InstanceID,
            // so the owner must still be usable when the handle is released.
            return 1 == LorvaraPDF.ReleaseBuffer(mOwner.InstanceID, handle);
        }

    }
}
