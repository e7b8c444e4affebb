using System;
using System.Linq;

namespace Lorvara.Net
{
	/// <summary>
	/// Lazily reads one attribute from an Ipp set and converts it on first access. The result is
	/// cached until Invalidate is called.
	/// </summary>
	public class IppProperty<T>
	{
		private Ipp mIpp;
		private string mProperty;
		private Func<object, T> mConvert;
		private bool mHasData;
		private object mData;

		public IppProperty(Ipp ipp, string property, Func<object, T> convert)
		{
			this.mIpp = ipp;
			mProperty = property;
			this.mConvert = convert;
		}

		/// <summary>
		/// Wraps a fixed value with no attribute set behind it, so it is never loaded or converted.
		/// </summary>
		private IppProperty(object data)
		{
			this.mHasData = true;
			this.mData = data;
		}

		private void LoadData(bool isArray)
		{
			// The first access fixes the cached shape, single value or array. Call Invalidate
			// before reading the other shape.
			if (!mHasData)
			{
				mHasData = true;
				IppAttribute a = mIpp.FirstOrDefault(x => string.Equals(x.Name, mProperty, StringComparison.InvariantCulture));
				if (a == null)
				{
					// An array view of a missing attribute is null, not a boxed default(T).
					mData = isArray ? null : (object)default(T);
				}
				else
				{
					if (isArray)
					{
						mData = a.Select(x => mConvert(x)).ToArray();
					}
					else
					{
						// Only the first item is converted. An attribute with no items passes null
						// to the converter.
						mData = mConvert(a.FirstOrDefault());
					}
				}
			}
		}

		/// <summary>
		/// The next read looks the attribute up again in the current set; a fixed value has no set
		/// and stays.
		/// </summary>
		public void Invalidate()
		{
			mHasData = mIpp == null;
		}

		public static implicit operator IppProperty<T>(T arg)
		{
			return new IppProperty<T>(arg);
		}

		public static implicit operator T(IppProperty<T> arg)
		{
			if (arg == null)
				return default(T);
			arg.LoadData(false);
			return (T)arg.mData;
		}

		public static implicit operator IppProperty<T>(T[] arg)
		{
			return new IppProperty<T>(arg);
		}

		public static implicit operator T[] (IppProperty<T> arg)
		{
			if (arg == null)
				return null;
			arg.LoadData(true);
			return (T[])arg.mData;
		}
	}
}
