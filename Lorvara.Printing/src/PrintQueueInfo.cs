using System.Linq;

namespace Lorvara.Printing
{
	public partial class PrintQueue
	{
		/// <summary>
		/// Reads PRINTER_INFO_2 of the queue; default(T) when it cannot be read.
		/// </summary>
		private unsafe T Info2<T>(System.Func<Win32.Win32.PRINTER_INFO_2, T> selector)
		{
			byte[] tData;
			if (!this.GetPrinter(2, out tData))
				return default(T);
			fixed (byte* x = tData)
			{
				Win32.Win32.Unpin(tData);
				return selector(*(Win32.Win32.PRINTER_INFO_2*)x);
			}
		}

		/// <summary>
		/// The queue's name.
		/// </summary>
		public unsafe string Name
		{
			get { return Info2(x => Win32.Win32.SzToString(x.pPrinterName)); }
		}

		/// <summary>
		/// The PRINTER_ATTRIBUTE flags of the queue.
		/// </summary>
		public uint Attributes
		{
			get { return Info2(x => x.Attributes); }
		}

		/// <summary>
		/// Whether the queue is on this machine rather than a connection to another.
		/// </summary>
		public bool IsLocal
		{
			get { return (this.Attributes & Win32.Win32.PRINTER_ATTRIBUTE_LOCAL) != 0; }
		}

		/// <summary>
		/// The ports the queue prints to; its port names are separated by commas.
		/// </summary>
		public unsafe PrintQueuePort[] Ports
		{
			get
			{
				var names = Info2(x => Win32.Win32.SzToString(x.pPortName)) ?? "";
				return names.Split(',').Select(x => x.Trim()).Where(x => x.Length > 0).Select(x => new PrintQueuePort(this, x)).ToArray();
			}
		}
	}
}
