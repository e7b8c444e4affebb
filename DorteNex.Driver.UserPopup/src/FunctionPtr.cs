using System.Runtime.InteropServices;

namespace DorteNex.Driver.UserPopup
{
    /// <summary>
    /// A delegate with the native function pointer that calls it; holding this object keeps the
    /// delegate, and so the pointer, alive.
    /// </summary>
    public class FunctionPtr
    {
        private readonly Delegate mDelegate;

        public FunctionPtr(Delegate function)
        {
            mDelegate = function;
            Pointer = Marshal.GetFunctionPointerForDelegate(function);
        }

        public IntPtr Pointer { get; }
    }
}
