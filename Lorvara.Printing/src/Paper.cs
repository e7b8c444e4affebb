using System;
using System.Linq;
using System.Globalization;
using System.Collections.Generic;

namespace Lorvara.Printing
{
	/// <summary>
	/// Represents the OEMDM_PAPER variable supported by printer drivers
	/// that can be used by the Talvetor Driver framework.
	/// </summary>
	[Serializable]
	public class Paper
	{
		public const int INCH_IN_TENTHS_MILLIMETER = 254;

		/// <summary>
		/// Converts a tenths of a millimeter value to inch.
		/// </summary>
		/// <returns>The inch value.</returns>
		/// <param name="value">Tenths of a millimeter.</param>
		public static double TenthsMillimeterToInch(int value)
		{
			// 254 tenths of a millimeter make one inch, so 2100 (A4 width) gives about 8.27 in.
			return (double)value / INCH_IN_TENTHS_MILLIMETER;
		}

		/// <summary>
		/// Gets the standard set of known papers supported by printer drivers.
		/// </summary>
		public static Paper[] StandardPapers { get; private set; }

		/// <summary>
		/// Gets the standard set of known portrait papers supported by printer drivers.
		/// </summary>
		public static Paper[] StandardPortraitPapers { get; private set; }

		/// <summary>
		/// Gets the standard set of known landscape papers supported by printer drivers.
		/// </summary>
		public static Paper[] StandardLandscapePapers { get; private set; }

		static Paper()
		{
			// https://docs.microsoft.com/en-us/windows-hardware/drivers/ddi/prntfont/ns-prntfont-_devmode_n

			// Note: Do not reorder papers since the order gives us slightly better results when using 'FindMostMatching'.

			StandardPortraitPapers = new Paper[]
			{
				new Paper("Letter", 1, 2159f, 2794f),
				new Paper("Letter Small", 2, 2159f, 2794f),
				new Paper("Tabloid", 3, 2794, 4318),
				new Paper("Ledger", 4, 4318, 2794),
				new Paper("Legal", 5, 2159f, 3556f),
				new Paper("Statement", 6, 1397f, 2159f),
				new Paper("Executive", 7, 1841.5f, 2667f),
				new Paper("A3", 8, 2970, 4200),
				new Paper("A4", 9, 2100, 2970),
				new Paper("A4 Small", 10, 2100, 2970),
				new Paper("A5", 11, 1480, 2100),
				new Paper("B4 (JIS)", 12, 2500, 3540),
				new Paper("B5 (JIS)", 13, 1820, 2570),
				new Paper("Folio", 14, 2159f, 3302f),
				new Paper("Quarto", 15, 2150, 2750),
				new Paper("10x14", 16, 2540, 3556),
				new Paper("11x17", 17, 2794, 4318),
				new Paper("Note", 18, 2159f, 2794f),
				new Paper("Envelope #9", 19, 984.25f, 2254.25f),
				new Paper("Envelope #10", 20, 1047.75f, 2413f),
				new Paper("Envelope #11", 21, 1143f, 2635.25f),
				new Paper("Envelope #12", 22, 1206.5f, 2794f),
				new Paper("Envelope #14", 23, 1270f, 2921f),
				new Paper("C size sheet", 24, 4318, 5588),
				new Paper("D size sheet", 25, 5588, 8636),
				new Paper("E size sheet", 26, 8636, 11176),
				new Paper("Envelope DL", 27, 1100, 2200),
				new Paper("Envelope C5", 28, 1620, 2290),
				new Paper("Envelope C3", 29, 3240, 4580),
				new Paper("Envelope C4", 30, 2290, 3240),
				new Paper("Envelope C6", 31, 1140, 1620),
				new Paper("Envelope C65", 32, 1140, 2290),
				new Paper("Envelope B4", 33, 2500, 3530),
				new Paper("Envelope B5", 34, 1760, 2500),
				new Paper("Envelope B6", 35, 1760, 1250),
				new Paper("Envelope", 36, 1100, 2300),
				new Paper("Envelope Monarch", 37, 984.25f, 1905f),
				new Paper("6 3/4 Envelope", 38, 920.75f, 1651f),
				new Paper("US Std Fanfold", 39, 3778.25f, 2794f),
				new Paper("German Std Fanfold", 40, 2159f, 3048f),
				new Paper("German Legal Fanfold", 41, 2159f, 3302f),
				new Paper("B4 (ISO)", 42, 2500, 3530),
				new Paper("Japanese Postcard", 43, 1000, 1480),
				new Paper("9 x 11", 44, 2286, 2794),
				new Paper("10 x 11", 45, 2540, 2794),
				new Paper("15 x 11", 46, 3810, 2794),
				new Paper("Envelope Invite", 47, 2200, 2200),
				new Paper("Letter Extra", 50, 2413f, 3048f),
				new Paper("Legal Extra", 51, 2413f, 3810f),
				new Paper("Tabloid Extra", 52, 2969.26f, 4572f),
				new Paper("A4 Extra", 53, 2354.58f, 3223.26f),
				new Paper("Letter Transverse", 54, 2159f, 2794f),
				new Paper("A4 Transverse", 55, 2100, 2970),
				new Paper("Letter Extra Transverse", 56, 2413f, 3048f),
				new Paper("SuperA/SuperA/A4", 57, 2270, 3560),
				new Paper("SuperB/SuperB/A3", 58, 3050, 4870),
				new Paper("Letter Plus", 59, 2159f, 3223.26f),
				new Paper("A4 Plus", 60, 2100, 3300),
				new Paper("A5 Transverse", 61, 1480, 2100),
				new Paper("B5 (JIS) Transverse", 62, 1820, 2570),
				new Paper("A3 Extra", 63, 3220, 4450),
				new Paper("A5 Extra", 64, 1740, 2350),
				new Paper("B5 (ISO) Extra", 65, 2010, 2760),
				new Paper("A2", 66, 4200, 5940),
				new Paper("A3 Transverse", 67, 2970, 4200),
				new Paper("A3 Extra Transverse", 68, 3220, 4450),
				new Paper("Japanese Double Postcard", 69, 2000, 1480),
				new Paper("A6", 70, 1050, 1480),
				new Paper("Japanese Envelope Kaku #2", 71, 2400, 3320),
				new Paper("Japanese Envelope Kaku #3", 72, 2160, 2770),
				new Paper("Japanese Envelope Chou #3", 73, 1200, 2350),
				new Paper("Japanese Envelope Chou #4", 74, 900, 2050),
				new Paper("B6 (JIS)", 88, 1280, 1820),
				new Paper("12 x 11", 90, 3048, 2794),
				new Paper("Japanese Envelope You #4", 91, 2350, 1050),
				new Paper("PRC 16K", 93, 1460, 2150),
				new Paper("PRC 32K", 94, 970, 1510),
				new Paper("PRC 32K(Big)", 95, 970, 1510),
				new Paper("PRC Envelope #1", 96, 1020, 1650),
				new Paper("PRC Envelope #2", 97, 1020, 1760),
				new Paper("PRC Envelope #3", 98, 1250, 1760),
				new Paper("PRC Envelope #4", 99, 1100, 2080),
				new Paper("PRC Envelope #5", 100, 1100, 2200),
				new Paper("PRC Envelope #6", 101, 1200, 2300),
				new Paper("PRC Envelope #7", 102, 1600, 2300),
				new Paper("PRC Envelope #8", 103, 1200, 3090),
				new Paper("PRC Envelope #9", 104, 2290, 3240),
				new Paper("PRC Envelope #10", 105, 3240, 4580)
			};

			StandardLandscapePapers = new Paper[]
			{
				new Paper("Letter Rotated", 75, 2794f, 2159f),
				new Paper("A3 Rotated", 76, 4200, 2970),
				new Paper("A4 Rotated", 77, 2970, 2100),
				new Paper("A5 Rotated", 78, 2100, 1480),
				new Paper("B4 (JIS) Rotated", 79, 3640, 2570),
				new Paper("B5 (JIS) Rotated", 80, 2570, 1820),
				new Paper("Japanese Postcard Rotated", 81, 1480, 1000),
				new Paper("Double Japanese Postcard Rotated", 82, 1480, 2000),
				new Paper("A6 Rotated", 83, 1480, 1050),
				new Paper("Japanese Envelope Kaku #2 Rotated", 84, 3320, 2400),
				new Paper("Japanese Envelope Kaku #3 Rotated", 85, 2770, 2160),
				new Paper("Japanese Envelope Chou #3 Rotated", 86, 2350, 1200),
				new Paper("Japanese Envelope Chou #4 Rotated", 87, 2050, 900),
				new Paper("B6 (JIS) Rotated", 89, 1820, 1280),
				new Paper("Japanese Envelope You #4 Rotated", 92, 1050, 2350),
				new Paper("PRC 16K Rotated", 106, 2150, 1460),
				new Paper("PRC 32K Rotated", 107, 1510, 970),
				new Paper("PRC 32K(Big) Rotated", 108, 1510, 970),
				new Paper("PRC Envelope #1 Rotated", 109, 1650, 1020),
				new Paper("PRC Envelope #2 Rotated", 110, 1760, 1020),
				new Paper("PRC Envelope #3 Rotated", 111, 1760, 1250),
				new Paper("PRC Envelope #4 Rotated", 112, 2080, 1100),
				new Paper("PRC Envelope #5 Rotated", 113, 2200, 1100),
				new Paper("PRC Envelope #6 Rotated", 114, 2300, 1200),
				new Paper("PRC Envelope #7 Rotated", 115, 2300, 1600),
				new Paper("PRC Envelope #8 Rotated", 116, 3090, 1200),
				new Paper("PRC Envelope #9 Rotated", 117, 3240, 2290),
				new Paper("PRC Envelope #10 Rotated", 118, 4580, 3240)
			};

			// Portrait papers come first, so searches over StandardPapers prefer a portrait entry
			// over its rotated twin when scores tie.
			StandardPapers = StandardPortraitPapers.Concat(StandardLandscapePapers).ToArray();
		}

		/// <summary>
		/// Returns the paper with the specified value.
		/// </summary>
		/// <param name="pPaper">The paper to retrieve.</param>
		public static Paper GetPaper(short pPaper)
		{
			// Returns null when no standard paper has this code.
			return StandardPapers.FirstOrDefault(x => x.Value == pPaper);
		}

		/// <summary>
		/// Finds a the paper with the exact same size (within a margin of 0.01 inch).
		/// </summary>
		/// <returns>The exact paper or null.</returns>
		/// <param name="pSideA">Side a.</param>
		/// <param name="pSideB">Side b.</param>
		/// <param name="pPapersToMap">A set of papers to search through.</param>
		public static Paper FindExact(double pSideA, double pSideB, IEnumerable<Paper> pPapersToMap)
		{
			// Either side may match width or height, so a sheet is found whether it is given
			// upright or rotated. The first match in list order is returned.
			return pPapersToMap.FirstOrDefault(x => (Math.Abs(pSideA - x.WidthInInch) < 0.01 && Math.Abs(pSideB - x.HeightInInch) < 0.01) || (Math.Abs(pSideA - x.HeightInInch) < 0.01 && Math.Abs(pSideB - x.WidthInInch) < 0.01));
		}
		
		/// <summary>
		/// Finds the most matching paper for a certain paper format.
		/// </summary>
		/// <returns>The most mathching paper or null.</returns>
		/// <param name="pSideA">Side a.</param>
		/// <param name="pSideB">Side b.</param>
		/// <param name="pPapersToMap">A set of papers to search through.</param>
		public static Paper FindMostMatching(double pSideA, double pSideB, IEnumerable<Paper> pPapersToMap)
		{
			// Atan2(A, B) describes the aspect ratio independently of size; for A4 (8.27 x 11.69
			// in) it is about 0.615 rad.
			var aInRadians = Math.Atan2(pSideA, pSideB);
			// The diagonal measures overall size; for A4 it is about 14.32 in.
			var aSize = Math.Sqrt(Math.Pow(pSideA, 2) + Math.Pow(pSideB, 2));

			// Lower score is better: the angle gap to the nearer of the upright or rotated paper,
			// relative to the input angle, plus the diagonal gap relative to the input diagonal.
			// OrderBy is stable, so on equal scores the paper listed first wins, which is why the
			// list order matters.
			return pPapersToMap.OrderBy(x => Math.Min(Math.Abs(x.Atan - aInRadians), Math.Abs(x.AtanRotate - aInRadians)) / aInRadians + Math.Abs(Math.Sqrt(Math.Pow(x.WidthInInch, 2) + Math.Pow(x.HeightInInch, 2)) - aSize) / aSize).FirstOrDefault();
		}

		// As defined by http://msdn.microsoft.com/en-us/library/windows/hardware/ff728840%28v=vs.85%29.aspx

		/// <summary>
		/// Gets the name of the paper.
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// Gets the value of the paper.
		/// </summary>
		public short Value { get; private set; }

		/// <summary>
		/// Gets the width of the paper in tenths of a millimeter.
		/// </summary>
		public int Width { get; private set; }

		/// <summary>
		/// Gets the height of the paper in tenths of a millimeter.
		/// </summary>
		public int Height { get; private set; }

		/// <summary>
		/// Gets the width of the paper in inches.
		/// </summary>
		public double WidthInInch { get; private set; }

		/// <summary>
		/// Gets the height of the paper in inches.
		/// </summary>
		public double HeightInInch { get; private set; }

		public double Atan { get; private set; }

		public double AtanRotate { get; private set; }

		/// <summary>
		/// Fractional tenths are truncated toward zero, so 1841.5 becomes 1841 and 984.25 becomes
		/// 984.
		/// </summary>
		public Paper(string pName, short pValue, float wTenthsMillimeter, float hTenthsMillimeter)
			: this(pName, pValue, (int)wTenthsMillimeter, (int)hTenthsMillimeter)
		{ }

		public Paper(string pName, short pValue, int wTenthsMillimeter, int hTenthsMillimeter)
		{
			Name = pName;
			Value = pValue;
			Width = wTenthsMillimeter;
			Height = hTenthsMillimeter;
			WidthInInch = TenthsMillimeterToInch(wTenthsMillimeter);
			HeightInInch = TenthsMillimeterToInch(hTenthsMillimeter);
			// Atan and AtanRotate store the angle for both orientations so that FindMostMatching
			// can compare a sheet in either orientation without recomputing them.
			Atan = Math.Atan2(Width, Height);
			AtanRotate = Math.Atan2(Height, Width);
		}

		/// <summary>
		/// Equality and the hash code depend only on Value, so two papers with the same code are
		/// equal even when their names or sizes differ.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null || !(obj is Paper)) return false;

			return ((Paper)obj).Value == this.Value;
		}

		public override int GetHashCode()
		{
			return Value.GetHashCode();
		}

		public override string ToString()
		{
			return "[Name=" + Name + ", Value=" + Value + ", Width=" + Width.ToString(CultureInfo.InvariantCulture) + ", Height=" + Height.ToString(CultureInfo.InvariantCulture) + "]";
		}
	}
}
