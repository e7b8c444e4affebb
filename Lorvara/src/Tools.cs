using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing.Imaging;
using System.Security.Cryptography;

namespace Lorvara
{
    /// <summary>
    /// General internal tools used more than once by internal functions.
    /// </summary>
    public static class Tools
    {
        /// <summary>
        /// Gets a unique list from 0-N <see cref="IEnumerable{T}"/>
        /// </summary>
        /// <typeparam name="T">The type of data the enumerable contains</typeparam>
        /// <param name="comparer">A <see cref="IEqualityComparer{T}"/> that determines if two <see cref="T"/> are equal.</param>
        /// <param name="arrays">An array of <see cref="IEnumerable{T}"/> to compare and determine uniqueness.</param>
        /// <returns>A <see cref="List{T}"/> with unique items.</returns>
        public static List<T> GetDistinctList<T>(IEqualityComparer<T> comparer, params IEnumerable<T>[] arrays)
        {
            // This adapts the comparer to a delegate so both overloads share one implementation.
            // Only Equals is used, so the comparer's GetHashCode never matters.
            return GetDistinctList<T>((x, y) => { return comparer.Equals(x, y); }, arrays);
        }

        /// <summary>
        /// Gets a unique list from 0-N <see cref="IEnumerable{T}"/>
        /// </summary>
        /// <typeparam name="T">The type of data the enumerable contains</typeparam>
        /// <param name="equalCompare">A <see cref="Func{T1,T2,TResult}"/> that determines if two <see cref="T"/> are equal.</param>
        /// <param name="arrays">An array of <see cref="IEnumerable{T}"/> to compare and determine uniqueness.</param>
        /// <returns>A <see cref="List{T}"/> with unique items.</returns>
        public static List<T> GetDistinctList<T>(Func<T, T, bool> equalCompare, params IEnumerable<T>[] arrays)
        {
            // The first occurrence wins and input order is kept: inputs are walked in argument
            // order, and each item is added only if no equal item is already in the result. Each
            // check scans the whole result, so cost grows with the square of the item count. For
            // example, {1,2},{2,3} gives [1,2,3]. No inputs gives an empty list. A null inner
            // enumerable throws.
            List<T> pReturn = new List<T>();
            foreach (IEnumerable<T> pList in arrays)
                foreach (T pEntry in pList)
                    if (!pReturn.Exists(x => { return equalCompare(x, pEntry); }))
                        pReturn.Add(pEntry);
            return pReturn;
        }

        /// <summary>
        /// Gets a unique array from 0-N <see cref="IEnumerable{T}"/>
        /// </summary>
        /// <typeparam name="T">The type of data the enumerable contains</typeparam>
        /// <param name="comparer">A <see cref="IEqualityComparer{T}"/> that determines if two <see cref="T"/> are equal.</param>
        /// <param name="arrays">An array of <see cref="IEnumerable{T}"/> to compare and determine uniqueness.</param>
        /// <returns>A <see cref="Array{T}"/> with unique items.</returns>
        public static T[] GetDistinctArray<T>(IEqualityComparer<T> comparer, params IEnumerable<T>[] arrays)
        {
            // Wraps the comparer the same way as GetDistinctList so the delegate overload does the
            // work.
            return GetDistinctArray<T>((x, y) => { return comparer.Equals(x, y); }, arrays);
        }

        /// <summary>
        /// Gets a unique array from 0-N <see cref="IEnumerable{T}"/>
        /// </summary>
        /// <typeparam name="T">The type of data the enumerable contains</typeparam>
        /// <param name="equalCompare">A <see cref="Func{T1,T2,TResult}"/> that determines if two <see cref="T"/> are equal.</param>
        /// <param name="arrays">An array of <see cref="IEnumerable{T}"/> to compare and determine uniqueness.</param>
        /// <returns>A <see cref="Array{T}"/> with unique items.</returns>
        public static T[] GetDistinctArray<T>(System.Func<T, T, bool> equalCompare, params IEnumerable<T>[] arrays)
        {
            // Same order and first-occurrence rule as GetDistinctList, copied into an array.
            return GetDistinctList<T>(equalCompare, arrays).ToArray();
        }

        /// <summary>
        /// Gets an intersection of 1-N <see cref="IEnumerable{T}"/>
        /// </summary>
        /// <typeparam name="T">The type of data the enumerable contains</typeparam>
        /// <param name="comparer">A <see cref="IEqualityComparer{T}"/> that determines if two <see cref="T"/> are equal.</param>
        /// <param name="arrays">An array of <see cref="IEnumerable{T}"/> to compare and determine the intersection.</param>
        /// <returns>A <see cref="List{T}"/> with items in all given arrays.</returns>
        public static List<T> GetIntersectList<T>(IEqualityComparer<T> comparer, params IEnumerable<T>[] arrays)
        {
            // Wraps the comparer so the delegate overload does the work. Hashing is never used.
            return GetIntersectList<T>((x, y) => { return comparer.Equals(x, y); }, arrays);
        }

        /// <summary>
        /// Gets an intersection of 1-N <see cref="IEnumerable{T}"/>
        /// </summary>
        /// <typeparam name="T">The type of data the enumerable contains</typeparam>
        /// <param name="equalCompare">A <see cref="Func{T1,T2,TResult}"/> that determines if two <see cref="T"/> are equal.</param>
        /// <param name="arrays">An array of <see cref="IEnumerable{T}"/> to compare and determine the intersection.</param>
        /// <returns>A <see cref="List{T}"/> with items in all given arrays.</returns>
        public static List<T> GetIntersectList<T>(System.Func<T, T, bool> equalCompare, params IEnumerable<T>[] arrays)
        {
            // At least one input is required: with none, arrays[0] throws. The result keeps the
            // order and the duplicates of the first input. For example, {1,1,2},{1} gives [1,1].
            List<T> intersect = new List<T>(arrays[0]);
            // Each later input is enumerated once per remaining item, so it must be re-enumerable.
            // A lazy sequence with side effects runs many times.
            for (int i = 1; i < arrays.Length; i++)
                for (int j = 0; j < intersect.Count; j++)
                    if (!arrays[i].Any(x => { return equalCompare(x, intersect[j]); }))
                        intersect.RemoveAt(j--);
            return intersect;
        }

        /// <summary>
        /// Gets an intersection of 1-N <see cref="IEnumerable{T}"/>
        /// </summary>
        /// <typeparam name="T">The type of data the enumerable contains</typeparam>
        /// <param name="comparer">A <see cref="IEqualityComparer{T}"/> that determines if two <see cref="T"/> are equal.</param>
        /// <param name="arrays">An array of <see cref="IEnumerable{T}"/> to compare and determine uniqueness.</param>
        /// <returns>A <see cref="Array{T}"/> with items in all given arrays.</returns>
        public static T[] GetIntersectArray<T>(IEqualityComparer<T> comparer, params IEnumerable<T>[] arrays)
        {
            return GetIntersectArray<T>((x, y) => { return comparer.Equals(x, y); }, arrays);
        }

        /// <summary>
        /// Gets an intersection of 1-N <see cref="IEnumerable{T}"/>
        /// </summary>
        /// <typeparam name="T">The type of data the enumerable contains</typeparam>
        /// <param name="equalCompare">A <see cref="Func{T1,T2,TResult}"/> that determines if two <see cref="T"/> are equal.</param>
        /// <param name="arrays">An array of <see cref="IEnumerable{T}"/> to compare and determine the intersection.</param>
        /// <returns>A <see cref="Array{T}"/> with items in all given arrays.</returns>
        public static T[] GetIntersectArray<T>(System.Func<T, T, bool> equalCompare, params IEnumerable<T>[] arrays)
        {
            // Same result as GetIntersectList, including its need for at least one input, copied
            // into an array.
            return GetIntersectList<T>(equalCompare, arrays).ToArray();
        }
    }
}
