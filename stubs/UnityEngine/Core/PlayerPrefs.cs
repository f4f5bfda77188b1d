// Stand-in for the Unity engine: PlayerPrefs kept in memory and saved to a JSON file in the settings folder.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{

    public static class PlayerPrefs
    {
        static Dictionary<string, object> data;
        static string FilePath => EngineHost.PlayerPrefsFile ?? Path.Combine(EngineHost.DataRoot, "prefs", "playerprefs.json");
        static Dictionary<string, object> D
        {
            get
            {
                if (data != null) return data;
                data = new Dictionary<string, object>();
                if (File.Exists(FilePath))
                    foreach (var p in JObject.Parse(File.ReadAllText(FilePath)).Properties())
                        data[p.Name] = p.Value.Type == JTokenType.Integer ? (object)p.Value.Value<int>() : p.Value.Type == JTokenType.Float ? p.Value.Value<float>() : p.Value.Value<string>();
                return data;
            }
        }
        internal static void ResetMemory() => data = null; // a restart reads the file again
        public static void SetInt(string key, int value) => D[key] = value;
        public static void SetFloat(string key, float value) => D[key] = value;
        public static void SetString(string key, string value) => D[key] = value ?? "";
        public static int GetInt(string key, int defaultValue = 0) => D.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => D.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => D.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static bool HasKey(string key) => D.ContainsKey(key);
        public static void DeleteKey(string key) => D.Remove(key);
        public static void DeleteAll() => D.Clear();
        /// <summary>
        /// Nothing in this class writes the file but Save; Unity also saves prefs when the
        /// application quits.
        /// </summary>
        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(D, Formatting.Indented));
        }
    }
}
