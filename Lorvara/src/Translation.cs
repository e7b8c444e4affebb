using System.Threading;
using System.Collections.Generic;
using System.Collections.Concurrent;

namespace Lorvara
{
    /// <summary>
    /// Handles localization.
    /// </summary>
    public static class Translation
    {
        /// <summary>
        /// Dictionary containing mappings between culture codes and their phrase tables.
        /// </summary>
        static ConcurrentDictionary<int, ConcurrentDictionary<string, string>> mDict;
        
        /// <summary>
        /// Static constructor for this class.
        /// </summary>
        static Translation()
        {
            // Tables are keyed by LCID. 1033 is seeded here so the fallback table exists before
            // any lookup or update.
            mDict = new ConcurrentDictionary<int, ConcurrentDictionary<string, string>>();
            mDict.AddOrUpdate(1033, new ConcurrentDictionary<string, string>(), (x, y) => { return y; });
        }

        private static string GetString1033(string pKey)
        {
            string pValue;
            // GetOrAdd recreates an empty 1033 table if one is ever missing, so the fallback
            // lookup itself never fails. A missing key returns null.
            mDict.GetOrAdd(1033, new ConcurrentDictionary<string, string>()).TryGetValue(pKey, out pValue);
            return pValue;
        }

        /// <summary>
        /// Gets a localized string from the global table for a specific language.
        /// </summary>
        /// <param name="pLang">The language to look up.</param>
        /// <param name="pKey">The phrase or word to replace.</param>
        /// <returns>The translated word or null if the language or <see cref="pKey"/> do not exist.</returns>
        public static string GetString(int pLang, string pKey)
        {
            string pValue;
            // Asking for an unknown language permanently adds an empty table for it. Any key
            // missing from that language falls back to the 1033 table, and null means neither
            // table has it.
            if (mDict.GetOrAdd(pLang, new ConcurrentDictionary<string, string>()).TryGetValue(pKey, out pValue))
                return pValue;
            return GetString1033(pKey);
        }

        /// <summary>
        /// Gets a localized string from the global table for the current culture.
        /// </summary>
        /// <param name="pKey">The phrase or word to replace.</param>
        /// <returns>The translated word or null if the language or <see cref="pKey"/> do not exist.</returns>
        public static string GetString(string pKey)
        {
            // Uses the calling thread's culture, so the same key can resolve differently on
            // different threads.
            return GetString(Thread.CurrentThread.CurrentCulture.LCID, pKey);
        }

        /// <summary>
        /// Updates the static translation of a single-phrase or word.
        /// </summary>
        /// <param name="pLang">The language of the phrase or word.</param>
        /// <param name="pKey">The phrase or word to replace.</param>
        /// <param name="pValue">The new value to use for the phrase or word.</param>
        public static void Update(int pLang, string pKey, string pValue)
        {
            // The language table is created on first use. Concurrent callers share one table
            // because GetOrAdd keeps a single stored instance.
            mDict.GetOrAdd(pLang, new ConcurrentDictionary<string, string>()).AddOrUpdate(pKey, pValue, (x, y) => { return pValue; });
        }
    }
}
