using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Lorvara.Net
{
	/// <summary>
	/// A file or directory of a virtual file tree, named by an absolute path with "/" separators.
	/// A new instance is the root; others are made from it, so they keep its settings. Instances
	/// are equal when their paths are.
	/// </summary>
	public abstract class VirtualFileOrDirectory<T> where T : VirtualFileOrDirectory<T>
	{
		public string Path { get; private set; } = "/";

		public string Name => Path.Substring(Path.LastIndexOf('/') + 1);

		public abstract bool Exists { get; }
		public abstract bool IsFile { get; }
		public abstract long Length { get; }
		public abstract DateTime LastWriteTime { get; }

		/// <summary>
		/// The parent directory; the root is its own parent.
		/// </summary>
		public T Parent => Navigate("..");

		public abstract IEnumerable<T> GetChildren();
		public abstract void MoveTo(T target);
		public abstract void Add(bool isFile);
		public abstract void Remove();
		public abstract Stream OpenOrCreateContentStream();
		public abstract Stream CreateNewContentStream();

		/// <summary>
		/// The entry at path, absolute or relative to this one; "." and ".." are resolved and
		/// never lead above the root.
		/// </summary>
		public T Navigate(string path)
		{
			var segments = new List<string>();
			if (!path.StartsWith("/"))
				segments.AddRange(Path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries));
			foreach (var segment in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
			{
				if (segment == "..")
				{
					if (segments.Count > 0)
						segments.RemoveAt(segments.Count - 1);
				}
				else if (segment != ".")
					segments.Add(segment);
			}
			var retVal = (VirtualFileOrDirectory<T>)MemberwiseClone();
			retVal.Path = "/" + string.Join("/", segments);
			return (T)retVal;
		}

		public static bool operator ==(VirtualFileOrDirectory<T> a, VirtualFileOrDirectory<T> b)
			=> ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && !ReferenceEquals(b, null) && a.Path == b.Path);

		public static bool operator !=(VirtualFileOrDirectory<T> a, VirtualFileOrDirectory<T> b) => !(a == b);

		public override bool Equals(object obj) => obj is VirtualFileOrDirectory<T> other && this == other;

		public override int GetHashCode() => Path.GetHashCode();
	}
}
