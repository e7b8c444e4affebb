/*
 * A process-wide settings store held in one concurrent dictionary, so threads can read and write
 * it without extra locking; Update inserts or overwrites, and every typed getter goes through Get.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Lorvara
{
    public static class Configuration
    {
        public static ICollection<string> Keys { get { return mDict.Keys; } }

        /// <summary>
        /// Returns default(T) when the key is missing, the stored value is null, or its runtime
        /// type differs; nothing is converted, so a boxed int reads back as 0 through GetInt64.
        /// </summary>
        public static T Get<T>(string pKey) { return mDict.TryGetValue(pKey, out object tValue) && tValue is T ? (T)tValue : default(T); }
        /// <summary>
        /// The last call for a key wins, and the object is stored by reference, so later changes to
        /// a stored array change the setting.
        /// </summary>
        public static void Update(string pKey, object pValue) { _ = mDict.AddOrUpdate(pKey, pValue, (x, y) => pValue); }
        public static bool GetBool(string pKey) { return Get<bool>(pKey); }
        public static byte GetByte(string pKey) { return Get<byte>(pKey); }
        public static sbyte GetSByte(string pKey) { return Get<sbyte>(pKey); }
        public static short GetInt16(string pKey) { return Get<short>(pKey); }
        public static ushort GetUInt16(string pKey) { return Get<ushort>(pKey); }
        public static int GetInt32(string pKey) { return Get<int>(pKey); }
        public static uint GetUInt32(string pKey) { return Get<uint>(pKey); }
        public static long GetInt64(string pKey) { return Get<long>(pKey); }
        public static ulong GetUInt64(string pKey) { return Get<ulong>(pKey); }
        public static float GetSingle(string pKey) { return Get<float>(pKey); }
        public static double GetDouble(string pKey) { return Get<double>(pKey); }
        public static DateTime GetDateTime(string pKey) { return Get<DateTime>(pKey); }
        public static byte[] GetByteArray(string pKey) { return Get<byte[]>(pKey); }
        public static string GetString(string pKey) { return Get<string>(pKey); }
        public static string[] GetStringArray(string pKey) { return Get<string[]>(pKey); }

        private static ConcurrentDictionary<string, object> mDict = new ConcurrentDictionary<string, object>();
    }
}
