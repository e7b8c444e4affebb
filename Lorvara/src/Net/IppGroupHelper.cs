/*
 * Pins one IppCollection and one group tag so attributes can be added or inserted in a chain
 * without repeating the group. Every method forwards its arguments to the collection method of the
 * same name, with the stored group tag after the name, then returns the helper itself. The helper
 * keeps no attributes of its own, so everything it adds goes straight into the collection it was
 * given. For example, new IppGroupHelper(ipp, IppTag.IPP_TAG_PRINTER).AddKeyword("sides-default",
 * "one-sided").AddInteger("copies-default", 1) adds two printer-group attributes in call order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq.Expressions;

namespace Lorvara.Net
{
	public class IppGroupHelper
	{
		/// <summary>
		/// Set once in the constructor and never changed, so every call on one helper targets the
		/// same collection and group.
		/// </summary>
		private IppCollection mIpp;
		private IppTag mGroupTag;

		/// <summary>
		/// Stores both arguments without checks. Several helpers, one per group, can wrap the same
		/// collection.
		/// </summary>
		public IppGroupHelper(IppCollection ipp, IppTag group)
		{
			mIpp = ipp;
			mGroupTag = group;
		}

		/// <summary>
		/// The params arrays let values be written inline. A call with only a name passes an empty
		/// array on to the collection.
		/// </summary>
		public IppGroupHelper AddInteger(string name, params int[] values)
		{
			mIpp.AddInteger(name, mGroupTag, values);
			// Returning the helper is what makes chaining possible; callers may also ignore the
			// return value.
			return this;
		}

		public IppGroupHelper AddBoolean(string name, params bool[] values)
		{
			mIpp.AddBoolean(name, mGroupTag, values);
			return this;
		}

		public IppGroupHelper AddEnum(string name, params int[] values)
		{
			mIpp.AddEnum(name, mGroupTag, values);
			return this;
		}

		public IppGroupHelper AddText(string name, params string[] values)
		{
			mIpp.AddText(name, mGroupTag, values);
			return this;
		}

		public IppGroupHelper AddTextLang(string name, params IppString[] values)
		{
			mIpp.AddTextLang(name, mGroupTag, values);
			return this;
		}

		public IppGroupHelper AddName(string name, params string[] values)
		{
			mIpp.AddName(name, mGroupTag, values);
			return this;
		}

		public IppGroupHelper AddNameLang(string name, params IppString[] values)
		{
			mIpp.AddNameLang(name, mGroupTag, values);
			return this;
		}

		public IppGroupHelper AddKeyword(string name, params string[] values)
		{
			mIpp.AddKeyword(name, mGroupTag, values);
			return this;
		}

		public IppGroupHelper AddUri(string name, params string[] values)
		{
			mIpp.AddUri(name, mGroupTag, values);
			return this;
		}

		public IppGroupHelper AddUriScheme(string name, params string[] values)
		{
			mIpp.AddUriScheme(name, mGroupTag, values);
			return this;
		}

		public IppGroupHelper AddCharset(string name, params string[] values)
		{
			mIpp.AddCharset(name, mGroupTag, values);
			return this;
		}

		public IppGroupHelper AddLanguage(string name, params string[] values)
		{
			mIpp.AddLanguage(name, mGroupTag, values);
			return this;
		}

		public IppGroupHelper AddMimeType(string name, params string[] values)
		{
			mIpp.AddMimeType(name, mGroupTag, values);
			return this;
		}

		public IppGroupHelper AddDateTime(string name, params DateTime[] values)
		{
			mIpp.AddDateTime(name, mGroupTag, values);
			return this;
		}

		public IppGroupHelper AddResolution(string name, params IppResolution[] values)
		{
			mIpp.AddResolution(name, mGroupTag, values);
			return this;
		}

		public IppGroupHelper AddRange(string name, params IppRange[] values)
		{
			mIpp.AddRange(name, mGroupTag, values);
			return this;
		}

		/// <summary>
		/// The two AddCollection overloads are chosen by element type. IppAttribute arguments reach
		/// the collection's attribute overload, and IppCollection arguments reach its collection
		/// overload.
		/// </summary>
		public IppGroupHelper AddCollection(string name, params IppAttribute[] values)
		{
			mIpp.AddCollection(name, mGroupTag, values);
			return this;
		}

		public IppGroupHelper AddCollection(string name, params IppCollection[] values)
		{
			mIpp.AddCollection(name, mGroupTag, values);
			return this;
		}

		/// <summary>
		/// A string argument binds to this overload because string is more specific than object or
		/// IEnumerable. An array or list binds to the IEnumerable overload. Other values, such as
		/// an int or an enum, bind to the object overload.
		/// </summary>
		public IppGroupHelper Add(string name, IppTag valueTag, string value)
		{
			mIpp.Add(name, mGroupTag, valueTag, value);
			return this;
		}

		public IppGroupHelper Add(string name, IppTag valueTag, object value)
		{
			mIpp.Add(name, mGroupTag, valueTag, value);
			return this;
		}

		public IppGroupHelper Add(string name, IppTag valueTag, IEnumerable values)
		{
			mIpp.Add(name, mGroupTag, valueTag, values);
			return this;
		}

		/// <summary>
		/// The helper does not offset the index by group. The index reaches the collection's Insert
		/// methods exactly as given.
		/// </summary>
		public IppGroupHelper InsertInteger(int index, string name, params int[] values)
		{
			mIpp.InsertInteger(index, name, mGroupTag, values);
			return this;
		}

		public IppGroupHelper InsertBoolean(int index, string name, params bool[] values)
		{
			mIpp.InsertBoolean(index, name, mGroupTag, values);
			return this;
		}

		public IppGroupHelper InsertEnum(int index, string name, params int[] values)
		{
			mIpp.InsertEnum(index, name, mGroupTag, values);
			return this;
		}

		public IppGroupHelper InsertText(int index, string name, params string[] values)
		{
			mIpp.InsertText(index, name, mGroupTag, values);
			return this;
		}

		public IppGroupHelper InsertTextLang(int index, string name, params IppString[] values)
		{
			mIpp.InsertTextLang(index, name, mGroupTag, values);
			return this;
		}

		public IppGroupHelper InsertName(int index, string name, params string[] values)
		{
			mIpp.InsertName(index, name, mGroupTag, values);
			return this;
		}

		public IppGroupHelper InsertNameLang(int index, string name, params IppString[] values)
		{
			mIpp.InsertNameLang(index, name, mGroupTag, values);
			return this;
		}

		public IppGroupHelper InsertKeyword(int index, string name, params string[] values)
		{
			mIpp.InsertKeyword(index, name, mGroupTag, values);
			return this;
		}

		public IppGroupHelper InsertUri(int index, string name, params string[] values)
		{
			mIpp.InsertUri(index, name, mGroupTag, values);
			return this;
		}

		public IppGroupHelper InsertUriScheme(int index, string name, params string[] values)
		{
			mIpp.InsertUriScheme(index, name, mGroupTag, values);
			return this;
		}

		public IppGroupHelper InsertCharset(int index, string name, params string[] values)
		{
			mIpp.InsertCharset(index, name, mGroupTag, values);
			return this;
		}

		public IppGroupHelper InsertLanguage(int index, string name, params string[] values)
		{
			mIpp.InsertLanguage(index, name, mGroupTag, values);
			return this;
		}

		public IppGroupHelper InsertMimeType(int index, string name, params string[] values)
		{
			mIpp.InsertMimeType(index, name, mGroupTag, values);
			return this;
		}

		public IppGroupHelper InsertDateTime(int index, string name, params DateTime[] values)
		{
			mIpp.InsertDateTime(index, name, mGroupTag, values);
			return this;
		}

		public IppGroupHelper InsertResolution(int index, string name, params IppResolution[] values)
		{
			mIpp.InsertResolution(index, name, mGroupTag, values);
			return this;
		}

		public IppGroupHelper InsertRange(int index, string name, params IppRange[] values)
		{
			mIpp.InsertRange(index, name, mGroupTag, values);
			return this;
		}

		public IppGroupHelper InsertCollection(int index, string name, params IppAttribute[] values)
		{
			mIpp.InsertCollection(index, name, mGroupTag, values);
			return this;
		}

		public IppGroupHelper InsertCollection(int index, string name, params IppCollection[] values)
		{
			mIpp.InsertCollection(index, name, mGroupTag, values);
			return this;
		}

		/// <summary>
		/// Follows the same overload rules as the Add family: string first, then IEnumerable for
		/// arrays and lists, then object for anything else.
		/// </summary>
		public IppGroupHelper Insert(int index, string name, IppTag valueTag, string value)
		{
			mIpp.Insert(index, name, mGroupTag, valueTag, value);
			return this;
		}

		public IppGroupHelper Insert(int index, string name, IppTag valueTag, object value)
		{
			mIpp.Insert(index, name, mGroupTag, valueTag, value);
			return this;
		}

		public IppGroupHelper Insert(int index, string name, IppTag valueTag, IEnumerable values)
		{
			mIpp.Insert(index, name, mGroupTag, valueTag, values);
			return this;
		}
	}
}
