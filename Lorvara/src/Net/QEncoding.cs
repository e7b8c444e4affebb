/*
 * Decodes header text that holds MIME encoded words of the form =?charset?Q-or-B?text?=, and
 * copies the plain text around them. QEncodingString keeps the raw text and decodes it on its
 * first conversion to String, then keeps the result. QEncodingCollection maps names to such
 * strings and compares keys without regard to case.
 */
using Lorvara.Collections;
using System;
using System.Text.RegularExpressions;
using System.Text;

namespace Lorvara.Net
{
	public class QEncodingCollection : GenericNameValueCollection<QEncodingString>
	{
		public QEncodingCollection()
			: base(StringComparer.InvariantCultureIgnoreCase)
		{ }
	}
	public class QEncodingString
	{
		private String mString;
		/// <summary>
		/// Once true, mString already holds decoded text, so decoding runs at most once for each
		/// instance.
		/// </summary>
		private Boolean mDecoded;

		public QEncodingString(String encodedString)
		{
			mString = encodedString;
		}
		private void EnsureDecoding()
		{
			if (!mDecoded)
			{
				mString = Decode(mString);
				mDecoded = true;
			}
		}

		public static implicit operator String(QEncodingString arg)
		{
			if (arg == null)
			{
				return null;
			}
			arg.EnsureDecoding();
			return arg.mString;
		}
		public static implicit operator QEncodingString(String arg)
		{
			if (arg == null)
			{
				return null;
			}
			return new QEncodingString(arg);
		}

		public static String Decode(String encodedString)
		{
			if (String.IsNullOrEmpty(encodedString))
			{
				return encodedString;
			}
			// Group c is the charset, e the encoding letter and v the payload; the lazy .*? makes
			// each match stop at the first "?=".
			Match match = Regex.Match(encodedString, @"=\?(?<c>.*?)\?(?<e>[qb])\?(?<v>.*?)\?=", System.Text.RegularExpressions.RegexOptions.Singleline | System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.CultureInvariant);
			if (match.Success)
			{
				Int32 position = 0;
				StringBuilder sb = new StringBuilder();
				Encoding enc;
				do
				{
					// White space between two encoded words belongs to neither and is dropped.
					var between = encodedString.Substring(position, match.Index - position);
					// Text before the first word is always kept, while text between words is kept
					// only if it has something other than white space. For example, "=?utf-8?q?a?=
					// =?utf-8?q?b?=" decodes to "ab".
					if (position == 0 || between.Trim().Length > 0)
						sb.Append(between);
					try
					{
						// An unknown charset name makes GetEncoding throw, and the catch falls
						// back to ASCII.
						enc = Encoding.GetEncoding(match.Groups["c"].Value) ?? Encoding.ASCII;
					}
					catch (Exception)
					{
						enc = Encoding.ASCII;
					}
					if (Regex.IsMatch(match.Groups["e"].Value, "b", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.CultureInvariant))
					{
						sb.Append(enc.GetString(Convert.FromBase64String(match.Groups["v"].Value)));
					}
					else
					{
						// Q text is quoted-printable in which "_" stands for a space.
						sb.Append(enc.GetString(QuotedPrintables.Decode(match.Groups["v"].Value.Replace("_", "=20"))));
                    }

					position = match.Index + match.Length;

					match = match.NextMatch();
				} while (match.Success);
				// Adds whatever follows the last encoded word.
				sb.Append(encodedString.Remove(0, position));
				return sb.ToString();
			}
			return encodedString;
		}
	}
}
