/*
 * Holds one named attribute as an ordered list of boxed values, plus the attribute keywords the
 * library uses as names. IppProperty scans an Ipp set of these, takes the first whose Name equals
 * its keyword exactly, and converts either the first value or all values. Names must therefore
 * match these constants character for character.
 */
using System.Collections.ObjectModel;

namespace Lorvara.Net
{
	/// <summary>
	/// A multi-valued attribute keeps every value in insertion order. If the list is empty, a
	/// single-value read through IppProperty passes null to its converter, because FirstOrDefault
	/// on an empty list of objects yields null.
	/// </summary>
	public class IppAttribute : Collection<object>
	{
		public const string ATTRIBUTES_CHARSET = "attributes-charset";
		public const string ATTRIBUTES_NATURAL_LANGUAGE = "attributes-natural-language";
		public const string DEVICE_URI = "device-uri";
		public const string PRINTER_ICONS = "printer-icons";
		public const string REQUESTED_ATTRIBUTES = "requested-attributes";
		public const string REQUESTING_USER_NAME = "requesting-user-name";

		public const string PRINTER_URI = "printer-uri";
		public const string PRINTER_URI_SUPPORTED = "printer-uri-supported";
		public const string URI_AUTHENTICATION_SUPPORTED = "uri-authentication-supported";
		public const string URI_SECURITY_SUPPORTED = "uri-security-supported";

		/// <summary>
		/// From here, most keywords come in threes: a bare name, the same name with -default, and
		/// the same name with -supported. Each is a separate attribute with its own Name and is
		/// never derived from the others.
		/// </summary>
		public const string COPIES = "copies";
		public const string COPIES_DEFAULT = "copies-default";
		public const string COPIES_SUPPORTED = "copies-supported";

		public const string FINISHINGS = "finishings";
		public const string FINISHINGS_DEFAULT = "finishings-default";
		public const string FINISHINGS_SUPPORTED = "finishings-supported";

		public const string MEDIA = "media";
		public const string MEDIA_DEFAULT = "media-default";
		public const string MEDIA_SUPPORTED = "media-supported";

		public const string ORIENTATION_REQUESTED = "orientation-requested";
		public const string ORIENTATION_REQUESTED_DEFAULT = "orientation-requested-default";
		public const string ORIENTATION_REQUESTED_SUPPORTED = "orientation-requested-supported";

		public const string OUTPUT_BIN = "output-bin";
		public const string OUTPUT_BIN_DEFAULT = "output-bin-default";
		public const string OUTPUT_BIN_SUPPORTED = "output-bin-supported";

		public const string PRINT_QUALITY = "print-quality";
		public const string PRINT_QUALITY_DEFAULT = "print-quality-default";
		public const string PRINT_QUALITY_SUPPORTED = "print-quality-supported";

		public const string PRINTER_RESOLUTION = "printer-resolution";
		public const string PRINTER_RESOLUTION_DEFAULT = "printer-resolution-default";
		public const string PRINTER_RESOLUTION_SUPPORTED = "printer-resolution-supported";

		public const string SIDES = "sides";
		public const string SIDES_DEFAULT = "sides-default";
		public const string SIDES_SUPPORTED = "sides-supported";

		public const string COLOR_SUPPORTED = "color-supported";
		public const string PAGES_PER_MINUTE = "pages-per-minute";
		public const string PAGES_PER_MINUTE_COLOR = "pages-per-minute-color";

		public const string PRINTER_NAME = "printer-name";
		public const string PRINTER_INFO = "printer-info";
		public const string PRINTER_LOCATION = "printer-location";
		public const string PRINTER_MAKE_AND_MODEL = "printer-make-and-model";
		public const string PRINTER_MORE_INFO = "printer-more-info";
		public const string PRINTER_STATE = "printer-state";
		public const string PRINTER_STATE_REASONS = "printer-state-reasons";
		public const string PRINTER_STATE_MESSAGE = "printer-state-message";
		public const string PRINTER_UP_TIME = "printer-up-time";

		public const string DOCUMENT_FORMAT = "document-format";
		public const string DOCUMENT_FORMAT_DEFAULT = "document-format-default";
		public const string DOCUMENT_FORMAT_SUPPORTED = "document-format-supported";

		public const string DOCUMENT_NAME = "document-name";

		public const string COMPRESSION = "compression";
		public const string COMPRESSION_SUPPORTED = "compression-supported";

		public const string OPERATIONS = "operations";
		public const string OPERATIONS_SUPPORTED = "operations-supported";

		/// <summary>
		/// Unlike its neighbours, this is a charset value rather than an attribute name.
		/// </summary>
		public const string CHARSET_UTF8 = "utf-8";
		public const string CHARSET_CONFIGURED = "charset-configured";
		public const string CHARSET_SUPPORTED = "charset-supported";
		public const string NATURAL_LANGUAGE_CONFIGURED = "natural-language-configured";
		public const string GENERATED_NATURAL_LANGUAGE_SUPPORTED = "generated-natural-language-supported";
		public const string IPP_VERSIONS_SUPPORTED = "ipp-versions-supported";
		public const string PDL_OVERRIDE_SUPPORTED = "pdl-override-supported";

		public const string PRINTER_IS_ACCEPTING_JOBS = "printer-is-accepting-jobs";

		public const string JOB_URI = "job-uri";
		public const string JOB_ID = "job-id";
		public const string JOB_NAME = "job-name";
		public const string JOB_STATE = "job-state";
		public const string JOB_STATE_REASONS = "job-state-reasons";
		public const string QUEUED_JOB_COUNT = "queued-job-count";

		public const string MULTIPLE_DOCUMENT_HANDLING = "multiple-document-handling";
		public const string MULTIPLE_DOCUMENT_HANDLING_DEFAULT = "multiple-document-handling-default";
		public const string MULTIPLE_DOCUMENT_HANDLING_SUPPORTED = "multiple-document-handling-supported";

		/// <summary>
		/// Name starts as null, so IppProperty's lookup, which compares it against a non-null
		/// keyword, can never match the attribute until Name is set.
		/// </summary>
		public IppAttribute()
		{ }

		/// <summary>
		/// Compared with StringComparison.InvariantCulture, which is case-sensitive, so "Copies"
		/// would not match COPIES. If two attributes share a name, the earlier one in the set wins.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Stored for the caller. IppProperty's lookup ignores it, so same-named attributes in
		/// different groups are told apart only by their order.
		/// </summary>
		public IppTag GroupTag { get; set; }

		/// <summary>
		/// Also unused by IppProperty's lookup and conversion. Any converter receives the raw boxed
		/// value without this tag.
		/// </summary>
		public IppTag ValueTag { get; set; }
	}
}
