// Stand-in for the engine's PlayerPrefs: int, float and string values kept in
// <StubEngine.DataPath>/PlayerPrefs.json, written on every change and read again whenever the
// file is not the one last read or written (another data folder, a reset, a test's clean-up).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> values = new Dictionary<string, object>();
        private static string loadedPath;
        private static DateTime loadedStamp;

        private static string FilePath => Path.Combine(StubEngine.DataPath, "PlayerPrefs.json");

        private static Dictionary<string, object> Values
        {
            get
            {
                string path = FilePath;
                if (path != loadedPath || File.GetLastWriteTimeUtc(path) != loadedStamp)
                    Load(path);
                return values;
            }
        }

        private static void Load(string path)
        {
            values = new Dictionary<string, object>();
            if (File.Exists(path))
            {
                foreach (var pair in JObject.Parse(File.ReadAllText(path)))
                {
                    var v = pair.Value;
                    values[pair.Key] = v.Type == JTokenType.Integer ? (int)v : v.Type == JTokenType.Float ? (float)v : (object)(string)v;
                }
            }
            loadedPath = path;
            loadedStamp = File.GetLastWriteTimeUtc(path);
        }

        public static void Save()
        {
            var json = new JObject();
            foreach (var pair in Values)
                json[pair.Key] = pair.Value is float f ? new JValue((double)f) : JToken.FromObject(pair.Value);
            Directory.CreateDirectory(StubEngine.DataPath);
            File.WriteAllText(FilePath, json.ToString());
            loadedPath = FilePath;
            loadedStamp = File.GetLastWriteTimeUtc(FilePath);
        }

        private static void Set(string key, object value)
        {
            Values[key] = value;
            // Each change is written to disk at once here; Unity keeps PlayerPrefs changes in
            // memory and writes them only on Save or when the application quits.
            Save();
        }

        private static T Get<T>(string key, T defaultValue) => Values.TryGetValue(key, out object v) && v is T t ? t : defaultValue;

        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value);
        public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
        public static float GetFloat(string key, float defaultValue = 0f) => Get(key, defaultValue);
        public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static void DeleteKey(string key)
        {
            if (Values.Remove(key))
                Save();
        }

        public static void DeleteAll()
        {
            Values.Clear();
            Save();
        }
    }
}
