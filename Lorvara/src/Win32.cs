/*
 * Declares P/Invoke bindings to three Windows DLLs: print spooler data, HID device queries, and
 * kernel32 memory mapping, timing, debug output and file calls. Most members are raw externs whose
 * native results and last-error codes reach the caller unchanged. The HID string getters and
 * DeleteAfterReboot are thin wrappers that return .NET values. The structs mirror native layouts
 * field by field, so their order, sizes and packing must not change. No state is kept.
 */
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

        /// <summary>
        /// HidP_GetCaps returns this NTSTATUS value on success, so compare its int result with it
        /// rather than treating nonzero as true.
        /// </summary>
        public const int HIDP_STATUS_SUCCESS = 0x00110000;

        /// <summary>
        /// Mirrors the native HIDP_CAPS, which is 32 ushorts or 64 bytes, so the field order and
        /// the 17-element Reserved array must stay as they are for HidP_GetCaps to fill it.
        /// </summary>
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

        /// <summary>
        /// The preparsed data obtained here feeds HidP_GetCaps and must be handed back with
        /// HidD_FreePreparsedData afterwards.
        /// </summary>
        [DllImport(HID, SetLastError = true)]
        public static extern bool HidD_GetPreparsedData(IntPtr HidDeviceObject, out IntPtr PreparsedData);

        [DllImport(HID, SetLastError = true)]
        public static extern bool HidD_FreePreparsedData(IntPtr PreparsedData);

        [DllImport(HID, SetLastError = true)]
        public static extern int HidP_GetCaps(IntPtr PreparsedData, out HIDP_CAPS Capabilities);

        /// <summary>
        /// The byte-buffer imports stay private; the public overloads below wrap them through
        /// HidString.
        /// </summary>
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
            // 256 bytes hold 128 UTF-16 characters, room for the longest USB string plus a
            // terminator.
            var buffer = new byte[256];
            if (!get(buffer, (uint)buffer.Length))
                return null;
            // The whole buffer is decoded as UTF-16LE and cut at the first NUL, e.g. bytes
            // 'P',0,'a',0,'d',0,0,0 give "Pad"; with no NUL, all 128 characters are kept.
            var text = Encoding.Unicode.GetString(buffer);
            return text.Substring(0, text.IndexOf('\0') < 0 ? text.Length : text.IndexOf('\0'));
        }

        /// <summary>
        /// Each lambda captures the device handle, so HidString supplies only the buffer and its
        /// length.
        /// </summary>
        public static string HidD_GetManufacturerString(IntPtr HidDeviceObject) => HidString((b, n) => HidD_GetManufacturerString(HidDeviceObject, b, n));
        public static string HidD_GetProductString(IntPtr HidDeviceObject) => HidString((b, n) => HidD_GetProductString(HidDeviceObject, b, n));
        public static string HidD_GetIndexedString(IntPtr HidDeviceObject, int StringIndex) => HidString((b, n) => HidD_GetIndexedString(HidDeviceObject, (uint)StringIndex, b, n));

        /// <summary>
        /// Bound to the RtlZeroMemory export; Length is pointer-sized to match SIZE_T.
        /// </summary>
        [DllImport(KERNEL32, EntryPoint = "RtlZeroMemory")]
        public static extern void ZeroMemory(IntPtr Destination, IntPtr Length);

        /// <summary>
        /// Milliseconds since boot as an unsigned 32-bit count, wrapping to 0 about every 49.7
        /// days.
        /// </summary>
        [DllImport(KERNEL32)]
        public static extern uint GetTickCount();

        /// <summary>
        /// The value a failed CreateFile returns; passed as hFile to CreateFileMappingW, it asks
        /// for a mapping backed by the paging file.
        /// </summary>
        public static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);
        private const uint MOVEFILE_DELAY_UNTIL_REBOOT = 0x4;

        /// <summary>
        /// Callers set nLength to the struct's marshalled size; bInheritHandle marshals as a 4-byte
        /// Win32 BOOL.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SECURITY_ATTRIBUTES
        {
            public uint nLength;
            public nint lpSecurityDescriptor;
            public bool bInheritHandle;
        }

        /// <summary>
        /// The public part of a printer DEVMODE (DEVMODEW), with the printer and display halves of
        /// its unions.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public unsafe struct DEVMODE
        {
            /// <summary>
            /// Fixed 32-char buffers keep the names inline as the native struct does; the fields
            /// below total 220 bytes, the dmSize of DEVMODEW, so none may be reordered or resized.
            /// </summary>
            public fixed char dmDeviceName[32];
            public ushort dmSpecVersion;
            public ushort dmDriverVersion;
            public ushort dmSize;
            public ushort dmDriverExtra;
            public uint dmFields;
            public PAPERFLAGSDISPLAYFLAGS dmPaperFlagsDisplayFlags;
            public short dmColor;
            public short dmDuplex;
            public short dmYResolution;
            public short dmTTOption;
            public short dmCollate;
            public fixed char dmFormName[32];
            public ushort dmLogPixels;
            public uint dmBitsPerPel;
            public uint dmPelsWidth;
            public uint dmPelsHeight;
            public uint dmNup;
            public uint dmDisplayFrequency;
            public uint dmICMMethod;
            public uint dmICMIntent;
            public uint dmMediaType;
            public uint dmDitherType;
            public uint dmReserved1;
            public uint dmReserved2;
            public uint dmPanningWidth;
            public uint dmPanningHeight;
        }

        /// <summary>
        /// Both views start at offset 0 and overlay the same 16 bytes, read as eight shorts or four
        /// 32-bit values.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct PAPERFLAGSDISPLAYFLAGS
        {
            [FieldOffset(0)] public PAPERFLAGS dmPaperFlags;
            [FieldOffset(0)] public DISPLAYFLAGS dmDisplayFlags;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct PAPERFLAGS
        {
            public short dmOrientation;
            public short dmPaperSize;
            public short dmPaperLength;
            public short dmPaperWidth;
            public short dmScale;
            public short dmCopies;
            public short dmDefaultSource;
            public short dmPrintQuality;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct DISPLAYFLAGS
        {
            public int dmPositionX;
            public int dmPositionY;
            public uint dmDisplayOrientation;
            public uint dmDisplayFixedOutput;
        }

        /// <summary>
        /// The driver's private part behind the DEVMODE: colour mode (2 colour), staple and punch.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct DEVMODEEXTRA
        {
            public int Color;
            public int Staple;
            public int Punch;
        }

        /// <summary>
        /// Places extra at byte 220, right after the public DEVMODE, matching a buffer whose dmSize
        /// is 220 and whose dmDriverExtra covers at least these 12 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct DEVMODEANDEXTRA
        {
            public DEVMODE dm;
            public DEVMODEEXTRA extra;
        }

        /// <summary>
        /// The native call returns NULL on failure; Marshal.GetLastWin32Error then gives the
        /// reason, as SetLastError is on.
        /// </summary>
        [DllImport(KERNEL32, EntryPoint = "CreateFileMappingW", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern HANDLE CreateFileMappingW(IntPtr hFile, ref SECURITY_ATTRIBUTES lpFileMappingAttributes, uint flProtect, uint dwMaximumSizeHigh, uint dwMaximumSizeLow, string lpName);

        /// <summary>
        /// A dwNumberOfBytesToMap of 0 maps the whole mapping; each view is released with
        /// UnmapViewOfFile and the mapping handle with CloseHandle.
        /// </summary>
        [DllImport(KERNEL32, SetLastError = true)]
        public static extern IntPtr MapViewOfFile(IntPtr hFileMappingObject, uint dwDesiredAccess, uint dwFileOffsetHigh, uint dwFileOffsetLow, nint dwNumberOfBytesToMap);

        [DllImport(KERNEL32, SetLastError = true)]
        public static extern bool UnmapViewOfFile(IntPtr lpBaseAddress);

        [DllImport(KERNEL32, SetLastError = true)]
        public static extern bool CloseHandle(IntPtr hObject);

        [DllImport(KERNEL32)]
        public static extern uint GetCurrentProcessId();

        [DllImport(KERNEL32)]
        public static extern uint GetCurrentThreadId();

        /// <summary>
        /// The text goes to an attached debugger or debug monitor and is dropped when none listens.
        /// </summary>
        [DllImport(KERNEL32, EntryPoint = "OutputDebugStringW", CharSet = CharSet.Unicode)]
        public static extern void OutputDebugString(string lpOutputString);

        /// <summary>
        /// With a null new name and MOVEFILE_DELAY_UNTIL_REBOOT, Windows records the file for
        /// deletion at startup instead of moving it; false means the request was refused.
        /// </summary>
        [DllImport(KERNEL32, EntryPoint = "MoveFileExW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool MoveFileEx(string lpExistingFileName, string lpNewFileName, uint dwFlags);

        /// <summary>
        /// Has Windows delete the file at the next restart, for a file still in use now.
        /// </summary>
        public static bool DeleteAfterReboot(string filename) => MoveFileEx(filename, null, MOVEFILE_DELAY_UNTIL_REBOOT);

        [DllImport(KERNEL32)]
        public static extern void Sleep(uint dwMilliseconds);
    }
}
