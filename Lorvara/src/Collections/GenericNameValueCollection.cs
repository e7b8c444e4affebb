using System;
using System.Collections.Generic;
using System.Linq;

namespace Lorvara.Collections {
    /// <summary>
    /// Names, each with one or more values of T in the order they were added.
    /// </summary>
    public class GenericNameValueCollection<T> {
        private readonly Dictionary<string, List<T>> mValues;

        public GenericNameValueCollection(IEqualityComparer<string> comparer) {
            mValues = new Dictionary<string, List<T>>(comparer);
        }

        /// <summary>
        /// The first value of the name, or default(T) when there is none; setting replaces all.
        /// </summary>
        public T this[string name] {
            get => mValues.TryGetValue(name, out var list) ? list[0] : default(T);
            set => mValues[name] = new List<T> { value };
        }

        public void Add(string name, T value) {
            if (mValues.TryGetValue(name, out var list))
                list.Add(value);
            else
                this[name] = value;
        }

        /// <summary>
        /// Every value of the name; empty, never null, when there is none.
        /// </summary>
        public IList<T> GetValues(string name)
            => mValues.TryGetValue(name, out var list) ? list.ToList() : new List<T>();
    }
}
