/*
 * Turns quoted-printable text into bytes. Soft line breaks are removed first. Then each =XX hex
 * escape becomes one byte, and the text between escapes is turned into bytes with the given
 * encoding, which defaults to ASCII. Both public overloads fill a list through Convert and return
 * it as an array.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Text;

namespace Lorvara.Net
{
	public static class QuotedPrintables
	{
		public static Byte[] Decode(String encodedString)
		{
			return Decode(encodedString, Encoding.ASCII);
		}
		public static Byte[] Decode(String encodedString, Encoding pEncoding)
		{
			List<Byte> cache = new List<Byte>();
			Convert(encodedString, pEncoding, ref cache);
			return cache.ToArray();
		}

		private static void Convert(String pQuotedPrintable, ref List<Byte> cache)
		{
			Convert(pQuotedPrintable, Encoding.ASCII, ref cache);
		}
		private static void Convert(String pQuotedPrintable, Encoding pEncoding, ref List<Byte> cache)
		{
			// An "=" followed by optional tabs or spaces and then CRLF is a soft line break and
			// joins the two lines; a bare LF is not matched.
			pQuotedPrintable = Regex.Replace(pQuotedPrintable,
				"=[\t ]*\r\n",
				"",
				RegexOptions.Singleline | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant
			);
			// Matches escapes like "=3D" or "=3d"; an "=" without two hex digits after it stays as
			// literal text.
			MatchCollection mc = Regex.Matches(pQuotedPrintable,
				"=([0-9a-f]{2})",
				RegexOptions.IgnoreCase | RegexOptions.CultureInvariant
			);
			Int32 idx = 0;
			for (Int32 i = 0; i < mc.Count; i++)
			{
				cache.AddRange(pEncoding.GetBytes(pQuotedPrintable.Substring(idx, mc[i].Index - idx)));
				// For example, "3D" parses to the single byte 0x3D.
				cache.Add(Byte.Parse(mc[i].Groups[1].Value, System.Globalization.NumberStyles.HexNumber));
				idx = mc[i].Index + mc[i].Length;
			}
			if (idx < pQuotedPrintable.Length)
			{
				cache.AddRange(pEncoding.GetBytes(pQuotedPrintable.Substring(idx, pQuotedPrintable.Length - idx)));
			}
		}
	}
}
