/*
 * Reads the driver date of a print queue by fetching level-6 driver info on the queue's handle and
 * converting its file time to a local DateTime, or returning DateTime.MinValue when the call
 * fails.
 */
using System;
using Lorvara.Printing.Win32;

namespace Lorvara.Printing
{
	public class PrintQueueDriver
	{
		private PrintQueue mQueue;

		/// <summary>
		/// Constructs the class.
		/// </summary>
		/// <param name="pq">The queue.</param>
		public unsafe PrintQueueDriver(PrintQueue pq)
		{
			this.mQueue = pq;
		}

		/// <summary>
		/// Gets the driver date.
		/// </summary>
		/// <value>The date.</value>
		public unsafe DateTime Date
		{
			get
			{
				byte[] tData;
				if (Win32.Win32.GetPrinterDriver(this.mQueue.Handle, null, 6, out tData))
				{
					fixed (byte* x = tData)
					{
						Win32.Win32.Unpin(tData);
						Win32.Win32.DRIVER_INFO_6* pDriverInfo6 = (Win32.Win32.DRIVER_INFO_6*)x;
						// The cast to long comes before the shift, so the high half fills bits
						// 32-63 and the low half is ORed in below it.
						return DateTime.FromFileTime((long)pDriverInfo6->ftDriverDate.dwHighDateTime << 32 | pDriverInfo6->ftDriverDate.dwLowDateTime);
					}
				}

				return DateTime.MinValue;
			}
		}
	}
}
