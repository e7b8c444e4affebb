/*
 * Tag numbers used to encode and decode IPP attributes, grouped by range as RFC 8010 defines:
 * 0x00–0x0F delimit attribute groups, 0x10–0x1F are out-of-band values, 0x20–0x2F integer kinds,
 * 0x30–0x3F octet-string kinds and 0x40–0x5F character-string kinds.
 */
namespace Lorvara.Net
{
    /// <summary>
    /// Group and value tags of IPP attributes (RFC 8010). The numeric order matters: readers compare ranges of tags.
    /// </summary>
    public enum IppTag
    {
        /// <summary>
        /// Only the sign bit is set, and ANDing a tag with IPP_TAG_CUPS_MASK clears it, e.g.
        /// IPP_TAG_CUPS_CONST | IPP_TAG_KEYWORD masks back to 0x44.
        /// </summary>
        IPP_TAG_CUPS_CONST = -0x7FFFFFFF - 1,
        IPP_TAG_ZERO = 0x00,
        IPP_TAG_OPERATION = 0x01,
        IPP_TAG_END = 0x03,
        IPP_TAG_PRINTER = 0x04,
        IPP_TAG_UNSUPPORTED_GROUP = 0x05,
        IPP_TAG_UNSUPPORTED_VALUE = 0x10,
        IPP_TAG_DEFAULT = 0x11,
        IPP_TAG_UNKNOWN = 0x12,
        IPP_TAG_NOVALUE = 0x13,
        IPP_TAG_NOTSETTABLE = 0x15,
        IPP_TAG_DELETEATTR = 0x16,
        IPP_TAG_ADMINDEFINE = 0x17,
        IPP_TAG_INTEGER = 0x21,
        IPP_TAG_BOOLEAN = 0x22,
        IPP_TAG_ENUM = 0x23,
        IPP_TAG_STRING = 0x30,
        IPP_TAG_DATE = 0x31,
        IPP_TAG_RESOLUTION = 0x32,
        IPP_TAG_RANGE = 0x33,
        IPP_TAG_BEGIN_COLLECTION = 0x34,
        IPP_TAG_TEXTLANG = 0x35,
        IPP_TAG_NAMELANG = 0x36,
        IPP_TAG_END_COLLECTION = 0x37,
        IPP_TAG_TEXT = 0x41,
        IPP_TAG_NAME = 0x42,
        IPP_TAG_RESERVED_STRING = 0x43,
        IPP_TAG_KEYWORD = 0x44,
        IPP_TAG_URI = 0x45,
        IPP_TAG_URISCHEME = 0x46,
        IPP_TAG_CHARSET = 0x47,
        IPP_TAG_LANGUAGE = 0x48,
        IPP_TAG_MIMETYPE = 0x49,
        IPP_TAG_MEMBERNAME = 0x4A,
        IPP_TAG_EXTENSION = 0x7F,
        /// <summary>
        /// Aliases share their target's value, so one switch cannot list both names.
        /// </summary>
        IPP_TAG_TEXTLANG_PP = IPP_TAG_TEXT,
        IPP_TAG_NAMELANG_DOC = IPP_TAG_MIMETYPE,
        IPP_TAG_CUPS_MASK = 0x7FFFFFFF,
    }
}
