// Stand-in for Unity's engine (UnityEngine): PlayerPrefs, an in-memory store.
using System.Collections.Generic;

namespace UnityEngine {
    public class PlayerPrefs {
        /// <summary>
        /// Values live only in memory for the run of the process, while Unity writes them to
        /// persistent storage.
        /// </summary>
        static readonly Dictionary<string, object> store = new Dictionary<string, object>();

        public static int GetInt(string key, int defaultValue = 0) => store.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static string GetString(string key, string defaultValue = "") => store.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static void SetInt(string key, int value) => store[key] = value;
        public static void SetString(string key, string value) => store[key] = value;
        public static bool HasKey(string key) => store.ContainsKey(key);
        public static void DeleteAll() => store.Clear();
    }
}
