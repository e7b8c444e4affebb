/*
 * Holds one section of an internet message as a stream, finds where its header block ends, and
 * copies out the bytes after it. The constructor stores the stream and runs Parse, which records
 * the offset past the first blank line as HeaderLength; SaveAsRaw and ToByteArray read from that
 * offset. Static helpers turn header text into name/value pairs and read semicolon-separated
 * attributes. Dispose releases the stream and leaves Section null.
 */
using Lorvara.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Lorvara.Net
{
	public class InternetPart : IDisposable
	{
		protected InternetPart(ReadOnlySectionStream section)
		{
			Section = section;
			// Section must be assigned before Parse runs, and Parse throws when no blank line
			// exists, so no instance is created without a header end.
			Parse();
		}

		~InternetPart()
		{
			Dispose(false);
		}

		protected System.IO.Stream Section
		{
			get;
			private set;
		}

		protected int HeaderLength
		{
			get;
			private set;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			// The null check makes a second Dispose call, or the finalizer after Dispose, do
			// nothing.
			if (Section != null)
			{
				Section.Dispose();
				Section = null;
			}
		}

		public byte[] ToByteArray()
		{
			using (System.IO.MemoryStream m = new System.IO.MemoryStream())
			{
				SaveAsRaw(m);
				return m.ToArray();
			}
		}

		public void SaveAsRaw(System.IO.Stream pTarget)
		{
			Section.Position = HeaderLength;
			// A 100-byte section with HeaderLength 40 gives 60 body bytes; the int cast holds
			// because Parse rejected longer sections.
			int length = (int)Section.Length - HeaderLength;
			if (length >= 2)
			{
				// Get bytes except last 2
				Section.CopyTo(pTarget, (long)(length - 2));
				// Read possible end-of-line bytes
				byte[] bytes = Section.ReadBytes(2);
				// The last two bytes are written back unless they match CRLF from index 0, so only
				// a trailing line break is dropped.
				if (bytes.IndexOf(CRLF) != 0)
				{
					// If these were not end-of-line bytes, add them back
					pTarget.WriteBytes(bytes);
				}
			}
			else
			{
				// A body under two bytes cannot end in CRLF, so it is copied whole.
				Section.CopyTo(pTarget, (long)length);
			}
		}

		protected static bool HasHeaderAttribute(string pHeaderValue, string pAttribute)
		{
			pHeaderValue = pHeaderValue ?? "";

			string v;
			int p = 0;
			// q is true while inside double quotes, so quoted semicolons do not end a segment.
			bool q = false;
			for (int i = 0; i < pHeaderValue.Length; i++)
			{
				if (pHeaderValue[i] == ';')
				{
					if (!q)
					{
						v = pHeaderValue.Substring(p, i - p).Trim(TRIM_SPACE);
						// A segment matches when it equals the attribute or starts with it
						// followed by '=', ';' or whitespace; "filename=a" matches "filename".
						if ((Regex.IsMatch(v, "^" + Regex.Escape(pAttribute) + "[=; \t\r\n]", RegexOptions.IgnoreCase)) ||
							(String.Equals(v, pAttribute, StringComparison.InvariantCultureIgnoreCase)))
						{
							return true;
						}
						p = i + 1;
					}
				}
				else if (pHeaderValue[i] == '"')
				{
					q = !q;
				}
			}

			// The last segment has no closing semicolon and is checked here.
			if (p < pHeaderValue.Length)
			{
				v = pHeaderValue.Substring(p, pHeaderValue.Length - p).Trim(TRIM_SPACE);
				if ((Regex.IsMatch(v, "^" + Regex.Escape(pAttribute) + "[=; \t\r\n]", RegexOptions.IgnoreCase)) ||
					(String.Equals(v, pAttribute, StringComparison.InvariantCultureIgnoreCase)))
				{
					return true;
				}
			}
			return false;
		}

		protected static string ParseHeaderAttribute(string pHeaderValue, string pAttribute)
		{
			pHeaderValue = pHeaderValue ?? "";

			string v;
			int p = 0;
			bool q = false;
			for (int i = 0; i < pHeaderValue.Length; i++)
			{
				if (pHeaderValue[i] == ';')
				{
					if (!q)
					{
						v = pHeaderValue.Substring(p, i - p).Trim(TRIM_SPACE);
						if (v.StartsWith(pAttribute + "=", StringComparison.InvariantCultureIgnoreCase))
						{
							// The text after "name=" is returned with its quotes and blanks
							// trimmed, so name="a b" gives a b; null means no segment matched.
							return v.Remove(0, pAttribute.Length + 1).Trim(TRIM_VALUE);
						}
						p = i + 1;
					}
				}
				else if (pHeaderValue[i] == '"')
				{
					q = !q;
				}
			}

			if (p < pHeaderValue.Length)
			{
				v = pHeaderValue.Substring(p, pHeaderValue.Length - p).Trim(TRIM_SPACE);
				if (v.StartsWith(pAttribute + "=", StringComparison.InvariantCultureIgnoreCase))
				{
					return v.Remove(0, pAttribute.Length + 1).Trim(TRIM_VALUE);
				}
			}
			return null;
		}

		public static void ParseHeaders(QEncodingCollection pHeaders, StringBuilder pData)
		{
			// continuing lines
			_ = pData.Replace("\r\n ", " ");
			// A line break followed by a space or tab joins that line to the one above, so each
			// header sits on one line before matching.
			_ = pData.Replace("\r\n\t", "\t");

			// Each line holding a colon gives a name before the first colon and a value from the
			// rest of the line; lines without a colon are skipped.
			var matches = Regex.Matches(pData.ToString(), "^([^:\r\n]+):([^\r\n]*)",
				RegexOptions.CultureInvariant | RegexOptions.IgnoreCase | RegexOptions.Multiline);

			foreach (Match match in matches)
				if (match.Success)
					pHeaders.Add(match.Groups[1].Value.Trim(TRIM_SPACE), (QEncodingString)match.Groups[2].Value.Trim(TRIM_SPACE));
		}

		private void Parse()
		{
			if (Section.Length > Int32.MaxValue)
			{
				throw new NotSupportedException("Sections of more than 2 GB are not supported.");
			}
			Section.Position = 0;
			SearchStream search = new SearchStream(Section);
			if (!search.Find(DOUBLECRLF))
			{
				throw new Exception("Failed to parse headers. Headers not found.");
			}
			// The terminator's length is added to the position Find reports, and SaveAsRaw starts
			// reading the body at this offset.
			HeaderLength = search.Position + DOUBLECRLF.Length;
		}

		protected static readonly byte[] CRLF = new byte[] { 13, 10 };
		protected static readonly byte[] DOUBLECRLF = new byte[] { 13, 10, 13, 10 };
		protected static readonly char[] TRIM_VALUE = new char[] { '"', ' ', '\t' };
		protected static readonly char[] TRIM_SPACE = new char[] { ' ', '\t' };
	}
}
