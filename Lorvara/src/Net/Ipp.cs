/*
 * Models one IPP message: an eight-byte header (version, operation-or-status code, request id)
 * followed by the attributes held by the base IppCollection. Typed getters read operation
 * attributes by name through IppProperty wrappers. Three derived flags are cached until UpdateItem
 * clears them. ReadFrom and WriteTo move the header in network byte order and hand the attributes
 * to the base class. The members fit a request/reply flow: read a request, check it with Validate,
 * build a reply with CreateResponse, fill it with GeneratePrinterAttributes and then
 * EnsureUnsupportedAttributes, and write it with WriteTo; EnsureInputStream unwraps document data
 * that follows.
 */
using System;
using System.IO;
using System.Linq;

namespace Lorvara.Net
{
    public class Ipp : IppCollection
    {
		/// <summary>
		/// Each field wraps one attribute of this message by its IPP name and is bound in the
		/// constructor. The public getters rely on the wrapper converting to the plain value, or to
		/// an array for RequestedAttributes and JobIds.
		/// </summary>
		private IppProperty<string> mPrinterUri;
		private IppProperty<string> mCompression;
		private IppProperty<string> mDocumentFormat;
		private IppProperty<string> mRequestedAttributes;
		private IppProperty<string> mRequestingUsername;
		private IppProperty<string> mJobName;
		private IppProperty<int> mJobIds;
		private IppProperty<int> mCopies;
		private IppProperty<string> mSides;
		private IppProperty<string> mMultipleDocumentHandling;
		/// <summary>
		/// Flags derived from the attributes above. Each is created on first read and reset to null
		/// by UpdateItem, so it is derived again from current values.
		/// </summary>
		private LoadOnceProperty<bool> mIsPdfDocument;
		private LoadOnceProperty<bool> mCollate;
		private LoadOnceProperty<bool> mDuplex;

		#region Construct

		/// <summary>
		/// Converters handed to each IppProperty to turn a stored attribute value into the property
		/// type. The invariant culture keeps the result independent of the machine's locale.
		/// </summary>
		static string ConvertString(object obj)
		{
			return Convert.ToString(obj, System.Globalization.CultureInfo.InvariantCulture);
		}

		static int ConvertInt32(object obj)
		{
			return Convert.ToInt32(obj, System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Protected, so code outside the class hierarchy gets instances from Create,
		/// CreateWithLanguage or ReadFrom. Each wrapper is bound to its attribute name here; the
		/// derived flags stay null until first read.
		/// </summary>
		protected Ipp()
		{
			mPrinterUri = new IppProperty<string>(this, "printer-uri", ConvertString);
			mCompression = new IppProperty<string>(this, "compression", ConvertString);
			mDocumentFormat = new IppProperty<string>(this, "document-format", ConvertString);
			mRequestedAttributes = new IppProperty<string>(this, "requested-attributes", ConvertString);
			mRequestingUsername = new IppProperty<string>(this, "requesting-user-name", ConvertString);
			mJobName = new IppProperty<string>(this, "job-name", ConvertString);
			// The wrapper for job-id is exposed through the int[] property JobIds.
			mJobIds = new IppProperty<int>(this, "job-id", ConvertInt32);
			mCopies = new IppProperty<int>(this, "copies", ConvertInt32);
			mSides = new IppProperty<string>(this, "sides", ConvertString);
			mMultipleDocumentHandling = new IppProperty<string>(this, "multiple-document-handling", ConvertString);
		}

		#endregion

		#region Operational Attributes

		/// <summary>
		/// Sent as two single bytes, so only components from 0 to 255 survive a round trip through
		/// WriteTo and ReadFrom.
		/// </summary>
		public Version Version
		{
			get;
			set;
		}

		/// <summary>
		/// Holds the operation code in a request and the status code in a reply. Both use the same
		/// 16-bit header slot, so Create and CreateResponse fill this one field.
		/// </summary>
		public short OpStatus
		{
			get;
			set;
		}

		/// <summary>
		/// CreateResponse copies this into the reply so the reply can be paired with its request.
		/// Validate rejects zero and negative values.
		/// </summary>
		public int RequestId
		{
			get;
			set;
		}

		public string PrinterUri
		{
			get
			{
				return mPrinterUri;
			}
		}

		public string Compression
		{
			get
			{
				return mCompression;
			}
		}

		public string DocumentFormat
		{
			get
			{
				return mDocumentFormat;
			}
		}

		/// <summary>
		/// Returns the array form of the wrapped attribute. NeedAttribute treats a null array as
		/// every attribute wanted, and EnsureUnsupportedAttributes then reports nothing.
		/// </summary>
		public string []RequestedAttributes
		{
			get
			{
				return mRequestedAttributes;
			}
		}

		public string RequestingUsername
		{
			get
			{
				return mRequestingUsername;
			}
		}

		public string JobName
		{
			get
			{
				return mJobName;
			}
		}

		public int[] JobIds
		{
			get
			{
				return mJobIds;
			}
		}

		public int Copies
		{
			get
			{
				return mCopies;
			}
		}

		public string Sides
		{
			get
			{
				return mSides;
			}
		}

		public string MultipleDocumentHandling
		{
			get
			{
				return mMultipleDocumentHandling;
			}
		}

		/// <summary>
		/// True when no document-format was sent or it equals application/pdf, ignoring case:
		/// "APPLICATION/PDF" gives true and "image/jpeg" gives false. The result stays cached until
		/// UpdateItem.
		/// </summary>
		public bool IsPdfDocument
		{
			get
			{
				return mIsPdfDocument ?? (mIsPdfDocument = new LoadOnceProperty<bool>(string.IsNullOrEmpty(DocumentFormat) || IsDocumentFormat("application/pdf")));
			}
		}

		/// <summary>
		/// True unless multiple-document-handling is separate-documents-uncollated-copies. A
		/// missing value and separate-documents-collated-copies both give true.
		/// </summary>
		public bool Collate
		{
			get
			{
				return mCollate ?? (mCollate = new LoadOnceProperty<bool>(string.IsNullOrEmpty(MultipleDocumentHandling) || IsMultipleDocumentHandling("separate-documents-uncollated-copies") == false));
			}
		}

		/// <summary>
		/// True only for two-sided-long-edge. One-sided, a missing value and two-sided-short-edge
		/// all give false.
		/// </summary>
		public bool Duplex
		{
			get
			{
				return mDuplex ?? (mDuplex = new LoadOnceProperty<bool>(string.IsNullOrEmpty(Sides) == false && IsSides("two-sided-long-edge")));
			}
		}

		#endregion

		/// <summary>
		/// Runs the base update first, then invalidates every wrapper and drops the three cached
		/// flags. The next getter read then reflects the changed attributes rather than values
		/// derived before the change.
		/// </summary>
		protected override void UpdateItem()
		{
			base.UpdateItem();

			mPrinterUri.Invalidate();
			mCompression.Invalidate();
			mDocumentFormat.Invalidate();
			mRequestedAttributes.Invalidate();
			mRequestingUsername.Invalidate();
			mJobName.Invalidate();
			mJobIds.Invalidate();
			mCopies.Invalidate();
			mSides.Invalidate();
			mMultipleDocumentHandling.Invalidate();
			mIsPdfDocument = null;
			mCollate = null;
			mDuplex = null;
		}

		/// <summary>
		/// These comparisons ignore case and back the cached flags above.
		/// </summary>
		public bool IsDocumentFormat(string format)
		{
			return string.Equals(DocumentFormat, format, StringComparison.InvariantCultureIgnoreCase);
		}

		public bool IsSides(string sides)
		{
			return string.Equals(Sides, sides, StringComparison.InvariantCultureIgnoreCase);
		}

		public bool IsMultipleDocumentHandling(string handling)
		{
			return string.Equals(MultipleDocumentHandling, handling, StringComparison.InvariantCultureIgnoreCase);
		}

		/// <summary>
		/// A null list, or one holding the keyword "all", means every attribute is wanted. Matching
		/// ignores case.
		/// </summary>
		public static bool NeedAttribute(string[] attributes, string attribute)
		{
			return attributes == null || attributes.Contains("all", StringComparer.InvariantCultureIgnoreCase) || attributes.Contains(attribute, StringComparer.InvariantCultureIgnoreCase);
		}

		/// <summary>
		/// Reads the header in field order. Initializer expressions run top to bottom and arguments
		/// run left to right, so major comes before minor and status before request id. At end of
		/// stream ReadByte returns -1, which the Version constructor rejects with an exception. The
		/// filled instance then goes to the generic ReadFrom with the same stream, now positioned
		/// just past the eight header bytes.
		/// </summary>
		public static Ipp ReadFrom(Stream strm)
		{
			return ReadFrom<Ipp>(strm, new Ipp()
			{
				Version = new Version(strm.ReadByte(), strm.ReadByte()),
				OpStatus = strm.ReadInt16().NetworkByteOrder(),
				RequestId = strm.ReadInt32().NetworkByteOrder(),
			});
		}

		/// <summary>
		/// Mirrors the ReadFrom layout. An unset Version is written as 1.0. The byte cast keeps
		/// only the low byte of a component, so a minor version of 256 is sent as 0.
		/// </summary>
		public void WriteTo(Stream strm)
		{
			strm.WriteByte((byte)(Version?.Major ?? 1));
			strm.WriteByte((byte)(Version?.Minor ?? 0));
			strm.WriteInt16(OpStatus.NetworkByteOrder());
			strm.WriteInt32(RequestId.NetworkByteOrder());
			base.WriteTo(strm, true);
		}

		/// <summary>
		/// Checks run in a fixed order, and status is set before each group of checks. A failing
		/// return therefore carries the code for the first broken rule: the version first, then
		/// request id, attribute order and printer-uri. Only a message that passes every check
		/// leaves IPP_STATUS_OK.
		/// </summary>
		public bool Validate(out short status)
		{
			status = (short)IppStatus.IPP_STATUS_ERROR_VERSION_NOT_SUPPORTED;

			// An unset version is also rejected; .NET Framework's operator throws on null.
			if (Version == null || Version < new Version(1, 0))
			{
				return false;
			}

			status = (short)IppStatus.IPP_STATUS_ERROR_BAD_REQUEST;

			if (RequestId <= 0)
			{
				return false;
			}

			// The first attribute must carry the charset value tag and the second the language
			// value tag, both in the operation group; their names are not checked. Each Count test
			// comes first, so the indexer is never reached on a message that is too short.
			if (Count < 1 || this[0].GroupTag != IppTag.IPP_TAG_OPERATION || this[0].ValueTag != IppTag.IPP_TAG_CHARSET)
			{
				return false;
			}

			if (Count < 2 || this[1].GroupTag != IppTag.IPP_TAG_OPERATION || this[1].ValueTag != IppTag.IPP_TAG_LANGUAGE)
			{
				return false;
			}

			// An absent or empty printer-uri fails with the bad-request status already set.
			if (string.IsNullOrEmpty(PrinterUri))
			{
				return false;
			}

			status = (short)IppStatus.IPP_STATUS_OK;

			return true;
		}

		/// <summary>
		/// Reads OpStatus as a status code, so the test is meaningful on a reply. Both ends of the
		/// range count as OK.
		/// </summary>
		public bool IsOkStatus()
		{
			return OpStatus >= (int)IppStatus.IPP_STATUS_OK && OpStatus <= (int)IppStatus.IPP_STATUS_OK_CONFLICTING;
		}

		public static Ipp Create(Version version, IppOperation operation, int requestId = 1)
		{
			return Create(version, (short)operation, requestId);
		}

		/// <summary>
		/// The operation code goes into OpStatus. This overload adds no attributes itself, so its
		/// result fails Validate until a charset and a language attribute occupy the first two
		/// positions.
		/// </summary>
		public static Ipp Create(Version version, short operation, int requestId = 1)
		{
			return new Ipp()
			{
				Version = version,
				OpStatus = operation,
				RequestId = requestId,
			};
		}

		public static Ipp CreateWithLanguage(Version version, IppOperation operation, int requestId = 1, string charset = "utf-8", string language = "en")
		{
			return CreateWithLanguage(version, (short)operation, requestId, charset, language);
		}

		/// <summary>
		/// Adds attributes-charset and then attributes-natural-language, the order Validate expects
		/// at the start of a message.
		/// </summary>
		public static Ipp CreateWithLanguage(Version version, short operation, int requestId = 1, string charset = "utf-8", string language = "en")
		{
			var ipp = Create(version, operation, requestId);

			ipp.Add("attributes-charset", IppTag.IPP_TAG_OPERATION, IppTag.IPP_TAG_CHARSET, charset);
			ipp.Add("attributes-natural-language", IppTag.IPP_TAG_OPERATION, IppTag.IPP_TAG_LANGUAGE, language);

			return ipp;
		}

		public Ipp CreateResponse(IppStatus status)
		{
			return CreateResponse((short)status);
		}

		/// <summary>
		/// Copies Version and RequestId from this request, and the status takes the OpStatus slot.
		/// Charset and language attributes are not added here.
		/// </summary>
		public Ipp CreateResponse(short status)
		{
			return Create(Version, status, RequestId);
		}

		/// <summary>
		/// With a null list, or the keyword "all", every attribute is written; otherwise only the
		/// names requested.
		/// </summary>
		public void GeneratePrinterAttributes(string []requestesAttributes, IppPrinterConfiguration printer)
		{
			// Each passing check appends one attribute, so the reply lists them in this order.
			// Values not read from printer are constants.
			if (NeedAttribute(requestesAttributes, "printer-icons"))
				Add("printer-icons", IppTag.IPP_TAG_PRINTER, IppTag.IPP_TAG_URI, printer.IconUri);
			if (NeedAttribute(requestesAttributes, "device-uri"))
				Add("device-uri", IppTag.IPP_TAG_PRINTER, IppTag.IPP_TAG_URI, printer.PrinterUri);
			if (NeedAttribute(requestesAttributes, "printer-uri-supported"))
				Add("printer-uri-supported", IppTag.IPP_TAG_PRINTER, IppTag.IPP_TAG_URI, printer.PrinterUri);
			if (NeedAttribute(requestesAttributes, "uri-authentication-supported"))
				Add("uri-authentication-supported", IppTag.IPP_TAG_PRINTER, IppTag.IPP_TAG_KEYWORD, "basic");
			if (NeedAttribute(requestesAttributes, "uri-security-supported"))
				Add("uri-security-supported", IppTag.IPP_TAG_PRINTER, IppTag.IPP_TAG_KEYWORD, "tls");
			if (NeedAttribute(requestesAttributes, "charset-configured"))
				Add("charset-configured", IppTag.IPP_TAG_PRINTER, IppTag.IPP_TAG_CHARSET, "utf-8");
			if (NeedAttribute(requestesAttributes, "charset-supported"))
				Add("charset-supported", IppTag.IPP_TAG_PRINTER, IppTag.IPP_TAG_CHARSET, "utf-8");
			if (NeedAttribute(requestesAttributes, "operations-supported"))
				Add("operations-supported", IppTag.IPP_TAG_PRINTER, IppTag.IPP_TAG_ENUM, new IppOperation[] {
					IppOperation.IPP_OP_GET_PRINTER_ATTRIBUTES,
					IppOperation.IPP_OP_PRINT_JOB,
					IppOperation.IPP_OP_VALIDATE_JOB,
					IppOperation.IPP_OP_CANCEL_JOB,
					IppOperation.IPP_OP_GET_JOBS,
					IppOperation.IPP_OP_GET_JOB_ATTRIBUTES
				});
			if (NeedAttribute(requestesAttributes, "compression-supported"))
				Add("compression-supported", IppTag.IPP_TAG_PRINTER, IppTag.IPP_TAG_KEYWORD, new string[] { "none", "gzip" });
			if (NeedAttribute(requestesAttributes, "natural-language-configured"))
				Add("natural-language-configured", IppTag.IPP_TAG_PRINTER, IppTag.IPP_TAG_LANGUAGE, "en");
			if (NeedAttribute(requestesAttributes, "generated-natural-language-supported"))
				Add("generated-natural-language-supported", IppTag.IPP_TAG_PRINTER, IppTag.IPP_TAG_LANGUAGE, "en");
			if (NeedAttribute(requestesAttributes, "ipp-versions-supported"))
				Add("ipp-versions-supported", IppTag.IPP_TAG_PRINTER, IppTag.IPP_TAG_KEYWORD, new string[] { "1.0", "1.1", "2.0" });
			if (NeedAttribute(requestesAttributes, "pdl-override-supported"))
				Add("pdl-override-supported", IppTag.IPP_TAG_PRINTER, IppTag.IPP_TAG_KEYWORD, "not-attempted");
			if (NeedAttribute(requestesAttributes, "printer-is-accepting-jobs"))
				Add("printer-is-accepting-jobs", IppTag.IPP_TAG_PRINTER, IppTag.IPP_TAG_BOOLEAN, true);
			if (NeedAttribute(requestesAttributes, "copies-default"))
				Add("copies-default", IppTag.IPP_TAG_PRINTER, IppTag.IPP_TAG_INTEGER, 1);
			// Upper is MaxCopies clamped to the range 1 to 9999: zero or a negative value gives 1,
			// 20000 gives 9999, and 50 stays 50.
			if (NeedAttribute(requestesAttributes, "copies-supported"))
				Add("copies-supported", IppTag.IPP_TAG_PRINTER, IppTag.IPP_TAG_RANGE, new IppRange()
				{
					Lower = 1,
					Upper = printer.MaxCopies < 1 ? 1 : printer.MaxCopies > 9999 ? 9999 : printer.MaxCopies,
				});
			if (NeedAttribute(requestesAttributes, "finishings-default"))
				Add("finishings-default", IppTag.IPP_TAG_PRINTER, IppTag.IPP_TAG_ENUM, IppFinishings.IPP_FINISHINGS_NONE);
			if (NeedAttribute(requestesAttributes, "finishings-supported"))
				Add("finishings-supported", IppTag.IPP_TAG_PRINTER, IppTag.IPP_TAG_ENUM, IppFinishings.IPP_FINISHINGS_NONE);
			// A null printer setting falls back to the A4 keyword here and to IppPaper.ISO for the
			// supported list.
			if (NeedAttribute(requestesAttributes, "media-default"))
				Add("media-default", IppTag.IPP_TAG_PRINTER, IppTag.IPP_TAG_KEYWORD, printer.DefaultPaperSize ?? "iso_a4_210x297mm");
			if (NeedAttribute(requestesAttributes, "media-supported"))
				Add("media-supported", IppTag.IPP_TAG_PRINTER, IppTag.IPP_TAG_KEYWORD, printer.SupportedPaperSizes ?? IppPaper.ISO);
			if (NeedAttribute(requestesAttributes, "orientation-requested-default"))
				Add("orientation-requested-default", IppTag.IPP_TAG_PRINTER, IppTag.IPP_TAG_ENUM, IppOrientation.IPP_ORIENT_PORTRAIT);
			if (NeedAttribute(requestesAttributes, "orientation-requested-supported"))
				Add("orientation-requested-supported", IppTag.IPP_TAG_PRINTER, IppTag.IPP_TAG_ENUM, new IppOrientation[] {
					IppOrientation.IPP_ORIENT_PORTRAIT,
					IppOrientation.IPP_ORIENT_LANDSCAPE
				});
			if (NeedAttribute(requestesAttributes, "output-bin-default"))
				Add("output-bin-default", IppTag.IPP_TAG_PRINTER, IppTag.IPP_TAG_NAME, "Auto");
			if (NeedAttribute(requestesAttributes, "output-bin-supported"))
				Add("output-bin-supported", IppTag.IPP_TAG_PRINTER, IppTag.IPP_TAG_NAME, "Auto");
			if (NeedAttribute(requestesAttributes, "print-quality-default"))
				Add("print-quality-default", IppTag.IPP_TAG_PRINTER, IppTag.IPP_TAG_ENUM, IppQuality.IPP_QUALITY_NORMAL);
			if (NeedAttribute(requestesAttributes, "print-quality-supported"))
				Add("print-quality-supported", IppTag.IPP_TAG_PRINTER, IppTag.IPP_TAG_ENUM, IppQuality.IPP_QUALITY_NORMAL);
			if (NeedAttribute(requestesAttributes, "printer-resolution-default"))
				Add("printer-resolution-default", IppTag.IPP_TAG_PRINTER, IppTag.IPP_TAG_RESOLUTION, new IppResolution()
				{
					X = 150,
					Y = 150,
					Units = IppUnits.IPP_RES_PER_INCH,
				});
			if (NeedAttribute(requestesAttributes, "printer-resolution-supported"))
				Add("printer-resolution-supported", IppTag.IPP_TAG_PRINTER, IppTag.IPP_TAG_RESOLUTION, new IppResolution[]{
					new IppResolution(){ X = 150, Y = 150, Units = IppUnits.IPP_RES_PER_INCH },
					new IppResolution(){ X = 200, Y = 200, Units = IppUnits.IPP_RES_PER_INCH },
					new IppResolution(){ X = 300, Y = 300, Units = IppUnits.IPP_RES_PER_INCH },
					new IppResolution(){ X = 600, Y = 600, Units = IppUnits.IPP_RES_PER_INCH },
				});
			if (NeedAttribute(requestesAttributes, "sides-default"))
				Add("sides-default", IppTag.IPP_TAG_PRINTER, IppTag.IPP_TAG_KEYWORD, "one-sided");
			if (NeedAttribute(requestesAttributes, "sides-supported"))
				Add("sides-supported", IppTag.IPP_TAG_PRINTER, IppTag.IPP_TAG_KEYWORD, new string[]{
					"one-sided",
					"two-sided-long-edge"
				});
			if (NeedAttribute(requestesAttributes, "color-supported"))
				Add("color-supported", IppTag.IPP_TAG_PRINTER, IppTag.IPP_TAG_BOOLEAN, true);
			if (NeedAttribute(requestesAttributes, "pages-per-minute"))
				Add("pages-per-minute", IppTag.IPP_TAG_PRINTER, IppTag.IPP_TAG_INTEGER, 999);
			if (NeedAttribute(requestesAttributes, "pages-per-minute-color"))
				Add("pages-per-minute-color", IppTag.IPP_TAG_PRINTER, IppTag.IPP_TAG_INTEGER, 999);
			if (NeedAttribute(requestesAttributes, "printer-name"))
				Add("printer-name", IppTag.IPP_TAG_PRINTER, IppTag.IPP_TAG_NAME, printer.Name);
			if (NeedAttribute(requestesAttributes, "printer-info"))
				Add("printer-info", IppTag.IPP_TAG_PRINTER, IppTag.IPP_TAG_TEXT, printer.Info);
			if (NeedAttribute(requestesAttributes, "printer-location"))
				Add("printer-location", IppTag.IPP_TAG_PRINTER, IppTag.IPP_TAG_TEXT, printer.Location);
			if (NeedAttribute(requestesAttributes, "printer-make-and-model"))
				Add("printer-make-and-model", IppTag.IPP_TAG_PRINTER, IppTag.IPP_TAG_TEXT, printer.MakeAndModel);
			if (NeedAttribute(requestesAttributes, "printer-more-info"))
				Add("printer-more-info", IppTag.IPP_TAG_PRINTER, IppTag.IPP_TAG_URI, printer.PrinterMoreInfo);
			if (NeedAttribute(requestesAttributes, "printer-state"))
				Add("printer-state", IppTag.IPP_TAG_PRINTER, IppTag.IPP_TAG_ENUM, IppPrinterState.IPP_PSTATE_IDLE);
			if (NeedAttribute(requestesAttributes, "printer-state-reasons"))
				Add("printer-state-reasons", IppTag.IPP_TAG_PRINTER, IppTag.IPP_TAG_KEYWORD, "none");
			if (NeedAttribute(requestesAttributes, "printer-state-message"))
				Add("printer-state-message", IppTag.IPP_TAG_PRINTER, IppTag.IPP_TAG_TEXT, "Ready");
			if (NeedAttribute(requestesAttributes, "printer-up-time"))
			{
				// Seconds since Started, with a minimum of 1. An unset Started (default DateTime)
				// gives 1. A start 0.4 s ago rounds to 0 and is raised to 1.
				var time = printer.Started == default(DateTime) ? 1 : Convert.ToInt32(DateTime.Now.Subtract(printer.Started).TotalSeconds);
				Add("printer-up-time", IppTag.IPP_TAG_PRINTER, IppTag.IPP_TAG_INTEGER, time > 1 ? time : 1);
			}
			if (NeedAttribute(requestesAttributes, "document-format-default"))
				Add("document-format-default", IppTag.IPP_TAG_PRINTER, IppTag.IPP_TAG_MIMETYPE, "application/pdf");
			if (NeedAttribute(requestesAttributes, "document-format-supported"))
				Add("document-format-supported", IppTag.IPP_TAG_PRINTER, IppTag.IPP_TAG_MIMETYPE, "application/pdf");
			if (NeedAttribute(requestesAttributes, "queued-job-count"))
				Add("queued-job-count", IppTag.IPP_TAG_PRINTER, IppTag.IPP_TAG_INTEGER, 0);
			if (NeedAttribute(requestesAttributes, "multiple-document-handling-default"))
				Add("multiple-document-handling-default", IppTag.IPP_TAG_PRINTER, IppTag.IPP_TAG_KEYWORD, "single-document");
			if (NeedAttribute(requestesAttributes, "multiple-document-handling-supported"))
				Add("multiple-document-handling-supported", IppTag.IPP_TAG_PRINTER, IppTag.IPP_TAG_KEYWORD, new string[]{
					"single-document",
					"separate-documents-collated-copies",
					"separate-documents-uncollated-copies",
					"single-document-new-sheet",
				});
		}

		/// <summary>
		/// Reports requested names that are neither in this message nor the keyword "all". They go
		/// in at index 2, after the charset and language attributes, in the unsupported-attributes
		/// group. Unlike NeedAttribute, this comparison is case-sensitive.
		/// </summary>
		public void EnsureUnsupportedAttributes(string []requestedAttributes)
		{
			// A null list means all attributes were requested, so nothing can be unsupported.
			if (requestedAttributes != null)
			{
				// Except yields distinct names, so a duplicate request is reported once. For
				// example, a request for printer-name, foo, foo and all, with printer-name already
				// present, leaves just foo. Call this after the reply's attributes are added,
				// because only names already present count as supported.
				var unsupported = requestedAttributes.Except(this.Select(x => x.Name)).Except(new string[]{ "all" });

				if (unsupported.Any())
				{
					Insert(2, "requested-attributes", IppTag.IPP_TAG_UNSUPPORTED_GROUP, IppTag.IPP_TAG_KEYWORD, unsupported);
				}
			}
		}

		/// <summary>
		/// When compression is gzip in any letter case, the stream is wrapped for decompression.
		/// With leaveOpen false, disposing the returned stream also disposes strm. Any other value,
		/// including none or a missing value, returns strm itself.
		/// </summary>
		public Stream EnsureInputStream(Stream strm)
		{
			if (string.Equals(Compression, "gzip", StringComparison.InvariantCultureIgnoreCase))
			{
				return new System.IO.Compression.GZipStream(strm, System.IO.Compression.CompressionMode.Decompress, false);
			}

			return strm;
		}
	}
}
