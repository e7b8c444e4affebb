using Lorvara.Printing.Win32;
using System.Linq;
using System.Runtime.InteropServices;

namespace Lorvara.Printing
{
	public partial class PrintQueue
	{
		public PrintQueue(string pName)
			: this(Win32.Win32.OpenPrinter(pName))
		{ }

		public PrintQueue(string pName, uint pDesiredAccess)
			: this(Win32.Win32.OpenPrinter(pName, pDesiredAccess))
		{ }

		/// <summary>
		/// The queue keeps the handle as given, even an invalid one; IsValid reports that state,
		/// and Capabilities and Driver share this queue.
		/// </summary>
		public PrintQueue(HPRINTER hPrinter)
		{
			this.Handle = hPrinter;

			this.Capabilities = new PrintQueueCapabilities(this);
			this.Driver = new PrintQueueDriver(this);
		}

		/// <summary>
		/// Gets the handle.
		/// </summary>
		public HPRINTER Handle { get; private set; }

		/// <summary>
		/// Is valid printer queue.
		/// </summary>
		public bool IsValid
		{
			get { return !this.Handle.IsInvalid; }
		}

		/// <summary>
		/// Gets whether the printer is a printer from the Terminal Service
		/// </summary>
		public bool IsFromTerminalService
		{
			// Bit 0x8000 of the printer attributes marks a Terminal Service printer.
			get { return (this.Attributes & 0x8000u) != 0; }
		}

		/// <summary>
		/// Printer capabilities.
		/// </summary>
		public PrintQueueCapabilities Capabilities { get; private set; }

		/// <summary>
		/// Gets the driver.
		/// </summary>
		public PrintQueueDriver Driver { get; private set; }

		/// <summary>
		/// Gets the printer.
		/// </summary>
		/// <param name="pLevel">P level.</param>
		/// <param name="pData">P data.</param>
		public bool GetPrinter(uint pLevel, out byte[] pData)
		{
			return Win32.Win32.GetPrinter(this.Handle, pLevel, out pData);
		}

		/// <summary>
		/// Sets the printer.
		/// </summary>
		/// <param name="pLevel">P level.</param>
		/// <param name="pData">P data.</param>
		public bool SetPrinter(uint pLevel, byte[] pData)
		{
			return Win32.Win32.SetPrinter(this.Handle, pLevel, pData);
		}

		/// <summary>
		/// Gets all the jobs.
		/// </summary>
		public PrintQueueJob[] GetJobs()
		{
			return Win32.Win32.EnumJobs(this.Handle).Select(x => new PrintQueueJob(this, x)).ToArray();
		}

		/// <summary>
		/// Deletes this print queue.
		/// </summary>
		public bool Delete()
		{
			return Win32.Win32.DeletePrinter(this.Handle);
		}

		/// <summary>
		/// Sets the command.
		/// </summary>
		/// <param name="pCmd">P cmd.</param>
		public bool SetCommand(uint pCmd)
		{
			return Win32.Win32.SetPrinterCommand(this.Handle, pCmd);
		}

		/// <summary>
		/// Gets the status.
		/// </summary>
		public uint GetStatus()
		{
			uint status;
			// When the status cannot be read, PRINTER_STATUS_ERROR is returned instead, so a
			// failed read looks like an error status.
			if (!Win32.Win32.GetPrinterStatus(this.Handle, out status))
				return Win32.Win32.PRINTER_STATUS_ERROR;

			return status;
		}

		/// <summary>
		/// Sets the status.
		/// </summary>
		/// <param name="pStatus">P status.</param>
		public bool SetStatus(uint pStatus)
		{
			return Win32.Win32.SetPrinterStatus(this.Handle, pStatus);
		}

		/// <summary>
		/// Gets the global printing defaults.
		/// </summary>
		/// <param name="pDevMode">P dev mode.</param>
		public unsafe bool GetGlobalDevMode(out byte[] pDevMode)
		{
			pDevMode = null;
			byte[] tData;
			if (this.GetPrinter(8, out tData))
			{
				// The buffer is pinned so the pointers inside it stay valid while the DEVMODE is
				// copied out.
				fixed (byte* x = tData)
				{
					Win32.Win32.Unpin(tData);
					Win32.Win32.PRINTER_INFO_8* pPrinterInfo8 = (Win32.Win32.PRINTER_INFO_8*)x;

					if (!Win32.Win32.ISNULL(pPrinterInfo8->pDevMode))
					{
						// The copy covers the public DEVMODE part (dmSize) plus the driver-private
						// bytes after it (dmDriverExtra); copying only dmSize would lose the
						// driver's settings.
						pDevMode = new byte[pPrinterInfo8->pDevMode->dmSize + pPrinterInfo8->pDevMode->dmDriverExtra];

						Marshal.Copy((System.IntPtr)pPrinterInfo8->pDevMode, pDevMode, 0, pDevMode.Length);

						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Sets the global printing defaults.
		/// </summary>
		/// <param name="pDevMode">P dev mode.</param>
		public unsafe bool SetGlobalDevMode(byte[] pDevMode)
		{
			// The pin holds only for this call; the spooler must take its own copy, since the
			// array can move after this returns.
			fixed (byte* x = pDevMode)
			{
				return this.SetGlobalDevMode((System.IntPtr)x);
			}
		}

		/// <summary>
		/// Sets the global printing defaults.
		/// </summary>
		/// <param name="pDevMode">P dev mode.</param>
		public unsafe bool SetGlobalDevMode(System.IntPtr pDevMode)
		{
			Win32.Win32.PRINTER_INFO_8_M tPrinterInfo8 = new Win32.Win32.PRINTER_INFO_8_M()
			{
				pDevMode = pDevMode
			};

			// Level 8 changes the global defaults that apply to all users.
			return Win32.Win32.SetPrinter(this.Handle, 8, ref tPrinterInfo8, 0);
		}

		/// <summary>
		/// Gets the user printing defaults.
		/// </summary>
		/// <param name="pDevMode">P dev mode.</param>
		public unsafe bool GetUserDevMode(out byte[] pDevMode)
		{
			pDevMode = null;
			byte[] tData;
			if (this.GetPrinter(9, out tData))
			{
				fixed (byte* x = tData)
				{
					Win32.Win32.Unpin(tData);
					Win32.Win32.PRINTER_INFO_9* pPrinterInfo9 = (Win32.Win32.PRINTER_INFO_9*)x;

					if (!Win32.Win32.ISNULL(pPrinterInfo9->pDevMode))
					{
						pDevMode = new byte[pPrinterInfo9->pDevMode->dmSize + pPrinterInfo9->pDevMode->dmDriverExtra];

						Marshal.Copy((System.IntPtr)pPrinterInfo9->pDevMode, pDevMode, 0, pDevMode.Length);

						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Sets the user printing defaults.
		/// </summary>
		/// <param name="pDevMode">P dev mode.</param>
		public unsafe bool SetUserDevMode(byte[] pDevMode)
		{
			fixed (byte* x = pDevMode)
			{
				return this.SetUserDevMode((System.IntPtr)x);
			}
		}

		/// <summary>
		/// Sets the user printing defaults.
		/// </summary>
		/// <param name="pDevMode">P dev mode.</param>
		public unsafe bool SetUserDevMode(System.IntPtr pDevMode)
		{
			Win32.Win32.PRINTER_INFO_9_M tPrinterInfo9 = new Win32.Win32.PRINTER_INFO_9_M()
			{
				pDevMode = pDevMode
			};

			// Level 9 changes the defaults of the current user only.
			return Win32.Win32.SetPrinter(this.Handle, 9, ref tPrinterInfo9, 0);
		}

		/// <summary>
		/// Documents the properties.
		/// </summary>
		/// <param name="pDevModeOutput">P dev mode output.</param>
		/// <param name="pDevModeInput">P dev mode input.</param>
		/// <param name="fMode">F mode.</param>
		public int DocumentProperties(System.IntPtr pDevModeOutput, System.IntPtr pDevModeInput, uint fMode)
		{
			return this.DocumentProperties(this.Name, pDevModeOutput, pDevModeInput, fMode);
		}

		/// <summary>
		/// Documents the properties.
		/// </summary>
		/// <param name="pDeviceName">P device name.</param>
		/// <param name="pDevModeOutput">P dev mode output.</param>
		/// <param name="pDevModeInput">P dev mode input.</param>
		/// <param name="fMode">F mode.</param>
		public int DocumentProperties(string pDeviceName, System.IntPtr pDevModeOutput, System.IntPtr pDevModeInput, uint fMode)
		{
			return this.DocumentProperties(System.IntPtr.Zero, pDeviceName, pDevModeOutput, pDevModeInput, fMode);
		}

		/// <summary>
		/// Documents the properties.
		/// </summary>
		/// <param name="hWnd">Window Handle.</param>
		/// <param name="pDevModeOutput">P dev mode output.</param>
		/// <param name="pDevModeInput">P dev mode input.</param>
		/// <param name="fMode">F mode.</param>
		public int DocumentProperties(System.IntPtr hWnd, System.IntPtr pDevModeOutput, System.IntPtr pDevModeInput, uint fMode)
		{
			return this.DocumentProperties(hWnd, this.Name, pDevModeOutput, pDevModeInput, fMode);
		}

		/// <summary>
		/// Documents the properties.
		/// </summary>
		/// <param name="hWnd">Window Handle.</param>
		/// <param name="pDeviceName">P device name.</param>
		/// <param name="pDevModeOutput">P dev mode output.</param>
		/// <param name="pDevModeInput">P dev mode input.</param>
		/// <param name="fMode">F mode.</param>
		public int DocumentProperties(System.IntPtr hWnd, string pDeviceName, System.IntPtr pDevModeOutput, System.IntPtr pDevModeInput, uint fMode)
		{
			return Win32.Win32.DocumentProperties(hWnd, this.Handle, pDeviceName, pDevModeOutput, pDevModeInput, fMode);
		}

		/// <summary>
		/// Starts a document.
		/// </summary>
		/// <param name="pDocumentName">P document name.</param>
		public bool StartDoc(string pDocumentName)
		{
			return this.StartDoc(pDocumentName, null);
		}

		/// <summary>
		/// Starts a document.
		/// </summary>
		/// <param name="pDocumentName">P document name.</param>
		/// <param name="pJobId">P job id.</param>
		public bool StartDoc(string pDocumentName, out uint pJobId)
		{
			return this.StartDoc(pDocumentName, null, out pJobId);
		}

		/// <summary>
		/// Starts a document.
		/// </summary>
		/// <param name="pDocumentName">P document name.</param>
		/// <param name="pDataType">P data type.</param>
		public bool StartDoc(string pDocumentName, string pDataType)
		{
			return this.StartDoc(pDocumentName, pDataType, null);
		}

		/// <summary>
		/// Starts a document.
		/// </summary>
		/// <param name="pDocumentName">P document name.</param>
		/// <param name="pDataType">P data type.</param>
		/// <param name="pJobId">P job id.</param>
		public bool StartDoc(string pDocumentName, string pDataType, out uint pJobId)
		{
			return this.StartDoc(pDocumentName, pDataType, null, out pJobId);
		}

		/// <summary>
		/// Starts a document.
		/// </summary>
		/// <param name="pDocumentName">P document name.</param>
		/// <param name="pDataType">P data type.</param>
		/// <param name="pOutputFile">P output file.</param>
		public bool StartDoc(string pDocumentName, string pDataType, string pOutputFile)
		{
			uint tJobId;
			return this.StartDoc(pDocumentName, pDataType, pOutputFile, out tJobId);
		}

		/// <summary>
		/// Starts a document.
		/// </summary>
		/// <param name="pDocumentName">P document name.</param>
		/// <param name="pDataType">P data type.</param>
		/// <param name="pOutputFile">P output file.</param>
		/// <param name="pJobId">P job id.</param>
		public bool StartDoc(string pDocumentName, string pDataType, string pOutputFile, out uint pJobId)
		{
			Win32.Win32.DOC_INFO_1_M docInfo1 = new Win32.Win32.DOC_INFO_1_M();

			docInfo1.pDatatype = pDataType;
			docInfo1.pDocName = pDocumentName;
			docInfo1.pOutputFile = pOutputFile;

			// A job id of 0 means StartDocPrinter failed; any other value is the new job.
			pJobId = Win32.Win32.StartDocPrinter(this.Handle, 1, ref docInfo1);
			return (pJobId != 0);
		}

		/// <summary>
		/// Starts a page.
		/// </summary>
		public bool StartPage()
		{
			return Win32.Win32.StartPagePrinter(this.Handle);
		}

		/// <summary>
		/// Ends a page.
		/// </summary>
		public bool EndPage()
		{
			return Win32.Win32.EndPagePrinter(this.Handle);
		}

		/// <summary>
		/// Ends a document.
		/// </summary>
		public bool EndDoc()
		{
			return Win32.Win32.EndDocPrinter(this.Handle);
		}

		/// <summary>
		/// Aborts a print job.
		/// </summary>
		public bool Abort()
		{
			return Win32.Win32.AbortPrinter(this.Handle);
		}

		/// <summary>
		/// Writes to the printer.
		/// </summary>
		/// <param name="pData">P data.</param>
		/// <param name="pLength">P length.</param>
		public bool Write(System.IntPtr pData, int pLength)
		{
			uint writeCount;

			// A call that succeeds but writes 0 bytes also counts as failure. A partial write
			// counts as success, so callers must not take true to mean every byte was written.
			if (Win32.Win32.WritePrinter(this.Handle, pData, (uint)pLength, out writeCount))
				return (writeCount != 0);

			return false;
		}

		/// <summary>
		/// Writes to the printer.
		/// </summary>
		/// <param name="pData">P data.</param>
		public bool Write(byte[] pData)
		{
			uint writeCount;

			if (Win32.Win32.WritePrinter(this.Handle, pData, (uint)pData.Length, out writeCount))
				return (writeCount != 0);

			return false;
		}

		public string[] GetPrinterKeys(string pKeyName = "")
		{
			return Win32.Win32.EnumPrinterKey(this.Handle, pKeyName);
		}

		public bool GetPrinterData(string pValueName, out uint pType, out byte[] pData)
		{
			return Win32.Win32.GetPrinterData(this.Handle, pValueName, out pType, out pData);
		}

		public unsafe bool GetPrinterData(string pValueName, out string pValue)
		{
			pValue = null;

			uint tType;
			byte[] tData;
			// Data of any other registry type counts as a failure, even when the read itself
			// succeeded.
			if (!this.GetPrinterData(pValueName, out tType, out tData) || tType != Win32.Win32.REG_SZ) return false;

			fixed (byte* x = tData)
			{
				pValue = Win32.Win32.SzToString((System.Char*)x);
			}

			return true;
		}

		public unsafe bool GetPrinterData(string pValueName, out string[] pValue)
		{
			pValue = null;

			uint tType;
			byte[] tData;
			if (!this.GetPrinterData(pValueName, out tType, out tData) || tType != Win32.Win32.REG_MULTI_SZ) return false;

			fixed (byte* x = tData)
			{
				pValue = Win32.Win32.MultiSzToString((System.Char*)x);
			}

			return true;
		}

		public unsafe bool GetPrinterData(string pValueName, out uint pValue)
		{
			pValue = 0;

			uint tType;
			byte[] tData;
			if (!this.GetPrinterData(pValueName, out tType, out tData) || tType != Win32.Win32.REG_DWORD) return false;

			fixed (byte* x = tData)
			{
				pValue = *(uint*)x;
			}

			return true;
		}

		public unsafe bool GetPrinterData(string pValueName, out ulong pValue)
		{
			pValue = 0;

			uint tType;
			byte[] tData;
			if (!this.GetPrinterData(pValueName, out tType, out tData) || tType != Win32.Win32.REG_QWORD) return false;

			fixed (byte* x = tData)
			{
				// The eight bytes are read as a signed long and cast, which keeps the same bit
				// pattern in the ulong.
				pValue = (ulong)(*(long*)x);
			}

			return true;
		}

		public bool GetPrinterDataEx(string pKeyName, string pValueName, out uint pType, out byte[] pData)
		{
			return Win32.Win32.GetPrinterDataEx(this.Handle, pKeyName, pValueName, out pType, out pData);
		}

		public unsafe bool GetPrinterDataEx(string pKeyName, string pValueName, out string pValue)
		{
			pValue = null;

			uint tType;
			byte[] tData;
			if (!this.GetPrinterDataEx(pKeyName, pValueName, out tType, out tData) || tType != Win32.Win32.REG_SZ) return false;

			fixed (byte* x = tData)
			{
				pValue = Win32.Win32.SzToString((System.Char*)x);
			}

			return true;
		}

		public unsafe bool GetPrinterDataEx(string pKeyName, string pValueName, out string[] pValue)
		{
			pValue = null;

			uint tType;
			byte[] tData;
			if (!this.GetPrinterDataEx(pKeyName, pValueName, out tType, out tData) || tType != Win32.Win32.REG_MULTI_SZ) return false;

			fixed (byte* x = tData)
			{
				pValue = Win32.Win32.MultiSzToString((System.Char*)x);
			}

			return true;
		}

		public unsafe bool GetPrinterDataEx(string pKeyName, string pValueName, out uint pValue)
		{
			pValue = 0;

			uint tType;
			byte[] tData;
			if (!this.GetPrinterDataEx(pKeyName, pValueName, out tType, out tData) || tType != Win32.Win32.REG_DWORD) return false;

			fixed (byte* x = tData)
			{
				pValue = *(uint*)x;
			}

			return true;
		}

		public unsafe bool GetPrinterDataEx(string pKeyName, string pValueName, out ulong pValue)
		{
			pValue = 0;

			uint tType;
			byte[] tData;
			if (!this.GetPrinterDataEx(pKeyName, pValueName, out tType, out tData) || tType != Win32.Win32.REG_QWORD) return false;

			fixed (byte* x = tData)
			{
				pValue = (ulong)(*(long*)x);
			}

			return true;
		}

		public bool SetPrinterData(string pValueName, uint pType, System.IntPtr pData, int pLength)
		{
			// These calls return a Win32 error code, where 0 means success; this differs from the
			// bool-returning calls above.
			return (Win32.Win32.SetPrinterData(this.Handle, pValueName, pType, pData, (uint)pLength) == 0);
		}

		public unsafe bool SetPrinterData(string pValueName, string pValue)
		{
			// A null value is written as an empty REG_SZ of zero length, not as a deletion.
			if (pValue == null) return this.SetPrinterData(pValueName, Win32.Win32.REG_SZ, System.IntPtr.Zero, 0);

			// The terminating null is appended so that the byte count, (Length + 1) * 2 for
			// UTF-16, includes it as registry strings require.
			fixed (char* x = (pValue + "\0"))
			{
				return this.SetPrinterData(pValueName, Win32.Win32.REG_SZ, (System.IntPtr)x, (pValue.Length + 1) * 2);
			}
		}

		public unsafe bool SetPrinterData(string pValueName, string[] pValue)
		{
			if (pValue == null) return this.SetPrinterData(pValueName, Win32.Win32.REG_MULTI_SZ, System.IntPtr.Zero, 0);

			var tValue = Win32.Win32.StringToMultiSzString(pValue, true);
			fixed (char* x = tValue)
			{
				// The byte count is taken from the converted multi-string, which carries its own
				// terminators, so no extra char is added here.
				return this.SetPrinterData(pValueName, Win32.Win32.REG_MULTI_SZ, (System.IntPtr)x, (tValue.Length) * 2);
			}
		}

		public unsafe bool SetPrinterData(string pValueName, uint pValue)
		{
			// The parameter's address is used directly; it stays valid because the callee is
			// synchronous.
			uint* x = &pValue;
			return this.SetPrinterData(pValueName, Win32.Win32.REG_DWORD, (System.IntPtr)x, 4);
		}

		public unsafe bool SetPrinterData(string pValueName, ulong pValue)
		{
			ulong* x = &pValue;
			return this.SetPrinterData(pValueName, Win32.Win32.REG_QWORD, (System.IntPtr)x, 8);
		}

		public bool SetPrinterDataEx(string pKeyName, string pValueName, uint pType, System.IntPtr pData, int pLength)
		{
			return (Win32.Win32.SetPrinterDataEx(this.Handle, pKeyName, pValueName, pType, pData, (uint)pLength) == 0);
		}

		public unsafe bool SetPrinterDataEx(string pKeyName, string pValueName, string pValue)
		{
			if (pValue == null) return this.SetPrinterDataEx(pKeyName, pValueName, Win32.Win32.REG_SZ, System.IntPtr.Zero, 0);

			fixed (char* x = (pValue + "\0"))
			{
				return this.SetPrinterDataEx(pKeyName, pValueName, Win32.Win32.REG_SZ, (System.IntPtr)x, (pValue.Length + 1) * 2);
			}
		}

		public unsafe bool SetPrinterDataEx(string pKeyName, string pValueName, string[] pValue)
		{
			if (pValue == null) return this.SetPrinterDataEx(pKeyName, pValueName, Win32.Win32.REG_MULTI_SZ, System.IntPtr.Zero, 0);

			var tValue = Win32.Win32.StringToMultiSzString(pValue, true);
			fixed (char* x = tValue)
			{
				return this.SetPrinterDataEx(pKeyName, pValueName, Win32.Win32.REG_MULTI_SZ, (System.IntPtr)x, tValue.Length * 2);
			}
		}

		public unsafe bool SetPrinterDataEx(string pKeyName, string pValueName, uint pValue)
		{
			uint* x = &pValue;
			return this.SetPrinterDataEx(pKeyName, pValueName, Win32.Win32.REG_DWORD, (System.IntPtr)x, 4);
		}

		public unsafe bool SetPrinterDataEx(string pKeyName, string pValueName, ulong pValue)
		{
			ulong* x = &pValue;
			return this.SetPrinterDataEx(pKeyName, pValueName, Win32.Win32.REG_QWORD, (System.IntPtr)x, 8);
		}

		public bool DeletePrinterData(string pValueName)
		{
			return (Win32.Win32.DeletePrinterData(this.Handle, pValueName) == 0);
		}

		public bool DeletePrinterDataEx(string pKeyName, string pValueName)
		{
			return (Win32.Win32.DeletePrinterDataEx(this.Handle, pKeyName, pValueName) == 0);
		}

		public static string GetDefaultQueueName()
		{
			return Win32.Win32.GetDefaultPrinter();
		}

		public static PrintQueue GetDefaultPrintQueue()
		{
			return new PrintQueue(PrintQueue.GetDefaultQueueName());
		}

		public static string[] GetPrintQueueNames()
		{
			return GetPrintQueueNames(Win32.Win32.PRINTER_ENUM_LOCAL | Win32.Win32.PRINTER_ENUM_CONNECTIONS);
		}

		public static string[] GetPrintQueueNames(uint pFlags)
		{
			return Win32.Win32.EnumPrinterNames(pFlags);
		}

		public static PrintQueue[] GetPrintQueues()
		{
			return PrintQueue.GetPrintQueues(Win32.Win32.PRINTER_ENUM_LOCAL | Win32.Win32.PRINTER_ENUM_CONNECTIONS);
		}

		public static PrintQueue[] GetPrintQueues(uint pFlags)
		{
			string[] printers = PrintQueue.GetPrintQueueNames(pFlags);
			// A null list of names is passed on as null instead of as an empty array.
			if (printers == null) return null;

			PrintQueue[] queues = new PrintQueue[printers.Length];

			// Each queue opens its own handle; one name that cannot be opened gives an invalid
			// queue and does not stop the loop.
			for (int i = 0; i < printers.Length; i++)
				queues[i] = new PrintQueue(printers[i]);

			return queues;
		}

		public static PrintQueue[] GetPrintQueues(uint pFlags, uint pDesiredAccess)
		{
			string[] printers = PrintQueue.GetPrintQueueNames(pFlags);
			if (printers == null) return null;

			PrintQueue[] queues = new PrintQueue[printers.Length];

			for (int i = 0; i < printers.Length; i++)
				queues[i] = new PrintQueue(printers[i], pDesiredAccess);

			return queues;
		}
	}
}
