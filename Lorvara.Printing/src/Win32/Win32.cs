using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Lorvara.Printing.Win32
{
	/// <summary>
	/// The spooler calls of winspool.drv that Lorvara.Printing makes, with managed wrappers for
	/// the two-call buffer pattern.
	/// </summary>
	public static unsafe class Win32
	{
		private const string WINSPOOL = "winspool.drv";

		public const uint REG_SZ = 1;
		public const uint REG_BINARY = 3;
		public const uint REG_DWORD = 4;
		public const uint REG_MULTI_SZ = 7;
		public const uint REG_QWORD = 11;

		public const uint PRINTER_ENUM_LOCAL = 0x02;
		public const uint PRINTER_ENUM_CONNECTIONS = 0x04;
		public const uint PRINTER_ATTRIBUTE_LOCAL = 0x40;
		public const uint PRINTER_STATUS_ERROR = 0x02;
		public const uint PRINTER_CONTROL_SET_STATUS = 4;
		public const uint ERROR_MORE_DATA = 234;

		private const ushort DC_PAPERS = 2;
		private const ushort DC_PAPERSIZE = 3;
		private const ushort DC_DUPLEX = 7;
		private const ushort DC_BINNAMES = 12;
		private const ushort DC_PAPERNAMES = 16;
		private const ushort DC_COPIES = 18;
		private const ushort DC_COLLATE = 22;
		private const ushort DC_STAPLE = 30;
		private const ushort DC_COLORDEVICE = 32;

		#region Structures

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct DEVMODE
		{
			public fixed char dmDeviceName[32];
			public ushort dmSpecVersion;
			public ushort dmDriverVersion;
			public ushort dmSize;
			public ushort dmDriverExtra;
			public uint dmFields;
			public short dmOrientation;
			public short dmPaperSize;
			public short dmPaperLength;
			public short dmPaperWidth;
			public short dmScale;
			public short dmCopies;
			public short dmDefaultSource;
			public short dmPrintQuality;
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

		public struct PRINTER_INFO_2
		{
			public char* pServerName;
			public char* pPrinterName;
			public char* pShareName;
			public char* pPortName;
			public char* pDriverName;
			public char* pComment;
			public char* pLocation;
			public DEVMODE* pDevMode;
			public char* pSepFile;
			public char* pPrintProcessor;
			public char* pDatatype;
			public char* pParameters;
			public IntPtr pSecurityDescriptor;
			public uint Attributes;
			public uint Priority;
			public uint DefaultPriority;
			public uint StartTime;
			public uint UntilTime;
			public uint Status;
			public uint cJobs;
			public uint AveragePPM;
		}

		public struct PRINTER_INFO_4
		{
			public char* pPrinterName;
			public char* pServerName;
			public uint Attributes;
		}

		public struct PRINTER_INFO_8
		{
			public DEVMODE* pDevMode;
		}

		public struct PRINTER_INFO_9
		{
			public DEVMODE* pDevMode;
		}

		public struct PRINTER_INFO_8_M
		{
			public IntPtr pDevMode;
		}

		public struct PRINTER_INFO_9_M
		{
			public IntPtr pDevMode;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct PRINTER_DEFAULTS
		{
			public string pDatatype;
			public IntPtr pDevMode;
			public uint DesiredAccess;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct DOC_INFO_1_M
		{
			public string pDocName;
			public string pOutputFile;
			public string pDatatype;
		}

		public struct SYSTEMTIME
		{
			public ushort wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds;
		}

		public struct JOB_INFO_1
		{
			public uint JobId;
			public char* pPrinterName;
			public char* pMachineName;
			public char* pUserName;
			public char* pDocument;
			public char* pDatatype;
			public char* pStatus;
			public uint Status;
			public uint Priority;
			public uint Position;
			public uint TotalPages;
			public uint PagesPrinted;
			public SYSTEMTIME Submitted;
		}

		public struct PORT_INFO_2
		{
			public char* pPortName;
			public char* pMonitorName;
			public char* pDescription;
			public uint fPortType;
			public uint Reserved;
		}

		/// <summary>
		/// Both halves unsigned, so the high half shifts without sign extension.
		/// </summary>
		public struct FILETIME
		{
			public uint dwLowDateTime;
			public uint dwHighDateTime;
		}

		public struct DRIVER_INFO_6
		{
			public uint cVersion;
			public char* pName;
			public char* pEnvironment;
			public char* pDriverPath;
			public char* pDataFile;
			public char* pConfigFile;
			public char* pHelpFile;
			public char* pDependentFiles;
			public char* pMonitorName;
			public char* pDefaultDataType;
			public char* pszzPreviousNames;
			public FILETIME ftDriverDate;
			public ulong dwlDriverVersion;
			public char* pszMfgName;
			public char* pszOEMUrl;
			public char* pszHardwareID;
			public char* pszProvider;
		}

		public enum EPrintPropertyType
		{
			kPropertyTypeString = 1,
			kPropertyTypeInt32,
			kPropertyTypeInt64,
			kPropertyTypeByte,
			kPropertyTypeTime,
			kPropertyTypeDevMode,
			kPropertyTypeSD,
			kPropertyTypeNotificationReply,
			kPropertyTypeNotificationOptions,
			kPropertyTypeBuffer,
		}

		public struct PropertyBlob
		{
			public uint cbBuf;
			public IntPtr pBuf;
		}

		[StructLayout(LayoutKind.Explicit)]
		public struct PrintPropertyValueUnion
		{
			[FieldOffset(0)] public byte propertyByte;
			[FieldOffset(0)] public char* propertyString;
			[FieldOffset(0)] public int propertyInt32;
			[FieldOffset(0)] public long propertyInt64;
			[FieldOffset(0)] public PropertyBlob propertyBlob;
		}

		public struct PrintPropertyValue
		{
			public EPrintPropertyType ePropertyType;
			public PrintPropertyValueUnion value;
		}

		public struct PrintNamedProperty
		{
			public char* propertyName;
			public PrintPropertyValue propertyValue;
		}

		#endregion
		#region Native

		[DllImport(WINSPOOL, EntryPoint = "OpenPrinterW", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern bool OpenPrinterNative(string pPrinterName, out HPRINTER phPrinter, ref PRINTER_DEFAULTS pDefault);

		[DllImport(WINSPOOL, EntryPoint = "OpenPrinterW", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern bool OpenPrinterNative(string pPrinterName, out HPRINTER phPrinter, IntPtr pDefault);

		[DllImport(WINSPOOL, SetLastError = true)]
		public static extern bool ClosePrinter(IntPtr hPrinter);

		[DllImport(WINSPOOL, EntryPoint = "GetPrinterW", SetLastError = true)]
		private static extern bool GetPrinterNative(HPRINTER hPrinter, uint Level, byte* pPrinter, uint cbBuf, out uint pcbNeeded);

		[DllImport(WINSPOOL, EntryPoint = "SetPrinterW", SetLastError = true)]
		private static extern bool SetPrinterNative(HPRINTER hPrinter, uint Level, byte* pPrinter, uint Command);

		[DllImport(WINSPOOL, EntryPoint = "SetPrinterW", SetLastError = true)]
		public static extern bool SetPrinter(HPRINTER hPrinter, uint Level, ref PRINTER_INFO_8_M pPrinter, uint Command);

		[DllImport(WINSPOOL, EntryPoint = "SetPrinterW", SetLastError = true)]
		public static extern bool SetPrinter(HPRINTER hPrinter, uint Level, ref PRINTER_INFO_9_M pPrinter, uint Command);

		[DllImport(WINSPOOL, EntryPoint = "EnumJobsW", SetLastError = true)]
		private static extern bool EnumJobsNative(HPRINTER hPrinter, uint FirstJob, uint NoJobs, uint Level, byte* pJob, uint cbBuf, out uint pcbNeeded, out uint pcReturned);

		[DllImport(WINSPOOL, SetLastError = true)]
		public static extern bool DeletePrinter(HPRINTER hPrinter);

		[DllImport(WINSPOOL, EntryPoint = "DocumentPropertiesW", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern int DocumentProperties(IntPtr hWnd, HPRINTER hPrinter, string pDeviceName, IntPtr pDevModeOutput, IntPtr pDevModeInput, uint fMode);

		[DllImport(WINSPOOL, EntryPoint = "StartDocPrinterW", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern uint StartDocPrinter(HPRINTER hPrinter, uint Level, ref DOC_INFO_1_M pDocInfo);

		[DllImport(WINSPOOL, SetLastError = true)]
		public static extern bool StartPagePrinter(HPRINTER hPrinter);

		[DllImport(WINSPOOL, SetLastError = true)]
		public static extern bool EndPagePrinter(HPRINTER hPrinter);

		[DllImport(WINSPOOL, SetLastError = true)]
		public static extern bool EndDocPrinter(HPRINTER hPrinter);

		[DllImport(WINSPOOL, SetLastError = true)]
		public static extern bool AbortPrinter(HPRINTER hPrinter);

		[DllImport(WINSPOOL, SetLastError = true)]
		public static extern bool WritePrinter(HPRINTER hPrinter, IntPtr pBuf, uint cbBuf, out uint pcWritten);

		[DllImport(WINSPOOL, SetLastError = true)]
		public static extern bool WritePrinter(HPRINTER hPrinter, byte[] pBuf, uint cbBuf, out uint pcWritten);

		[DllImport(WINSPOOL, EntryPoint = "EnumPrinterKeyW", CharSet = CharSet.Unicode)]
		private static extern uint EnumPrinterKeyNative(HPRINTER hPrinter, string pKeyName, char* pSubkey, uint cbSubkey, out uint pcbSubkey);

		[DllImport(WINSPOOL, EntryPoint = "GetPrinterDataW", CharSet = CharSet.Unicode)]
		private static extern uint GetPrinterDataNative(HPRINTER hPrinter, string pValueName, out uint pType, byte* pData, uint nSize, out uint pcbNeeded);

		[DllImport(WINSPOOL, EntryPoint = "GetPrinterDataExW", CharSet = CharSet.Unicode)]
		private static extern uint GetPrinterDataExNative(HPRINTER hPrinter, string pKeyName, string pValueName, out uint pType, byte* pData, uint nSize, out uint pcbNeeded);

		[DllImport(WINSPOOL, EntryPoint = "SetPrinterDataW", CharSet = CharSet.Unicode)]
		public static extern uint SetPrinterData(HPRINTER hPrinter, string pValueName, uint Type, IntPtr pData, uint cbData);

		[DllImport(WINSPOOL, EntryPoint = "SetPrinterDataExW", CharSet = CharSet.Unicode)]
		public static extern uint SetPrinterDataEx(HPRINTER hPrinter, string pKeyName, string pValueName, uint Type, IntPtr pData, uint cbData);

		[DllImport(WINSPOOL, EntryPoint = "DeletePrinterDataW", CharSet = CharSet.Unicode)]
		public static extern uint DeletePrinterData(HPRINTER hPrinter, string pValueName);

		[DllImport(WINSPOOL, EntryPoint = "DeletePrinterDataExW", CharSet = CharSet.Unicode)]
		public static extern uint DeletePrinterDataEx(HPRINTER hPrinter, string pKeyName, string pValueName);

		[DllImport(WINSPOOL, EntryPoint = "GetDefaultPrinterW", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern bool GetDefaultPrinterNative(char* pszBuffer, ref uint pcchBuffer);

		[DllImport(WINSPOOL, EntryPoint = "EnumPrintersW", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern bool EnumPrintersNative(uint Flags, string Name, uint Level, byte* pPrinterEnum, uint cbBuf, out uint pcbNeeded, out uint pcReturned);

		[DllImport(WINSPOOL, EntryPoint = "GetPrinterDriverW", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern bool GetPrinterDriverNative(HPRINTER hPrinter, string pEnvironment, uint Level, byte* pDriverInfo, uint cbBuf, out uint pcbNeeded);

		[DllImport(WINSPOOL, EntryPoint = "DeviceCapabilitiesW", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern int DeviceCapabilities(string pDevice, string pPort, ushort fwCapability, void* pOutput, IntPtr pDevMode);

		[DllImport(WINSPOOL, EntryPoint = "EnumPortsW", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern bool EnumPortsNative(string pName, uint Level, byte* pPorts, uint cbBuf, out uint pcbNeeded, out uint pcReturned);

		[DllImport(WINSPOOL)]
		public static extern uint EnumJobNamedProperties(HPRINTER hPrinter, uint JobId, out uint pcProperties, IntPtr ppProperties);

		[DllImport(WINSPOOL)]
		public static extern void FreePrintNamedPropertyArray(uint cProperties, IntPtr ppProperties);

		[DllImport(WINSPOOL, CharSet = CharSet.Unicode)]
		public static extern uint GetJobNamedPropertyValue(HPRINTER hPrinter, uint JobId, string pszName, PrintPropertyValue* pValue);

		[DllImport(WINSPOOL)]
		public static extern void FreePrintPropertyValue(PrintPropertyValue* pValue);

		#endregion
		#region Wrappers

		/// <summary>
		/// The handle is invalid when the printer cannot be opened.
		/// </summary>
		public static HPRINTER OpenPrinter(string pName)
		{
			HPRINTER hPrinter;
			OpenPrinterNative(pName, out hPrinter, IntPtr.Zero);
			return hPrinter;
		}

		public static HPRINTER OpenPrinter(string pName, uint pDesiredAccess)
		{
			var defaults = new PRINTER_DEFAULTS { DesiredAccess = pDesiredAccess };
			HPRINTER hPrinter;
			OpenPrinterNative(pName, out hPrinter, ref defaults);
			return hPrinter;
		}

#if !NETCOREAPP
		private static readonly Dictionary<byte[], GCHandle> sPins = new Dictionary<byte[], GCHandle>();
#endif

		/// <summary>
		/// A buffer that never moves, because the spooler fills it with pointers into itself that
		/// are read after the call; Unpin ends that once a fixed statement holds it for reading.
		/// </summary>
		private static byte[] AllocPinned(uint size)
		{
#if NETCOREAPP
			return GC.AllocateArray<byte>((int)size, pinned: true);
#else
			var retVal = new byte[size];
			lock (sPins)
				sPins[retVal] = GCHandle.Alloc(retVal, GCHandleType.Pinned);
			return retVal;
#endif
		}

		/// <summary>
		/// Frees the pin of a buffer that GetPrinter or GetPrinterDriver gave; on .NET the pinned
		/// heap frees it with the array.
		/// </summary>
		public static void Unpin(byte[] pData)
		{
#if !NETCOREAPP
			lock (sPins)
				if (sPins.TryGetValue(pData, out var pin))
				{
					pin.Free();
					sPins.Remove(pData);
				}
#endif
		}

		/// <summary>
		/// Calls fill with no buffer to learn the size, then with a buffer of that size; fill gives
		/// the call's result and the size it asks for.
		/// </summary>
		private static bool TwoCalls(Func<IntPtr, uint, (bool Ok, uint Needed)> fill, out byte[] pData)
		{
			pData = null;
			var needed = fill(IntPtr.Zero, 0).Needed;
			if (needed == 0)
				return false;
			var data = AllocPinned(needed);
			fixed (byte* x = data)
				if (!fill((IntPtr)x, needed).Ok)
				{
					Unpin(data);
					return false;
				}
			pData = data;
			return true;
		}

		public static bool GetPrinter(HPRINTER hPrinter, uint pLevel, out byte[] pData)
		{
			return TwoCalls((buf, size) => (GetPrinterNative(hPrinter, pLevel, (byte*)buf, size, out uint needed), needed), out pData);
		}

		public static bool SetPrinter(HPRINTER hPrinter, uint pLevel, byte[] pData)
		{
			fixed (byte* x = pData)
				return SetPrinterNative(hPrinter, pLevel, x, 0);
		}

		public static bool SetPrinterCommand(HPRINTER hPrinter, uint pCmd)
		{
			return SetPrinterNative(hPrinter, 0, null, pCmd);
		}

		public static bool GetPrinterStatus(HPRINTER hPrinter, out uint pStatus)
		{
			pStatus = 0;
			if (!GetPrinter(hPrinter, 2, out byte[] data))
				return false;
			fixed (byte* x = data)
			{
				Unpin(data);
				pStatus = ((PRINTER_INFO_2*)x)->Status;
			}
			return true;
		}

		public static bool SetPrinterStatus(HPRINTER hPrinter, uint pStatus)
		{
			// With PRINTER_CONTROL_SET_STATUS the status itself stands in place of the buffer.
			return SetPrinterNative(hPrinter, 0, (byte*)pStatus, PRINTER_CONTROL_SET_STATUS);
		}

		public static EnumJob[] EnumJobs(HPRINTER hPrinter)
		{
			uint count = 0;
			if (!TwoCalls((buf, size) => (EnumJobsNative(hPrinter, 0, uint.MaxValue, 1, (byte*)buf, size, out uint needed, out count), needed), out byte[] data))
				return new EnumJob[0];
			var jobs = new EnumJob[count];
			fixed (byte* x = data)
			{
				Unpin(data);
				for (var i = 0; i < count; i++)
				{
					var job = ((JOB_INFO_1*)x)[i];
					var t = job.Submitted;
					jobs[i] = new EnumJob
					{
						JobId = job.JobId,
						MachineName = SzToString(job.pMachineName),
						Username = SzToString(job.pUserName),
						Document = SzToString(job.pDocument),
						Datatype = SzToString(job.pDatatype),
						StatusString = SzToString(job.pStatus),
						Status = job.Status,
						Priority = job.Priority,
						Position = job.Position,
						TotalPages = job.TotalPages,
						Submitted = t.wYear == 0 ? DateTime.MinValue : new DateTime(t.wYear, t.wMonth, t.wDay, t.wHour, t.wMinute, t.wSecond, t.wMilliseconds, DateTimeKind.Utc),
					};
				}
			}
			return jobs;
		}

		public static string[] EnumPrinterKey(HPRINTER hPrinter, string pKeyName)
		{
			uint needed;
			if (EnumPrinterKeyNative(hPrinter, pKeyName, null, 0, out needed) != ERROR_MORE_DATA || needed == 0)
				return new string[0];
			var buffer = new char[needed / 2 + 1];
			fixed (char* x = buffer)
			{
				if (EnumPrinterKeyNative(hPrinter, pKeyName, x, needed, out needed) != 0)
					return new string[0];
				return MultiSzToString(x);
			}
		}

		private delegate uint GetData(out uint pType, byte* pData, uint nSize, out uint pcbNeeded);

		/// <summary>
		/// Asks for the size first; an empty value gives an empty array.
		/// </summary>
		private static bool GetDataTwice(GetData get, out uint pType, out byte[] pData)
		{
			pData = null;
			var err = get(out pType, null, 0, out uint needed);
			if (err != 0 && err != ERROR_MORE_DATA)
				return false;
			var data = new byte[needed];
			if (needed > 0)
				fixed (byte* x = data)
					err = get(out pType, x, needed, out needed);
			if (err != 0)
				return false;
			pData = data;
			return true;
		}

		public static bool GetPrinterData(HPRINTER hPrinter, string pValueName, out uint pType, out byte[] pData)
		{
			return GetDataTwice((out uint t, byte* d, uint n, out uint c) => GetPrinterDataNative(hPrinter, pValueName, out t, d, n, out c), out pType, out pData);
		}

		public static bool GetPrinterDataEx(HPRINTER hPrinter, string pKeyName, string pValueName, out uint pType, out byte[] pData)
		{
			return GetDataTwice((out uint t, byte* d, uint n, out uint c) => GetPrinterDataExNative(hPrinter, pKeyName, pValueName, out t, d, n, out c), out pType, out pData);
		}

		public static string GetDefaultPrinter()
		{
			uint size = 0;
			GetDefaultPrinterNative(null, ref size);
			if (size == 0)
				return null;
			var buffer = new char[size];
			fixed (char* x = buffer)
				return GetDefaultPrinterNative(x, ref size) ? SzToString(x) : null;
		}

		public static string[] EnumPrinterNames(uint pFlags)
		{
			uint count = 0;
			if (!TwoCalls((buf, size) => (EnumPrintersNative(pFlags, null, 4, (byte*)buf, size, out uint needed, out count), needed), out byte[] data))
				return new string[0];
			var names = new string[count];
			fixed (byte* x = data)
			{
				Unpin(data);
				for (var i = 0; i < count; i++)
					names[i] = SzToString(((PRINTER_INFO_4*)x)[i].pPrinterName);
			}
			return names;
		}

		public static bool GetPrinterDriver(HPRINTER hPrinter, string pEnvironment, uint pLevel, out byte[] pData)
		{
			return TwoCalls((buf, size) => (GetPrinterDriverNative(hPrinter, pEnvironment, pLevel, (byte*)buf, size, out uint needed), needed), out pData);
		}

		public static EnumPort[] EnumPorts()
		{
			uint count = 0;
			if (!TwoCalls((buf, size) => (EnumPortsNative(null, 2, (byte*)buf, size, out uint needed, out count), needed), out byte[] data))
				return null;
			var ports = new EnumPort[count];
			fixed (byte* x = data)
			{
				Unpin(data);
				for (var i = 0; i < count; i++)
				{
					var port = ((PORT_INFO_2*)x)[i];
					ports[i] = new EnumPort { PortName = SzToString(port.pPortName), MonitorName = SzToString(port.pMonitorName), Description = SzToString(port.pDescription) };
				}
			}
			return ports;
		}

		public static bool PrinterSupportsColor(string pPrinter, string pPort) => DeviceCapabilities(pPrinter, pPort, DC_COLORDEVICE, null, IntPtr.Zero) == 1;
		public static bool PrinterSupportsCollate(string pPrinter, string pPort) => DeviceCapabilities(pPrinter, pPort, DC_COLLATE, null, IntPtr.Zero) == 1;
		public static bool PrinterSupportsDuplex(string pPrinter, string pPort) => DeviceCapabilities(pPrinter, pPort, DC_DUPLEX, null, IntPtr.Zero) == 1;
		public static int PrinterStapling(string pPrinter, string pPort) => System.Math.Max(0, DeviceCapabilities(pPrinter, pPort, DC_STAPLE, null, IntPtr.Zero));
		public static int PrinterMaxCopies(string pPrinter, string pPort) => System.Math.Max(0, DeviceCapabilities(pPrinter, pPort, DC_COPIES, null, IntPtr.Zero));

		/// <summary>
		/// Fixed-width names as DeviceCapabilities gives them: width characters each, padded with
		/// nulls.
		/// </summary>
		private static string[] FixedNames(string pPrinter, string pPort, ushort capability, int width)
		{
			var count = DeviceCapabilities(pPrinter, pPort, capability, null, IntPtr.Zero);
			if (count <= 0)
				return new string[0];
			var buffer = new char[count * width];
			fixed (char* x = buffer)
				DeviceCapabilities(pPrinter, pPort, capability, x, IntPtr.Zero);
			return Enumerable.Range(0, count).Select(i => new string(buffer, i * width, width).TrimEnd('\0')).ToArray();
		}

		public static string[] PrinterBinNames(string pPrinter, string pPort) => FixedNames(pPrinter, pPort, DC_BINNAMES, 24);

		/// <summary>
		/// The papers with their codes, names and sizes in tenths of a millimetre.
		/// </summary>
		public static Paper[] PrinterPapers(string pPrinter, string pPort)
		{
			var names = FixedNames(pPrinter, pPort, DC_PAPERNAMES, 64);
			var codes = new short[names.Length];
			var sizes = new int[names.Length * 2];
			fixed (short* c = codes)
			fixed (int* s = sizes)
			{
				DeviceCapabilities(pPrinter, pPort, DC_PAPERS, c, IntPtr.Zero);
				DeviceCapabilities(pPrinter, pPort, DC_PAPERSIZE, s, IntPtr.Zero);
			}
			return Enumerable.Range(0, names.Length).Select(i => new Paper(names[i], codes[i], sizes[i * 2], sizes[i * 2 + 1])).ToArray();
		}

		#endregion
		#region Strings

		public static bool ISNULL(void* p) => p == null;

		public static string SzToString(char* p) => p == null ? null : new string(p);

		/// <summary>
		/// The strings of a list that ends with an empty string.
		/// </summary>
		public static string[] MultiSzToString(char* p)
		{
			var list = new List<string>();
			if (p == null)
				return list.ToArray();
			while (*p != '\0')
			{
				var s = new string(p);
				list.Add(s);
				p += s.Length + 1;
			}
			return list.ToArray();
		}

		/// <summary>
		/// Joins the strings with a null after each; terminate adds the null that ends the list.
		/// </summary>
		public static string StringToMultiSzString(string[] pValue, bool pTerminate)
		{
			var sb = new StringBuilder();
			foreach (var s in pValue)
				sb.Append(s).Append('\0');
			if (pTerminate)
				sb.Append('\0');
			return sb.ToString();
		}

		#endregion
	}
}
