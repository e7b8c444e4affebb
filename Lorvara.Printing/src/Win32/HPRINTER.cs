using System;
using Microsoft.Win32.SafeHandles;

namespace Lorvara.Printing.Win32
{
	/// <summary>
	/// A printer handle from OpenPrinter, closed by ClosePrinter.
	/// </summary>
	public class HPRINTER : SafeHandleZeroOrMinusOneIsInvalid
	{
		public HPRINTER() : base(true)
		{
		}

		protected override bool ReleaseHandle()
		{
			return Win32.ClosePrinter(handle);
		}

		public static explicit operator nint(HPRINTER hPrinter)
		{
			return hPrinter.DangerousGetHandle();
		}
	}
}
