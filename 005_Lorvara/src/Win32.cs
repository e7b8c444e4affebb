using System;
using System.Runtime.InteropServices;

namespace Lorvara
{
    /// <summary>
    /// The Windows API calls the programs and Lorvara.Devices make.
    /// </summary>
    public static class Win32
    {
        private const string WINSPOOL = "winspool.drv";

        /// <summary>
        /// Reads a value of the printer's PrinterDriverData key into pData; 0 on success, else a
        /// Windows error code (234 when nSize is too small, with pcbNeeded set).
        /// </summary>
        [DllImport(WINSPOOL, EntryPoint = "GetPrinterDataW", CharSet = CharSet.Unicode)]
        public static extern uint GetPrinterData(nint hPrinter, string pValueName, out uint pType, nint pData, uint nSize, out uint pcbNeeded);
    }
}
