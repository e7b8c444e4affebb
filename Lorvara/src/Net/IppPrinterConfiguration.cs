/*
 * Per-printer settings that Ipp.GeneratePrinterAttributes reads when it fills a printer-attributes
 * reply.
 */
using System;

namespace Lorvara.Net
{
	public class IppPrinterConfiguration
	{
		public DateTime Started
		{
			get;
			set;
		}

		public Uri IconUri
		{
			get;
			set;
		}

		public Uri PrinterUri
		{
			get;
			set;
		}

		/// <summary>
		/// Reported clamped to the range 1 to 9999.
		/// </summary>
		public int MaxCopies
		{
			get;
			set;
		}

		public string DefaultPaperSize
		{
			get;
			set;
		}

		public string[] SupportedPaperSizes
		{
			get;
			set;
		}

		public string Name
		{
			get;
			set;
		}

		public string Info
		{
			get;
			set;
		}

		public string Location
		{
			get;
			set;
		}

		public string MakeAndModel
		{
			get;
			set;
		}

		public Uri PrinterMoreInfo
		{
			get;
			set;
		}
	}
}
