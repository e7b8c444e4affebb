/*
 * Holds an ordered list of IPP attributes and converts it to and from the IPP binary attribute
 * encoding. The Add*, Insert*, WithGroup and WithValues builders each create one IppAttribute
 * holding one or more values. They insert it through the Collection<T> hooks, which keep Last
 * pointing at the final attribute. ReadFrom parses a tag stream into a collection, using Last to
 * attach additional values and member names, and recurses for nested collections. WriteTo emits
 * the same layout, either as group-tagged attributes at the root or as member attributes inside a
 * collection, and a group-zero separator keeps a repeated group apart.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Lorvara.Net
{
    /// <summary>
    /// Each item is one attribute, and list order is wire order; WriteTo emits a group tag whenever
    /// the group changes, so attributes of one group should be adjacent.
    /// </summary>
    public class IppCollection : System.Collections.ObjectModel.Collection<IppAttribute>
    {
        public const int IPP_MAX_CHARSET = 64;
        public const int IPP_MAX_KEYWORD = 256;
        /// <summary>
        /// ReadFrom rejects the language part of a text/nameWithLanguage value when it is 64 bytes
        /// or longer.
        /// </summary>
        public const int IPP_MAX_LANGUAGE = 64;
        /// <summary>
        /// Longest variable-length value is 32767
        /// </summary>
        public const int IPP_MAX_LENGTH = 32767;
        public const int IPP_MAX_MIMETYPE = 256;
        public const int IPP_MAX_NAME = 256;
        public const int IPP_MAX_OCTETSTRING = 1023;
        public const int IPP_MAX_TEXT = 1024;
        public const int IPP_MAX_URI = 1024;
        public const int IPP_MAX_URISCHEME = 64;
        /// <summary>
        /// This should be the maximum number of values that you can have per attribute
        /// </summary>
        public const int IPP_MAX_VALUES = 8;

        /// <summary>
        /// ReadFrom's limit for 16-bit name and value lengths: any length of 32769 (32767 + 2) or
        /// more throws, while WriteTo caps strings and octets at IPP_MAX_LENGTH itself.
        /// </summary>
        public const int IPP_BUF_SIZE = IPP_MAX_LENGTH + 2;

        #region -- Construct --

        /// <summary>
        /// Starts empty, so Last is null until the first attribute is inserted.
        /// </summary>
        public IppCollection()
        {
        }

        /// <summary>
        /// Collection&lt;T&gt;'s list constructor does not route items through InsertItem, so
        /// UpdateItem is called here to set Last from the supplied list; an empty list leaves Last
        /// null and a null list makes the base constructor throw.
        /// </summary>
        public IppCollection(IList<IppAttribute> list)
            : base(list)
        {
            UpdateItem();
        #endregion
        }

        /// <summary>
        /// The final attribute in list order, or null when empty; it tracks position, not recency,
        /// so after an Insert at an earlier index Last still names the final item. ReadFrom relies
        /// on Add appending, which makes Last the attribute just read.
        /// </summary>
        public IppAttribute Last { get; protected set; }

        #region -- Collection Wrappers --

        /// <summary>
        /// Each mutation override below calls this after the base change, so Last is never stale;
        /// an override in a subclass must keep Last assigned or ReadFrom and WithValues lose their
        /// anchor.
        /// </summary>
        protected virtual void UpdateItem()
        {
            // With three items Last is this[2]; with none it is null.
            Last = Count > 0 ? this[Count - 1] : null;
        }

        /// <summary>
        /// ClearItems, InsertItem, RemoveItem and SetItem are the hooks behind
        /// Collection&lt;T&gt;'s Add, Insert, Remove, Clear and indexer setter, so these four
        /// overrides cover every public mutation.
        /// </summary>
        protected override void ClearItems()
        {
            base.ClearItems();

            UpdateItem();
        }

        protected override void InsertItem(int index, IppAttribute item)
        {
            // The base call runs first so UpdateItem sees the new Count.
            base.InsertItem(index, item);

            UpdateItem();
        }

        protected override void RemoveItem(int index)
        {
            // Removing the final item moves Last to the one before it; removing any other leaves
            // Last unchanged.
            base.RemoveItem(index);

            UpdateItem();
        }

        protected override void SetItem(int index, IppAttribute item)
        {
            // Replacing the final item makes the replacement Last.
            base.SetItem(index, item);

            UpdateItem();
        }

        #endregion
        #region -- IppAttribute Helpers --

        /// <summary>
        /// Used to build multiple values on the last added IppAttribute, without additional entries
        /// </summary>
        /// <example>
        /// ipp.WithValues(v => v.AddKeyword("sides", "two-sided-long-edge", "two-sided-short-edge"));
        /// </example>
        public IppGroupHelper WithValues()
        {
            // The helper takes Last's group, so its values join that group instead of starting a
            // new one; group zero is left for separators, which WriteTo skips.
            return new IppGroupHelper(this, Last?.GroupTag ?? IppTag.IPP_TAG_ZERO);
        }

        /// <summary>
        /// Runs the action on a helper bound to Last's group and returns this collection so calls
        /// can chain; on an empty collection the helper gets IPP_TAG_ZERO.
        /// </summary>
        public IppCollection WithValues(Action<IppGroupHelper> action)
        {
            action(WithValues());

            return this;
        }

        /// <summary>
        /// Used to assign a new IppGroupTag to all the IppAttributes on the IppCollection
        /// until a different IppGroupTag is assigned to an IppAttribute
        /// </summary>
        /// <example>
        /// ipp.WithGroup(IppTag.IPP_TAG_PRINTER, p => p.AddBoolean("notify-recipient-undeliverable"));
        /// </example>
        public IppGroupHelper WithGroup(IppTag group)
        {
            return new IppGroupHelper(this, group);
        }

        /// <summary>
        /// Same as WithGroup(group) but runs the action at once and returns this collection for
        /// chaining.
        /// </summary>
        public IppCollection WithGroup(IppTag group, Action<IppGroupHelper> action)
        {
            action(WithGroup(group));

            return this;
        }

        /// <summary>
        /// Keeps a string as one value: string is also IEnumerable, and without this overload a
        /// string argument would bind to the IEnumerable overload and be split into characters.
        /// </summary>
        public IppCollection Add(string name, IppTag groupTag, IppTag valueTag, string value)
        {
            Insert(Count, name, groupTag, valueTag, value);

            return this;
        }

        /// <summary>
        /// Adds exactly one value of any type through the object overload of Insert; null throws
        /// ArgumentNullException.
        /// </summary>
        public IppCollection Add(string name, IppTag groupTag, IppTag valueTag, object value)
        {
            Insert(Count, name, groupTag, valueTag, value);

            return this;
        }

        /// <summary>
        /// Adds one attribute holding every element in order, e.g. new[] { 1, 2 } gives one
        /// attribute with two values; null or empty input throws ArgumentException.
        /// </summary>
        public IppCollection Add(string name, IppTag groupTag, IppTag valueTag, System.Collections.IEnumerable values)
        {
            Insert(Count, name, groupTag, valueTag, values);

            return this;
        }

        #region Add/Insert Integer

        /// <summary>
        /// Add IppTag.IPP_TAG_INTEGER integer values
        /// </summary>
        public IppCollection AddInteger(string name, IppTag groupTag, params int[] values)
        {
            // The Add* helpers append by inserting at Count, so the new attribute becomes Last.
            InsertInteger(Count, name, groupTag, values);

            return this;
        }

        #endregion
        #region Add/Insert Boolean

        /// <summary>
        /// Add IppTag.IPP_TAG_BOOLEAN values
        /// </summary>
        public IppCollection AddBoolean(string name, IppTag groupTag, params bool[] values)
        {
            // Each bool becomes its own value, which WriteTo encodes as a 1-byte value.
            InsertBoolean(Count, name, groupTag, values);

            return this;
        }

        #endregion
        #region Add/Insert Enum

        public IppCollection AddEnum(string name, IppTag groupTag, params int[] values)
        {
            // Enums share the integer path in WriteTo and ReadFrom, e.g. 3 is written as a 4-byte
            // big-endian integer; only the value tag differs.
            InsertEnum(Count, name, groupTag, values);

            return this;
        }

        #endregion
        #region Add/Insert Text/Language

        /// <summary>
        /// Add IppTag.IPP_TAG_TEXT type values
        /// </summary>
        public IppCollection AddText(string name, IppTag groupTag, params string[] values)
        {
            // Text values are written as UTF-8 with a 16-bit length; more than IPP_MAX_LENGTH
            // encoded bytes makes WriteTo throw.
            InsertText(Count, name, groupTag, values);

            return this;
        }

        /// <summary>
        /// Add IppTag.IPP_TAG_TEXTLANG values
        /// </summary>
        public IppCollection AddTextLang(string name, IppTag groupTag, params IppString[] values)
        {
            // Each IppString carries its own Language; WriteTo writes a 2-byte language length,
            // the language, a 2-byte text length and the text.
            InsertTextLang(Count, name, groupTag, values);

            return this;
        }

        #endregion
        #region Add/Insert Names/Keywords

        /// <summary>
        /// Add IppTag.IPP_TAG_NAME type values
        /// </summary>
        public IppCollection AddName(string name, IppTag groupTag, params string[] values)
        {
            InsertName(Count, name, groupTag, values);

            return this;
        }

        /// <summary>
        /// Add IppTag.IPP_TAG_NAMELANG values
        /// </summary>
        public IppCollection AddNameLang(string name, IppTag groupTag, params IppString[] values)
        {
            InsertNameLang(Count, name, groupTag, values);

            return this;
        }

        /// <summary>
        /// Add IppTag.IPP_TAG_KEYWORD values
        /// </summary>
        public IppCollection AddKeyword(string name, IppTag groupTag, params string[] values)
        {
            // With several values, e.g. AddKeyword("sides", g, "one-sided",
            // "two-sided-long-edge"), one attribute holds both, and WriteTo sends the second with
            // the value tag repeated and an empty name.
            InsertKeyword(Count, name, groupTag, values);

            return this;
        }

        #endregion
        #region Add/Insert URIs

        /// <summary>
        /// Add IppTag.IPP_TAG_URI values
        /// </summary>
        public IppCollection AddUri(string name, IppTag groupTag, params string[] values)
        {
            InsertUri(Count, name, groupTag, values);

            return this;
        }

        /// <summary>
        /// Add IppTag.IPP_TAG_URISCHEME values
        /// </summary>
        public IppCollection AddUriScheme(string name, IppTag groupTag, params string[] values)
        {
            InsertUriScheme(Count, name, groupTag, values);

            return this;
        }

        #endregion
        #region Add/Insert Charset/Language/MimeType

        /// <summary>
        /// Add IppTag.IPP_TAG_CHARSET type values
        /// </summary>
        public IppCollection AddCharset(string name, IppTag groupTag, params string[] values)
        {
            InsertCharset(Count, name, groupTag, values);

            return this;
        }

        /// <summary>
        /// Add IppTag.IPP_TAG_LANGUAGE values
        /// </summary>
        public IppCollection AddLanguage(string name, IppTag groupTag, params string[] values)
        {
            InsertLanguage(Count, name, groupTag, values);

            return this;
        }

        /// <summary>
        /// Add IppTag.IPP_TAG_MIMETYPE values
        /// </summary>
        public IppCollection AddMimeType(string name, IppTag groupTag, params string[] values)
        {
            InsertMimeType(Count, name, groupTag, values);

            return this;
        }

        #endregion
        #region Add/Insert DateTimes

        /// <summary>
        /// Add IppTag.IPP_TAG_DATE values
        /// </summary>
        /// <param name="name">Name of the attribute</param>
        /// <param name="groupTag">Group tag</param>
        /// <param name="values">Values for the attribute</param>
        /// <returns>Self</returns>
        public IppCollection AddDateTime(string name, IppTag groupTag, params DateTime[] values)
        {
            // WriteTo converts each DateTime to UTC before encoding, so the offset it writes is
            // always zero.
            InsertDateTime(Count, name, groupTag, values);

            return this;
        }

        #endregion
        #region Add/Insert Resolutions

        /// <summary>
        /// Add IppTag.IPP_TAG_RESOLUTION values
        /// </summary>
        /// <param name="name">Name of the attribute</param>
        /// <param name="groupTag">Group tag</param>
        /// <param name="values">Values for the attribute</param>
        /// <returns>Self</returns>
        public IppCollection AddResolution(string name, IppTag groupTag, params IppResolution[] values)
        {
            // Encoded as 9 bytes: X and Y as big-endian 32-bit integers, then the Units byte.
            InsertResolution(Count, name, groupTag, values);

            return this;
        }

        #endregion
        #region Add/Insert Range

        /// <summary>
        /// Add IppTag.IPP_TAG_RANGE values
        /// </summary>
        /// <param name="name">Name of the attribute</param>
        /// <param name="groupTag">Group tag</param>
        /// <param name="values">Values for the attribute</param>
        /// <returns>Self</returns>
        public IppCollection AddRange(string name, IppTag groupTag, params IppRange[] values)
        {
            // Encoded as 8 bytes, Lower then Upper.
            InsertRange(Count, name, groupTag, values);

            return this;
        }

        #endregion
        #region Add/Insert Collection

        public IppCollection AddCollection(string name, IppTag groupTag, params IppAttribute[] values)
        {
            // All given attributes become members of one new nested collection, which is a single
            // value; several collection values need the IppCollection[] overload.
            AddCollection(name, groupTag, new IppCollection[] { new IppCollection(values) });

            return this;
        }

        public IppCollection AddCollection(string name, IppTag groupTag, params IppCollection[] values)
        {
            // Each IppCollection becomes one value of a begin-collection attribute, which WriteTo
            // writes recursively.
            InsertCollection(Count, name, groupTag, values);

            return this;
        }

        #endregion
        #region Insert

        #region -- Integer/Enum --

        #region Insert Integer

        /// <summary>
        /// Insert IppTag.IPP_TAG_INTEGER type values
        /// </summary>
        public IppCollection InsertInteger(int index, string name, IppTag groupTag, params int[] values)
        {
            // int[] converts more specifically to IEnumerable than to object, so this binds to the
            // enumerable Insert; an empty array throws ArgumentException.
            Insert(index, name, groupTag, IppTag.IPP_TAG_INTEGER, values);

            return this;
        }

        #endregion
        #region Insert Boolean

        /// <summary>
        /// Insert IppTag.IPP_TAG_BOOLEAN type values
        /// </summary>
        public IppCollection InsertBoolean(int index, string name, IppTag groupTag, params bool[] values)
        {
            Insert(index, name, groupTag, IppTag.IPP_TAG_BOOLEAN, values);

            return this;
        }

        #endregion
        #region Insert Enum

        public IppCollection InsertEnum(int index, string name, IppTag groupTag, params int[] values)
        {
            Insert(index, name, groupTag, IppTag.IPP_TAG_ENUM, values);

            return this;
        }

        #endregion

        #endregion
        #region -- Text/Name/Keyword --

        #region Insert Text/Language

        /// <summary>
        /// Insert IppTag.IPP_TAG_TEXT type values
        /// </summary>
        public IppCollection InsertText(int index, string name, IppTag groupTag, params string[] values)
        {
            Insert(index, name, groupTag, IppTag.IPP_TAG_TEXT, values);

            return this;
        }

        /// <summary>
        /// Insert IppTag.IPP_TAG_TEXTLANG type values
        /// </summary>
        public IppCollection InsertTextLang(int index, string name, IppTag groupTag, params IppString[] values)
        {
            Insert(index, name, groupTag, IppTag.IPP_TAG_TEXTLANG, values);

            return this;
        }

        #endregion
        #region Insert Names/Keywords

        /// <summary>
        /// Insert IppTag.IPP_TAG_NAME type values
        /// </summary>
        public IppCollection InsertName(int index, string name, IppTag groupTag, params string[] values)
        {
            Insert(index, name, groupTag, IppTag.IPP_TAG_NAME, values);

            return this;
        }

        /// <summary>
        /// Insert IppTag.IPP_TAG_NAMELANG type values
        /// </summary>
        /// <param name="index">Index of the location where the attribute will be inserted</param>
        /// <param name="name">Name of the attribute</param>
        /// <param name="groupTag">Group tag</param>
        /// <param name="values">Values for the attribute</param>
        /// <returns>Self</returns>
        public IppCollection InsertNameLang(int index, string name, IppTag groupTag, params IppString[] values)
        {
            Insert(index, name, groupTag, IppTag.IPP_TAG_NAMELANG, values);

            return this;
        }

        /// <summary>
        /// Insert IppTag.IPP_TAG_KEYWORD type values
        /// </summary>
        /// <param name="index">Index of the location where the attribute will be inserted</param>
        /// <param name="name">Name of the attribute</param>
        /// <param name="groupTag">Group tag</param>
        /// <param name="values">Values for the attribute</param>
        /// <returns>Self</returns>
        public IppCollection InsertKeyword(int index, string name, IppTag groupTag, params string[] values)
        {
            Insert(index, name, groupTag, IppTag.IPP_TAG_KEYWORD, values);

            return this;
        }

        #endregion
        #region Insert URIs

        /// <summary>
        /// Insert IppTag.IPP_TAG_URI type values
        /// </summary>
        /// <param name="index">Index of the location where the attribute will be inserted</param>
        /// <param name="name">Name of the attribute</param>
        /// <param name="groupTag">Group tag</param>
        /// <param name="values">Values for the attribute</param>
        /// <returns>Self</returns>
        public IppCollection InsertUri(int index, string name, IppTag groupTag, params string[] values)
        {
            Insert(index, name, groupTag, IppTag.IPP_TAG_URI, values);

            return this;
        }

        /// <summary>
        /// Insert IppTag.IPP_TAG_URISCHEME type values
        /// </summary>
        /// <param name="index">Index of the location where the attribute will be inserted</param>
        /// <param name="name">Name of the attribute</param>
        /// <param name="groupTag">Group tag</param>
        /// <param name="values">Values for the attribute</param>
        /// <returns>Self</returns>
        public IppCollection InsertUriScheme(int index, string name, IppTag groupTag, params string[] values)
        {
            Insert(index, name, groupTag, IppTag.IPP_TAG_URISCHEME, values);

            return this;
        }

        #endregion
        #region Insert Charset/Language/MimeType

        /// <summary>
        /// Insert IppTag.IPP_TAG_CHARSET type values
        /// </summary>
        /// <param name="index">Index of the location where the attribute will be inserted</param>
        /// <param name="name">Name of the attribute</param>
        /// <param name="groupTag">Group tag</param>
        /// <param name="values">Values for the attribute</param>
        /// <returns>Self</returns>
        public IppCollection InsertCharset(int index, string name, IppTag groupTag, params string[] values)
        {
            Insert(index, name, groupTag, IppTag.IPP_TAG_CHARSET, values);

            return this;
        }

        /// <summary>
        /// Insert IppTag.IPP_TAG_LANGUAGE type values
        /// </summary>
        /// <param name="index">Index of the location where the attribute will be inserted</param>
        /// <param name="name">Name of the attribute</param>
        /// <param name="groupTag">Group tag</param>
        /// <param name="values">Values for the attribute</param>
        /// <returns>Self</returns>
        public IppCollection InsertLanguage(int index, string name, IppTag groupTag, params string[] values)
        {
            Insert(index, name, groupTag, IppTag.IPP_TAG_LANGUAGE, values);

            return this;
        }

        /// <summary>
        /// Insert IppTag.IPP_TAG_MIMETYPE type values
        /// </summary>
        /// <param name="index">Index of the location where the attribute will be inserted</param>
        /// <param name="name">Name of the attribute</param>
        /// <param name="groupTag">Group tag</param>
        /// <param name="values">Values for the attribute</param>
        /// <returns>Self</returns>
        public IppCollection InsertMimeType(int index, string name, IppTag groupTag, params string[] values)
        {
            Insert(index, name, groupTag, IppTag.IPP_TAG_MIMETYPE, values);

            return this;
        }

        #endregion
        #region Insert DateTimes

        /// <summary>
        /// Insert IppTag.IPP_TAG_DATE type values
        /// </summary>
        /// <param name="index">Index of the location where the attribute will be inserted</param>
        /// <param name="name">Name of the attribute</param>
        /// <param name="groupTag">Group tag</param>
        /// <param name="values">Values for the attribute</param>
        /// <returns>Self</returns>
        public IppCollection InsertDateTime(int index, string name, IppTag groupTag, params DateTime[] values)
        {
            Insert(index, name, groupTag, IppTag.IPP_TAG_DATE, values);

            return this;
        }

        #endregion
        #region Insert Resolutions

        /// <summary>
        /// Insert IppTag.IPP_TAG_RESOLUTION type values
        /// </summary>
        /// <param name="index">Index of the location where the attribute will be inserted</param>
        /// <param name="name">Name of the attribute</param>
        /// <param name="groupTag">Group tag</param>
        /// <param name="values">Values for the attribute</param>
        /// <returns>Self</returns>
        public IppCollection InsertResolution(int index, string name, IppTag groupTag, params IppResolution[] values)
        {
            Insert(index, name, groupTag, IppTag.IPP_TAG_RESOLUTION, values);

            return this;
        }

        #endregion
        #region Insert Range

        /// <summary>
        /// Insert IppTag.IPP_TAG_RANGE type values
        /// </summary>
        /// <param name="index">Index of the location where the attribute will be inserted</param>
        /// <param name="name">Name of the attribute</param>
        /// <param name="groupTag">Group tag</param>
        /// <param name="values">Values for the attribute</param>
        /// <returns>Self</returns>
        public IppCollection InsertRange(int index, string name, IppTag groupTag, params IppRange[] values)
        {
            Insert(index, name, groupTag, IppTag.IPP_TAG_RANGE, values);

            return this;
        }

        #endregion
        #region Insert Collection

        public IppCollection InsertCollection(int index, string name, IppTag groupTag, params IppAttribute[] values)
        {
            // index applies to this list; the attributes become members of one nested collection
            // value.
            InsertCollection(index, name, groupTag, new IppCollection[] { new IppCollection(values) });

            return this;
        }

        public IppCollection InsertCollection(int index, string name, IppTag groupTag, params IppCollection[] values)
        {
            // Values must be IppCollection instances, because WriteTo casts each value of a
            // begin-collection attribute to IppCollection.
            Insert(index, name, groupTag, IppTag.IPP_TAG_BEGIN_COLLECTION, values);

            return this;
        }

        #endregion
        #region Insert - Generic

        public IppCollection Insert(int index, string name, IppTag groupTag, IppTag valueTag, string value)
        {
            // The cast selects the object overload; without it the call would bind to this same
            // method and recurse.
            Insert(index, name, groupTag, valueTag, (object)value);

            return this;
        }

        public IppCollection Insert(int index, string name, IppTag groupTag, IppTag valueTag, object value)
        {
            // Only a single null value is refused here; the enumerable overload checks the
            // sequence instead.
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            IppAttribute a = new IppAttribute
            {
                Name = name,
                GroupTag = groupTag,
                ValueTag = valueTag
            };

            a.Add(value);

            // Collection<T>.Insert passes through InsertItem, so Last is refreshed; an index
            // outside 0..Count throws ArgumentOutOfRangeException.
            Insert(index, a);

            return this;
        }

        public IppCollection Insert(int index, string name, IppTag groupTag, IppTag valueTag, System.Collections.IEnumerable values)
        {
            // The enumerator is advanced once here to reject null and empty input before an
            // attribute is built, so this overload never inserts an attribute without values.
            System.Collections.IEnumerator enumerator = values != null ? values.GetEnumerator() : null;

            if (enumerator == null || !enumerator.MoveNext())
            {
                throw new ArgumentException("At least one value is required of an IppAttribute.", "values");
            }

            IppAttribute a = new IppAttribute
            {
                Name = name,
                GroupTag = groupTag,
                ValueTag = valueTag
            };

            // The loop is a do/while because the first MoveNext already ran in the check; a plain
            // while would drop the first element.
            do
            {
                a.Add(enumerator.Current);
            }
            while (enumerator.MoveNext());

            Insert(index, a);

            return this;
        }

        #endregion

        #endregion

        #endregion

        #endregion

        /// <summary>
        /// Reads tag-length-value items until end of stream, IPP_TAG_END or, in a nested call,
        /// IPP_TAG_END_COLLECTION, adds attributes to ipp and returns that same instance. groupTag
        /// is the current group, head is the attribute that nameless values extend, and current is
        /// the attribute receiving the value being read. Multi-byte numbers are read big-endian and
        /// converted with NetworkByteOrder.
        /// </summary>
        protected static T ReadFrom<T>(Stream strm, T ipp)
            where T : IppCollection
        {
            // Starting at zero lets IPP_TAG_OPERATION through only as the first group; nested
            // calls also start here, so member attributes get group zero.
            IppTag groupTag = IppTag.IPP_TAG_ZERO;
            IppAttribute head = null;
            IppAttribute current = null;

            for (; ; )
            {
                // End of stream ends parsing without an error and returns what has been read so
                // far.
                int readByte = strm.ReadByte();

                if (readByte < 0)
                {
                    break;
                }

                IppTag tag = (IppTag)readByte;

                // An extension tag is followed by a 4-byte big-endian tag that replaces it.
                if (tag == IppTag.IPP_TAG_EXTENSION)
                {
                    tag = (IppTag)Extension.NetworkByteOrder(Extension.ReadInt32(strm));

                    // Rejects tags whose bits outside IPP_TAG_CUPS_MASK equal IPP_TAG_CUPS_CONST.
                    if ((tag & ~IppTag.IPP_TAG_CUPS_MASK) == IppTag.IPP_TAG_CUPS_CONST)
                    {
                        throw new Exception("IPP extension tag larger than 0x7FFFFFFF.");
                    }
                }

                // The end-of-attributes tag stops this call; a nested caller then resumes reading
                // after it.
                if (tag == IppTag.IPP_TAG_END)
                {
                    break;
                }

                // Zero is never a valid tag here, and a second operation group is rejected once
                // any group has been seen.
                if (tag == IppTag.IPP_TAG_ZERO || (tag == IppTag.IPP_TAG_OPERATION && groupTag != IppTag.IPP_TAG_ZERO))
                {
                    throw new Exception("Invalid group tag.");
                }

                // Tags below IPP_TAG_UNSUPPORTED_VALUE are group delimiters with no length or
                // value; all others are value items.
                if (tag < IppTag.IPP_TAG_UNSUPPORTED_VALUE)
                {
                    // A repeated group, e.g. two consecutive job groups, is recorded as a
                    // separator attribute with group and value tag zero; WriteTo skips it but
                    // re-emits the group tag after it, so the two groups stay apart.
                    if (groupTag == tag)
                    {
                        ipp.Add(new IppAttribute
                        {
                            GroupTag = IppTag.IPP_TAG_ZERO,
                            ValueTag = IppTag.IPP_TAG_ZERO
                        });
                    }

                    groupTag = tag;

                    // head is cleared so a following nameless value cannot extend an attribute
                    // from the previous group.
                    head = null;
                }
                else
                {
                    // 16-bit big-endian name length.
                    int length = Extension.NetworkByteOrder(Extension.ReadUInt16(strm));

                    if (length >= IPP_BUF_SIZE)
                    {
                        throw new Exception("IPP name larger than 32767 bytes.");
                    }

                    // A zero-length name means another value for head; member names and
                    // end-collection are excluded because their name is always empty.
                    if (length == 0 && tag != IppTag.IPP_TAG_MEMBERNAME && tag != IppTag.IPP_TAG_END_COLLECTION)
                    {
                        // A nameless value with no earlier attribute in this group is malformed.
                        if (head == null)
                        {
                            throw new Exception("IPP attribute has no name.");
                        }

                        current = head;

                        // The comparisons below use only the bits inside IPP_TAG_CUPS_MASK.
                        IppTag valuetag = current.ValueTag & IppTag.IPP_TAG_CUPS_MASK;

                        // Zero means head came from a memberAttrName item and has no type yet, so
                        // the first value's tag becomes its type.
                        if (valuetag == 0)
                        {
                            current.ValueTag = tag;
                        }
                        else if (valuetag == IppTag.IPP_TAG_TEXTLANG || valuetag == IppTag.IPP_TAG_NAMELANG || (valuetag >= IppTag.IPP_TAG_TEXTLANG_PP && valuetag <= IppTag.IPP_TAG_NAMELANG_DOC))
                        {
                            // A language-tagged attribute accepts only other language-tagged
                            // values or no-value; anything else throws.
                            if (tag != IppTag.IPP_TAG_TEXTLANG && tag != IppTag.IPP_TAG_NAMELANG && (tag < IppTag.IPP_TAG_TEXTLANG_PP || tag > IppTag.IPP_TAG_NAMELANG_DOC) && tag != IppTag.IPP_TAG_NOVALUE)
                            {
                                throw new Exception("IPP attribute with incompatible value tags.");
                            }

                            if (valuetag != tag)
                            {
                                // When the new tag is NOVALUE, SetValueTag drops the stored values
                                // and retypes the attribute, and the out-of-band case below then
                                // stores nothing for the empty value.
                                ipp.SetValueTag(current, tag);
                            }
                        }
                        else if (valuetag == IppTag.IPP_TAG_INTEGER || valuetag == IppTag.IPP_TAG_RANGE)
                        {
                            // An integer attribute may grow into a range attribute: on its first
                            // range value SetValueTag turns each stored integer n into n-n, e.g. 5
                            // becomes 5-5.
                            switch (tag)
                            {
                                case IppTag.IPP_TAG_INTEGER:
                                case IppTag.IPP_TAG_RANGE:
                                    if (valuetag == IppTag.IPP_TAG_INTEGER && tag == IppTag.IPP_TAG_RANGE)
                                    {
                                        ipp.SetValueTag(current, IppTag.IPP_TAG_RANGE);
                                    }
                                    break;
                                default:
                                    throw new Exception("IPP attribute with incompatible value tags.");
                            }
                        }
                        else if (valuetag != tag)
                        {
                            // Every other type must repeat the attribute's tag exactly.
                            throw new Exception("IPP attribute with incompatible value tags.");
                        }
                    }
                    else if (tag == IppTag.IPP_TAG_MEMBERNAME)
                    {
                        // A memberAttrName item carries the member's name in its value, never in
                        // its name field.
                        if (length != 0)
                        {
                            throw new Exception("IPP member name is not empty.");
                        }

                        // The member is created without a name or type; the name arrives in this
                        // item's value and the type with the next item, whose empty name routes it
                        // through the additional-value branch above.
                        ipp.Add(new IppAttribute
                        {
                            GroupTag = groupTag,
                            ValueTag = IppTag.IPP_TAG_ZERO
                        });

                        // Add appends, so Last is the attribute just added, and both current and
                        // head point at it.
                        current = head = ipp.Last;
                    }
                    else if (tag != IppTag.IPP_TAG_END_COLLECTION)
                    {
                        // A named value starts a new attribute typed by its tag.
                        ipp.Add(new IppAttribute
                        {
                            Name = Extension.ReadUTF8(strm, length),
                            GroupTag = groupTag,
                            ValueTag = tag
                        });

                        current = head = ipp.Last;
                    }
                    else
                    {
                        // End-collection has no attribute of its own; the value switch below
                        // returns after checking that its value is empty.
                        current = null;
                    }

                    // The value length is read for every non-group tag, including member names and
                    // end-collection.
                    length = Extension.NetworkByteOrder(Extension.ReadUInt16(strm));

                    if (length >= IPP_BUF_SIZE)
                    {
                        throw new Exception("IPP value larger than 32767 bytes.");
                    }

                    // Each case checks the length its type requires before reading, so a wrong
                    // length throws instead of misaligning the stream.
                    switch (tag)
                    {
                        case IppTag.IPP_TAG_INTEGER:
                        case IppTag.IPP_TAG_ENUM:
                            if (length != 4)
                            {
                                throw new Exception("IPP value not 4 bytes.");
                            }

                            // An integer that joins a range attribute becomes a one-point range,
                            // as SetValueTag turns the integers before a range.
                            var integer = Extension.NetworkByteOrder(Extension.ReadInt32(strm));
                            if ((current.ValueTag & IppTag.IPP_TAG_CUPS_MASK) == IppTag.IPP_TAG_RANGE)
                                current.Add(new IppRange { Lower = integer, Upper = integer });
                            else
                                current.Add(integer);
                            break;
                        case IppTag.IPP_TAG_BOOLEAN:
                            if (length != 1)
                            {
                                throw new Exception("IPP value not 1 byte.");
                            }

                            // One byte; any nonzero byte reads as true.
                            current.Add(Convert.ToBoolean(strm.ReadByte()));
                            break;
                        case IppTag.IPP_TAG_UNSUPPORTED_VALUE:
                        case IppTag.IPP_TAG_DEFAULT:
                        case IppTag.IPP_TAG_UNKNOWN:
                        case IppTag.IPP_TAG_NOVALUE:
                        case IppTag.IPP_TAG_NOTSETTABLE:
                        case IppTag.IPP_TAG_DELETEATTR:
                        case IppTag.IPP_TAG_ADMINDEFINE:
                            // Out-of-band tags normally carry no data: when the attribute itself
                            // has this tag and the value is empty, nothing is stored, and a
                            // non-empty value retypes the attribute as text and keeps the string.
                            if (current.ValueTag == tag)
                            {
                                if (length == 0)
                                {
                                    break;
                                }

                                current.ValueTag = IppTag.IPP_TAG_TEXT;
                            }

                            // When current has a different tag, the value is stored as a string,
                            // or as null if it is empty.
                            current.Add(length > 0 ? Extension.ReadUTF8(strm, length) : null);
                            break;
                        case IppTag.IPP_TAG_TEXT:
                        case IppTag.IPP_TAG_NAME:
                        case IppTag.IPP_TAG_RESERVED_STRING:
                        case IppTag.IPP_TAG_KEYWORD:
                        case IppTag.IPP_TAG_URI:
                        case IppTag.IPP_TAG_URISCHEME:
                        case IppTag.IPP_TAG_CHARSET:
                        case IppTag.IPP_TAG_LANGUAGE:
                        case IppTag.IPP_TAG_MIMETYPE:
                            // String-like types are stored as decoded UTF-8 strings; an empty
                            // value becomes null, not an empty string.
                            current.Add(length > 0 ? Extension.ReadUTF8(strm, length) : null);
                            break;
                        case IppTag.IPP_TAG_DATE:
                            // Layout read here: year in 2 bytes, then month, day, hour, minute,
                            // second, deciseconds, a direction byte and the hours and minutes from
                            // UTC.
                            if (length != 11)
                            {
                                throw new Exception("IPP value not 11 bytes.");
                            }

                            byte[] bytes = Extension.ReadBytes(strm, 11);
                            int year = Lorvara.Net.Extension.NetworkByteOrder(BitConverter.ToUInt16(bytes, 0));

                            // The fields are first taken as UTC; out-of-range fields such as a
                            // month of zero make the DateTime constructor throw
                            // ArgumentOutOfRangeException, and the deciseconds byte at index 7 is
                            // ignored.
                            DateTime date = new DateTime(year, bytes[2], bytes[3], bytes[4], bytes[5], bytes[6], DateTimeKind.Utc);

                            // The offset is removed to reach UTC: a '-' direction adds it back,
                            // e.g. 10:00 at 5 hours behind UTC becomes 15:00, and any other
                            // direction byte subtracts it.
                            if (bytes[9] > 0 || bytes[10] > 0)
                            {
                                if (bytes[8] == (byte)'-')
                                {
                                    date = date.AddHours(bytes[9]).AddMinutes(bytes[10]);
                                }
                                else
                                {
                                    date = date.AddHours(-bytes[9]).AddMinutes(-bytes[10]);
                                }
                            }

                            current.Add(date);
                            break;
                        case IppTag.IPP_TAG_RESOLUTION:
                            if (length != 9)
                            {
                                throw new Exception("IPP value not 9 bytes.");
                            }

                            // Reads X, Y and the units byte in that order, matching the 9-byte
                            // check.
                            current.Add(new IppResolution
                            {
                                X = Extension.NetworkByteOrder(Extension.ReadInt32(strm)),
                                Y = Extension.NetworkByteOrder(Extension.ReadInt32(strm)),
                                Units = (IppUnits)strm.ReadByte()
                            });
                            break;
                        case IppTag.IPP_TAG_RANGE:
                            if (length != 8)
                            {
                                throw new Exception("IPP value not 8 bytes.");
                            }

                            current.Add(new IppRange
                            {
                                Lower = Extension.NetworkByteOrder(Extension.ReadInt32(strm)),
                                Upper = Extension.NetworkByteOrder(Extension.ReadInt32(strm))
                            });
                            break;
                        case IppTag.IPP_TAG_TEXTLANG:
                        case IppTag.IPP_TAG_NAMELANG:
                            {
                                // Four bytes is the smallest possible value: two 2-byte length
                                // fields with empty language and text.
                                if (length < 4)
                                {
                                    throw new Exception("IPP value less than 4 bytes.");
                                }

                                // The whole value is read first and then split into a 2-byte
                                // language length, the language, a 2-byte text length and the
                                // text; e.g. "en" and "Hi" give 2+2+2+2 = 8 bytes.
                                bytes = Extension.ReadBytes(strm, length);

                                int index = 0;

                                length = Extension.NetworkByteOrder(BitConverter.ToUInt16(bytes, index));
                                index += 2;

                                if (length > bytes.Length - index)
                                {
                                    throw new Exception("IPP language length overflows value.");
                                }

                                // A language of 64 bytes or more is rejected.
                                if (length >= IPP_MAX_LANGUAGE)
                                {
                                    throw new Exception("IPP language length too large.");
                                }

                                string lang = System.Text.Encoding.UTF8.GetString(bytes, index, length);
                                index += length;

                                length = Extension.NetworkByteOrder(BitConverter.ToUInt16(bytes, index));
                                index += 2;

                                if (length > bytes.Length - index)
                                {
                                    throw new Exception("IPP language length overflows value.");
                                }

                                string text = System.Text.Encoding.UTF8.GetString(bytes, index, length);

                                current.Add(new IppString
                                {
                                    Language = lang,
                                    Text = text
                                });
                                break;
                            }
                        case IppTag.IPP_TAG_BEGIN_COLLECTION:
                            // A begin-collection carries an empty value, and its members follow as
                            // separate items.
                            if (length > 0)
                            {
                                throw new Exception("IPP value not 0 bytes.");
                            }

                            // Each nesting level recurses, so this throws
                            // InsufficientExecutionStackException before deeply nested input can
                            // overflow the stack.
                            System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();

                            // The nested call reads up to and including the matching
                            // end-collection, then this loop continues with the next item of the
                            // outer list.
                            current.Add(IppCollection.ReadFrom(strm, new IppCollection()));
                            break;
                        case IppTag.IPP_TAG_END_COLLECTION:
                            if (length > 0)
                            {
                                throw new Exception("IPP value not 0 bytes.");
                            }

                            // Returning here ends the nested call that a begin-collection started.
                            return ipp;
                        case IppTag.IPP_TAG_MEMBERNAME:
                            if (current == null)
                            {
                                throw new Exception("IPP memberName with no attribute.");
                            }
                            else if (length == 0)
                            {
                                throw new Exception("IPP memberName value is empty.");
                            }

                            // The value supplies the name of the member created above; its type
                            // comes with the next item.
                            current.Name = Extension.ReadUTF8(strm, length);
                            break;
                        default:
                            // Octet strings and unknown tags keep their raw bytes; an empty value
                            // is stored as null.
                            if (tag == IppTag.IPP_TAG_STRING && length > IPP_MAX_LENGTH)
                            {
                                throw new Exception("IPP octet length too large.");
                            }

                            if (length > 0)
                            {
                                current.Add(Extension.ReadBytes(strm, length));
                            }
                            else
                            {
                                current.Add(null);
                            }
                            break;
                    }
                }
            }

            // Reached at end of stream or at the end tag; a nested call that gets here found no
            // end-collection.
            return ipp;
        }

        /// <summary>
        /// Used to change tag and type from tag created by Add/Insert methods
        /// Should mainly be used for IPP_TAG_UNSUPPORTED_VALUE, IPP_TAG_NAME, IPP_TAG_TEXTLANG, IPP_TAG_NAMELANG only at this time
        /// </summary>
        private bool SetValueTag(IppAttribute attribute, IppTag valueTag)
        {
            // Returns false when the change isn't allowed, leaving the attribute as it was, and
            // true when the tag already matches or was changed.
            if (attribute == null)
            {
                return false;
            }

            if (attribute.ValueTag == valueTag)
            {
                return true;
            }

            // The source type is compared with the mask applied, while the target valueTag is
            // compared as given.
            IppTag attTag = attribute.ValueTag & IppTag.IPP_TAG_CUPS_MASK;

            switch (valueTag)
            {
                case IppTag.IPP_TAG_UNSUPPORTED_VALUE:
                case IppTag.IPP_TAG_DEFAULT:
                case IppTag.IPP_TAG_UNKNOWN:
                case IppTag.IPP_TAG_NOVALUE:
                case IppTag.IPP_TAG_NOTSETTABLE:
                case IppTag.IPP_TAG_DELETEATTR:
                case IppTag.IPP_TAG_ADMINDEFINE:

                    // Out-of-band tags carry no values, so the existing ones are dropped.
                    attribute.Clear();

                    attribute.ValueTag = valueTag;
                    break;
                case IppTag.IPP_TAG_RANGE:
                    if (attTag != IppTag.IPP_TAG_INTEGER)
                    {
                        return false;
                    }

                    // Each value is cast to int and replaced in place, e.g. integers 3 and 7
                    // become ranges 3-3 and 7-7.
                    for (int i = 0; i < attribute.Count; i++)
                    {
                        attribute[i] = new IppRange
                        {
                            Lower = (int)attribute[i],
                            Upper = (int)attribute[i]
                        };
                    }

                    attribute.ValueTag = IppTag.IPP_TAG_RANGE;
                    break;
                case IppTag.IPP_TAG_NAME:
                    if (attTag != IppTag.IPP_TAG_KEYWORD && attTag != IppTag.IPP_TAG_URI && attTag != IppTag.IPP_TAG_URISCHEME && attTag != IppTag.IPP_TAG_LANGUAGE && attTag != IppTag.IPP_TAG_MIMETYPE)
                    {
                        return false;
                    }

                    // Bits outside the mask are kept, and only the masked part becomes NAME.
                    attribute.ValueTag = IppTag.IPP_TAG_NAME | (attribute.ValueTag & ~IppTag.IPP_TAG_CUPS_MASK);
                    break;
                case IppTag.IPP_TAG_TEXTLANG:
                case IppTag.IPP_TAG_NAMELANG:
                    // nameWithLanguage accepts the name-like string types, and textWithLanguage
                    // accepts only text.
                    if (valueTag == IppTag.IPP_TAG_NAMELANG && attTag != IppTag.IPP_TAG_NAME && attTag != IppTag.IPP_TAG_KEYWORD && attTag != IppTag.IPP_TAG_URI && attTag != IppTag.IPP_TAG_URISCHEME && attTag != IppTag.IPP_TAG_LANGUAGE && attTag != IppTag.IPP_TAG_MIMETYPE)
                    {
                        return false;
                    }
                    else if (valueTag == IppTag.IPP_TAG_TEXTLANG && attTag != IppTag.IPP_TAG_TEXT)
                    {
                        return false;
                    }

                    // The language follows the attributes-natural-language attribute, which stands
                    // second in a message, else defaults to "en". Values must already be IppString
                    // or the casts throw; the language attribute holds a plain string.
                    if (Count > 1 && String.Equals(this[1].Name, "attributes-natural-language", StringComparison.InvariantCulture))
                    {
                        ((IppString)attribute[0]).Language = Convert.ToString(this[1][0], System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        ((IppString)attribute[0]).Language = "en";
                    }

                    // Every value gets the first value's language, so the attribute carries a
                    // single language.
                    for (int i = 1; i < attribute.Count; i++)
                    {
                        ((IppString)attribute[i]).Language = ((IppString)attribute[0]).Language;
                    }

                    attribute.ValueTag = valueTag;
                    break;
                case IppTag.IPP_TAG_KEYWORD:
                    if (attTag != IppTag.IPP_TAG_NAME && attTag != IppTag.IPP_TAG_NAMELANG)
                    {
                        return false;
                    }
                    break;
                default:
                    // Any other target tag is refused.
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Writes the attributes in list order. With root true, each attribute is written as value
        /// tag, name and values, with a group tag first whenever the group changes, and the list
        /// ends with IPP_TAG_END. With root false, each attribute becomes a memberAttrName item
        /// followed by its values, and the list ends with an end-collection item. Numbers are
        /// written big-endian via NetworkByteOrder.
        /// </summary>
        protected virtual void WriteTo(Stream strm, bool root)
        {
            // Starting at zero means the first non-zero group always emits its tag.
            IppTag group = IppTag.IPP_TAG_ZERO;

            foreach (var ipp in this)
            {
                if (root)
                {
                    // E.g. attributes in groups A, A, zero, A give the A tag, two attributes, a
                    // skipped separator, then the A tag again before the last attribute.
                    if (group != ipp.GroupTag)
                    {
                        group = ipp.GroupTag;

                        // Separators are never written; setting group to zero makes the next real
                        // attribute emit its group tag.
                        if (group == IppTag.IPP_TAG_ZERO)
                        {
                            continue;
                        }

                        strm.WriteByte((byte)group);
                    }
                    else if (ipp.GroupTag == IppTag.IPP_TAG_ZERO)
                    {
                        // A zero-group attribute that follows another one is skipped as well.
                        continue;
                    }
                }

                // The name is encoded once for both forms; Encoding.GetBytes throws on a null
                // name.
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(ipp.Name);

                if (root)
                {
                    if (bytes.Length > IppCollection.IPP_MAX_LENGTH - 6)
                    {
                        throw new Exception("Attribute name too long");
                    }

                    // Tags above 0xFF don't fit one byte, so they are written as 0x7F followed by
                    // the full tag as a 4-byte integer.
                    if (ipp.ValueTag > (IppTag)0xFF)
                    {
                        strm.WriteByte(0x7F);
                        Lorvara.Net.Extension.WriteInt32(strm, Lorvara.Net.Extension.NetworkByteOrder((int)ipp.ValueTag));
                    }
                    else
                    {
                        strm.WriteByte((byte)ipp.ValueTag);
                    }

                    // Name length, then the name bytes; an empty name would be read back as
                    // another value of the previous attribute.
                    Lorvara.Net.Extension.WriteInt16(strm, Lorvara.Net.Extension.NetworkByteOrder((short)bytes.Length));
                    Lorvara.Net.Extension.WriteBytes(strm, bytes);
                }
                else
                {
                    if (bytes.Length > IppCollection.IPP_MAX_LENGTH - 10)
                    {
                        throw new Exception("Attribute name too long");
                    }

                    // Member form: the memberAttrName tag with an empty name and the member's name
                    // as its value, then the value tag with an empty name; ReadFrom rebuilds the
                    // member from exactly this sequence.
                    strm.WriteByte((byte)IppTag.IPP_TAG_MEMBERNAME);
                    Lorvara.Net.Extension.WriteInt16(strm, 0);
                    Lorvara.Net.Extension.WriteInt16(strm, Lorvara.Net.Extension.NetworkByteOrder((Int16)bytes.Length));
                    Lorvara.Net.Extension.WriteBytes(strm, bytes);

                    if (ipp.ValueTag > (IppTag)0xFF)
                    {
                        strm.WriteByte(0x7F);
                        Lorvara.Net.Extension.WriteInt32(strm, Lorvara.Net.Extension.NetworkByteOrder((int)ipp.ValueTag));
                    }
                    else
                    {
                        strm.WriteByte((byte)ipp.ValueTag);
                    }

                    Lorvara.Net.Extension.WriteInt16(strm, 0);
                }

                // Values are written by masked type, and each value after the first repeats the
                // value tag with an empty name, which ReadFrom reads as another value of the same
                // attribute.
                switch (ipp.ValueTag & IppTag.IPP_TAG_CUPS_MASK)
                {
                    case IppTag.IPP_TAG_UNSUPPORTED_VALUE:
                    case IppTag.IPP_TAG_DEFAULT:
                    case IppTag.IPP_TAG_UNKNOWN:
                    case IppTag.IPP_TAG_NOVALUE:
                    case IppTag.IPP_TAG_NOTSETTABLE:
                    case IppTag.IPP_TAG_DELETEATTR:
                    case IppTag.IPP_TAG_ADMINDEFINE:
                        /* write zero length */
                        Lorvara.Net.Extension.WriteInt16(strm, 0);
                        break;
                    case IppTag.IPP_TAG_INTEGER:
                    case IppTag.IPP_TAG_ENUM:
                        for (int i = 0; i < ipp.Count; i++)
                        {
                            if (i > 0)
                            {
                                strm.WriteByte((byte)ipp.ValueTag);
                                Lorvara.Net.Extension.WriteInt16(strm, 0);
                            }

                            // Fixed length 4, then the value passed through Convert.ToInt32, so
                            // any numeric value that fits an int is accepted.
                            Lorvara.Net.Extension.WriteInt16(strm, Lorvara.Net.Extension.NetworkByteOrder((short)4));
                            Lorvara.Net.Extension.WriteInt32(strm, Lorvara.Net.Extension.NetworkByteOrder(Convert.ToInt32(ipp[i], System.Globalization.CultureInfo.InvariantCulture)));
                        }
                        break;
                    case IppTag.IPP_TAG_BOOLEAN:
                        for (int i = 0; i < ipp.Count; i++)
                        {
                            if (i > 0)
                            {
                                strm.WriteByte((byte)ipp.ValueTag);
                                Lorvara.Net.Extension.WriteInt16(strm, 0);
                            }

                            Lorvara.Net.Extension.WriteInt16(strm, Lorvara.Net.Extension.NetworkByteOrder((short)1));
                            // Convert.ToByte of a bool writes 1 or 0.
                            strm.WriteByte(Convert.ToByte(Convert.ToBoolean(ipp[i], System.Globalization.CultureInfo.InvariantCulture)));
                        }
                        break;
                    case IppTag.IPP_TAG_TEXT:
                    case IppTag.IPP_TAG_NAME:
                    case IppTag.IPP_TAG_RESERVED_STRING:
                    case IppTag.IPP_TAG_KEYWORD:
                    case IppTag.IPP_TAG_URI:
                    case IppTag.IPP_TAG_URISCHEME:
                    case IppTag.IPP_TAG_CHARSET:
                    case IppTag.IPP_TAG_LANGUAGE:
                    case IppTag.IPP_TAG_MIMETYPE:
                        for (int i = 0; i < ipp.Count; i++)
                        {
                            if (i > 0)
                            {
                                strm.WriteByte((byte)ipp.ValueTag);
                                Lorvara.Net.Extension.WriteInt16(strm, 0);
                            }

                            // A null value ends up as zero bytes, which is written as a
                            // zero-length value that ReadFrom reads back as null.
                            bytes = System.Text.Encoding.UTF8.GetBytes(Convert.ToString(ipp[i], System.Globalization.CultureInfo.InvariantCulture) ?? "");

                            // The limit applies to encoded bytes, not characters, so multi-byte
                            // UTF-8 characters count in full.
                            if (bytes.Length > IppCollection.IPP_MAX_LENGTH)
                            {
                                throw new Exception("String too long");
                            }

                            Lorvara.Net.Extension.WriteInt16(strm, Lorvara.Net.Extension.NetworkByteOrder((short)bytes.Length));

                            if (bytes.Length > 0)
                            {
                                Lorvara.Net.Extension.WriteBytes(strm, bytes);
                            }
                        }
                        break;
                    case IppTag.IPP_TAG_DATE:
                        for (int i = 0; i < ipp.Count; i++)
                        {
                            if (i > 0)
                            {
                                strm.WriteByte((byte)ipp.ValueTag);
                                Lorvara.Net.Extension.WriteInt16(strm, 0);
                            }

                            // Values must be DateTime; ToUniversalTime treats Unspecified and
                            // Local kinds as local time.
                            DateTime d = (DateTime)ipp[i];
                            DateTime t = d.ToUniversalTime();

                            Lorvara.Net.Extension.WriteInt16(strm, Lorvara.Net.Extension.NetworkByteOrder((short)11));
                            Lorvara.Net.Extension.WriteInt16(strm, Lorvara.Net.Extension.NetworkByteOrder((short)t.Year));
                            strm.WriteByte((byte)t.Month);
                            strm.WriteByte((byte)t.Day);
                            strm.WriteByte((byte)t.Hour);
                            strm.WriteByte((byte)t.Minute);
                            strm.WriteByte((byte)t.Second);
                            // Deciseconds 0, direction '-' and an offset of 0:00, so ReadFrom
                            // applies no adjustment and returns the same UTC time truncated to
                            // whole seconds.
                            strm.WriteByte(0);
                            strm.WriteByte((byte)'-');
                            strm.WriteByte(0);
                            strm.WriteByte(0);
                        }
                        break;
                    case IppTag.IPP_TAG_RESOLUTION:
                        for (int i = 0; i < ipp.Count; i++)
                        {
                            if (i > 0)
                            {
                                strm.WriteByte((byte)ipp.ValueTag);
                                Lorvara.Net.Extension.WriteInt16(strm, 0);
                            }

                            var r = (IppResolution)ipp[i];

                            Lorvara.Net.Extension.WriteInt16(strm, Lorvara.Net.Extension.NetworkByteOrder((short)9));
                            Lorvara.Net.Extension.WriteInt32(strm, Lorvara.Net.Extension.NetworkByteOrder(r.X));
                            Lorvara.Net.Extension.WriteInt32(strm, Lorvara.Net.Extension.NetworkByteOrder(r.Y));
                            strm.WriteByte((byte)r.Units);
                        }
                        break;
                    case IppTag.IPP_TAG_RANGE:
                        for (int i = 0; i < ipp.Count; i++)
                        {
                            if (i > 0)
                            {
                                strm.WriteByte((byte)ipp.ValueTag);
                                Lorvara.Net.Extension.WriteInt16(strm, 0);
                            }

                            var r = (IppRange)ipp[i];

                            Lorvara.Net.Extension.WriteInt16(strm, Lorvara.Net.Extension.NetworkByteOrder((short)8));
                            Lorvara.Net.Extension.WriteInt32(strm, Lorvara.Net.Extension.NetworkByteOrder(r.Lower));
                            Lorvara.Net.Extension.WriteInt32(strm, Lorvara.Net.Extension.NetworkByteOrder(r.Upper));
                        }
                        break;
                    case IppTag.IPP_TAG_TEXTLANG:
                    case IppTag.IPP_TAG_NAMELANG:
                        for (int i = 0; i < ipp.Count; i++)
                        {
                            if (i > 0)
                            {
                                strm.WriteByte((byte)ipp.ValueTag);
                                Lorvara.Net.Extension.WriteInt16(strm, 0);
                            }

                            var s = (IppString)ipp[i];

                            bytes = System.Text.Encoding.UTF8.GetBytes(s.Language ?? "");
                            var vbytes = System.Text.Encoding.UTF8.GetBytes(s.Text ?? "");

                            // The value length covers both length fields and both strings, e.g.
                            // "en" and "Hello" give 2+2+2+5 = 11.
                            int valuelength = 2 + 2 + bytes.Length + vbytes.Length;

                            if (valuelength > IppCollection.IPP_MAX_LENGTH)
                            {
                                throw new Exception("text/nameWithLanguage value too long");
                            }

                            Lorvara.Net.Extension.WriteInt16(strm, Lorvara.Net.Extension.NetworkByteOrder((short)valuelength));
                            Lorvara.Net.Extension.WriteInt16(strm, Lorvara.Net.Extension.NetworkByteOrder((short)bytes.Length));

                            if (bytes.Length > 0)
                            {
                                Lorvara.Net.Extension.WriteBytes(strm, bytes);
                            }

                            Lorvara.Net.Extension.WriteInt16(strm, Lorvara.Net.Extension.NetworkByteOrder((short)vbytes.Length));

                            if (vbytes.Length > 0)
                            {
                                Lorvara.Net.Extension.WriteBytes(strm, vbytes);
                            }
                        }
                        break;
                    case IppTag.IPP_TAG_BEGIN_COLLECTION:
                        for (int i = 0; i < ipp.Count; i++)
                        {
                            if (i > 0)
                            {
                                strm.WriteByte((byte)ipp.ValueTag);
                                Lorvara.Net.Extension.WriteInt16(strm, 0);
                            }

                            // The begin-collection value is empty, and the nested WriteTo writes
                            // the members and its own end-collection.
                            Lorvara.Net.Extension.WriteInt16(strm, 0);

                            ((IppCollection)ipp[i]).WriteTo(strm, false);
                        }
                        break;
                    default:
                        for (int i = 0; i < ipp.Count; i++)
                        {
                            if (i > 0)
                            {
                                strm.WriteByte((byte)ipp.ValueTag);
                                Lorvara.Net.Extension.WriteInt16(strm, 0);
                            }

                            // Default types hold raw byte arrays, and a null array is sent as a
                            // zero-length value.
                            bytes = (byte[])ipp[i];

                            int length = bytes == null ? 0 : bytes.Length;

                            if (length > IppCollection.IPP_MAX_LENGTH)
                            {
                                throw new Exception("Data length too long");
                            }

                            Lorvara.Net.Extension.WriteInt16(strm, Lorvara.Net.Extension.NetworkByteOrder((short)length));

                            if (length > 0)
                            {
                                Lorvara.Net.Extension.WriteBytes(strm, bytes);
                            }
                        }
                        break;
                }
            }

            if (root)
            {
                // A root list ends with the single end-of-attributes byte.
                strm.WriteByte((byte)IppTag.IPP_TAG_END);
            }
            else
            {
                // A nested list ends with end-collection followed by an empty name and an empty
                // value, the two lengths ReadFrom reads before returning.
                strm.WriteByte((byte)IppTag.IPP_TAG_END_COLLECTION);
                Lorvara.Net.Extension.WriteInt16(strm, 0);
                Lorvara.Net.Extension.WriteInt16(strm, 0);
            }
        }
    }
}
