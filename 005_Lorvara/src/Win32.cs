using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Lorvara
{
    /// <summary>
    /// The Windows API calls the programs and Lorvara.Devices make.
    /// </summary>
    public static class Win32
    {
        private const string WINSPOOL = "winspool.drv";
        private const string HID = "hid.dll";
        private const string KERNEL32 = "kernel32.dll";

        /// <summary>
        /// Reads a value of the printer's PrinterDriverData key into pData; 0 on success, else a
        /// Windows error code (234 when nSize is too small, with pcbNeeded set).
        /// </summary>
        [DllImport(WINSPOOL, EntryPoint = "GetPrinterDataW", CharSet = CharSet.Unicode)]
        public static extern uint GetPrinterData(nint hPrinter, string pValueName, out uint pType, nint pData, uint nSize, out uint pcbNeeded);

        public const int HIDP_STATUS_SUCCESS = 0x00110000;

        [StructLayout(LayoutKind.Sequential)]
        public struct HIDP_CAPS
        {
            public ushort Usage;
            public ushort UsagePage;
            public ushort InputReportByteLength;
            public ushort OutputReportByteLength;
            public ushort FeatureReportByteLength;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)]
            public ushort[] Reserved;
            public ushort NumberLinkCollectionNodes;
            public ushort NumberInputButtonCaps;
            public ushort NumberInputValueCaps;
            public ushort NumberInputDataIndices;
            public ushort NumberOutputButtonCaps;
            public ushort NumberOutputValueCaps;
            public ushort NumberOutputDataIndices;
            public ushort NumberFeatureButtonCaps;
            public ushort NumberFeatureValueCaps;
            public ushort NumberFeatureDataIndices;
        }

        [DllImport(HID, SetLastError = true)]
        public static extern bool HidD_GetPreparsedData(IntPtr HidDeviceObject, out IntPtr PreparsedData);

        [DllImport(HID, SetLastError = true)]
        public static extern bool HidD_FreePreparsedData(IntPtr PreparsedData);

        [DllImport(HID, SetLastError = true)]
        public static extern int HidP_GetCaps(IntPtr PreparsedData, out HIDP_CAPS Capabilities);

        [DllImport(HID, EntryPoint = "HidD_GetManufacturerString", SetLastError = true)]
        private static extern bool HidD_GetManufacturerString(IntPtr HidDeviceObject, byte[] Buffer, uint BufferLength);

        [DllImport(HID, EntryPoint = "HidD_GetProductString", SetLastError = true)]
        private static extern bool HidD_GetProductString(IntPtr HidDeviceObject, byte[] Buffer, uint BufferLength);

        [DllImport(HID, EntryPoint = "HidD_GetIndexedString", SetLastError = true)]
        private static extern bool HidD_GetIndexedString(IntPtr HidDeviceObject, uint StringIndex, byte[] Buffer, uint BufferLength);

        /// <summary>
        /// A HID string of at most 126 characters, as USB allows; null when the device has none.
        /// </summary>
        private static string HidString(Func<byte[], uint, bool> get)
        {
            var buffer = new byte[256];
            if (!get(buffer, (uint)buffer.Length))
                return null;
            var text = Encoding.Unicode.GetString(buffer);
            return text.Substring(0, text.IndexOf('\0') < 0 ? text.Length : text.IndexOf('\0'));
        }

        public static string HidD_GetManufacturerString(IntPtr HidDeviceObject) => HidString((b, n) => HidD_GetManufacturerString(HidDeviceObject, b, n));
        public static string HidD_GetProductString(IntPtr HidDeviceObject) => HidString((b, n) => HidD_GetProductString(HidDeviceObject, b, n));
        public static string HidD_GetIndexedString(IntPtr HidDeviceObject, int StringIndex) => HidString((b, n) => HidD_GetIndexedString(HidDeviceObject, (uint)StringIndex, b, n));

        [DllImport(KERNEL32, EntryPoint = "RtlZeroMemory")]
        public static extern void ZeroMemory(IntPtr Destination, IntPtr Length);

        [DllImport(KERNEL32)]
        public static extern uint GetTickCount();

        [DllImport(KERNEL32)]
        public static extern void Sleep(uint dwMilliseconds);
    }
}
