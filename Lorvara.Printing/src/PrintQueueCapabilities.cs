using System.Collections.Generic;
using System.Linq;

namespace Lorvara.Printing
{
	public class PrintQueueCapabilities
	{
		private PrintQueue mQueue;

		public PrintQueueCapabilities(PrintQueue pq)
		{
			this.mQueue = pq;
		}

		/// <summary>
		/// Gets a boolean value indicating whether the printer is color-enabled.
		/// </summary>
		public bool Color
		{
			get
			{
				// A queue with no ports reports true, since Aggregate starts from true; one port
				// without color makes the whole queue false.
				return this.mQueue.Ports.Aggregate(true, (x, y) => x && y.Color);
			}
		}

		/// <summary>
		/// Gets a boolean value indicating whether the printer supports collated copies.
		/// </summary>
		public bool Collate
		{
			get
			{
				return this.mQueue.Ports.Aggregate(true, (x, y) => x && y.Collate);
			}
		}

		/// <summary>
		/// Gets a boolean value indicating whether the printer supports duplex printing.
		/// </summary>
		public bool Duplex
		{
			get
			{
				return this.mQueue.Ports.Aggregate(true, (x, y) => x && y.Duplex);
			}
		}

		/// <summary>
		/// Gets a boolean value indicating whether the printer supports stapling.
		/// </summary>
		public bool Stapling
		{
			get
			{
				return this.mQueue.Ports.Aggregate(true, (x, y) => x && y.Stapling);
			}
		}

		/// <summary>
		/// Gets the maximum number of copies allowed by the printer.
		/// </summary>
		public int Copies
		{
			get
			{
				// Min over the ports gives the tightest copy limit; Min throws
				// InvalidOperationException when there are no ports, unlike BinNames and Papers,
				// which return null.
				return this.mQueue.Ports.Min(x => x.Copies);
			}
		}

		/// <summary>
		/// Gets the bin names supported by the printer.
		/// </summary>
		public string[] BinNames
		{
			get
			{
				var ports = this.mQueue.Ports;
				if (ports == null || ports.Length == 0) return null;

				IEnumerable<string> bins = ports[0].BinNames;
				for (int i = 1; i < ports.Length; i++)
				{
					// Bin names from all ports are merged without duplicates, compared
					// case-insensitively, so "Tray 1" and "TRAY 1" appear once.
					bins = bins.Union(ports[i].BinNames, System.StringComparer.InvariantCultureIgnoreCase);
				}

				return bins.ToArray();
			}
		}

		/// <summary>
		/// Gets a list of all the support papers for this printer.
		/// </summary>
		public Paper[] Papers
		{
			get
			{
				var ports = this.mQueue.Ports;
				if (ports == null || ports.Length == 0) return null;

				IEnumerable<Paper> papers = ports[0].Papers;
				for (int i = 1; i < ports.Length; i++)
				{
					// Union uses Paper.Equals, so papers from different ports are merged by their
					// Value code alone, whatever their names or sizes.
					papers = papers.Union(ports[i].Papers);
				}

				return papers.ToArray();
			}
		}
	}
}
