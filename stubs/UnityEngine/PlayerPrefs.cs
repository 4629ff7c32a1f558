// Stand-in for UnityEngine.PlayerPrefs (the Unity engine is not available here): kept in a JSON
// file under persistentDataPath.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");

        private static Dictionary<string, object> Load()
        {
            return File.Exists(FilePath)
                ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, object>()
                : new Dictionary<string, object>();
        }

        private static void Set(string key, object value)
        {
            var all = Load();
            all[key] = value;
            // Each set reads and rewrites the whole file at once, unlike Unity, which keeps values
            // in memory and writes them on PlayerPrefs.Save or on quitting.
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(all));
        }

        public static bool HasKey(string key) => Load().ContainsKey(key);
        public static int GetInt(string key, int defaultValue = 0) => Load().TryGetValue(key, out var v) ? System.Convert.ToInt32(v) : defaultValue;
        public static void SetInt(string key, int value) => Set(key, value);
        public static float GetFloat(string key, float defaultValue = 0f) => Load().TryGetValue(key, out var v) ? System.Convert.ToSingle(v) : defaultValue;
        public static void SetFloat(string key, float value) => Set(key, value);
        public static string GetString(string key, string defaultValue = "") => Load().TryGetValue(key, out var v) ? v?.ToString() : defaultValue;
    }
}
