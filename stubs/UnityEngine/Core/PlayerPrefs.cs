// Stand-in for Unity's PlayerPrefs: int, float and string values kept in PlayerPrefs.json under
// Application.persistentDataPath, written at each change (and read again when that path changes).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        /// <summary>
        /// The lock lets any thread read and write prefs in this stub; Unity throws a
        /// UnityException when PlayerPrefs is called off the main thread.
        /// </summary>
        private static readonly object s_lock = new object();
        private static Dictionary<string, object> s_values;
        private static string s_file;

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static void DeleteKey(string key) => Change(v => v.Remove(key));

        public static void DeleteAll() => Change(v => v.Clear());

        public static void Save() => Change(v => { });

        public static int GetInt(string key) => GetInt(key, 0);

        public static int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;

        public static float GetFloat(string key) => GetFloat(key, 0f);

        public static float GetFloat(string key, float defaultValue) => Values.TryGetValue(key, out object v) && v is float f ? f : defaultValue;

        public static string GetString(string key) => GetString(key, string.Empty);

        public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;

        public static void SetInt(string key, int value) => Change(v => v[key] = value);

        public static void SetFloat(string key, float value) => Change(v => v[key] = value);

        public static void SetString(string key, string value) => Change(v => v[key] = value ?? string.Empty);

        private static Dictionary<string, object> Values
        {
            get
            {
                lock (s_lock)
                {
                    string file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                    if (s_values == null || file != s_file)
                    {
                        s_file = file;
                        s_values = new Dictionary<string, object>();
                        if (File.Exists(file))
                        {
                            foreach (KeyValuePair<string, JToken> p in JObject.Parse(File.ReadAllText(file)))
                            {
                                s_values[p.Key] = p.Value.Type == JTokenType.Integer ? (int)p.Value
                                    : p.Value.Type == JTokenType.Float ? (float)p.Value
                                    : (object)(string)p.Value;
                            }
                        }
                    }
                    return s_values;
                }
            }
        }

        private static void Change(Action<Dictionary<string, object>> change)
        {
            lock (s_lock)
            {
                Dictionary<string, object> values = Values;
                change(values);
                File.WriteAllText(s_file, JsonConvert.SerializeObject(values, Formatting.Indented));
            }
        }
    }
}
