// Stands in for Unity's PlayerPrefs: values kept in memory and in a JSON file named by the environment variable
// QUAVITOR_PLAYERPREFS (default: quavitor-playerprefs.json in the temp folder); loaded lazily, written on Save().
// When the variable names another file (tests switch it) the values are reloaded from that file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        sealed class Entry { public string type { get; set; } public string value { get; set; } }

        static Dictionary<string, Entry> values;
        static string loadedPath;

        static string FilePath =>
            Environment.GetEnvironmentVariable("QUAVITOR_PLAYERPREFS") is string p && p.Length > 0
                ? p
                : Path.Combine(Path.GetTempPath(), "quavitor-playerprefs.json");

        static Dictionary<string, Entry> Values
        {
            get
            {
                string path = FilePath;
                // A change of the path replaces all values with the other file's contents, so
                // values set but not yet saved are lost; Unity keeps a single store for the
                // application.
                if (values == null || path != loadedPath)
                {
                    loadedPath = path;
                    values = new Dictionary<string, Entry>();
                    try
                    {
                        if (File.Exists(path))
                            values = JsonSerializer.Deserialize<Dictionary<string, Entry>>(File.ReadAllText(path)) ?? values;
                    }
                    catch (Exception e) { Debug.LogWarning("PlayerPrefs file unreadable, starting empty: " + e.Message); }
                }
                return values;
            }
        }

        static void Set(string key, string type, string value) => Values[key] = new Entry { type = type, value = value };

        static string Get(string key, string type) =>
            Values.TryGetValue(key, out Entry e) && e.type == type ? e.value : null;

        public static void SetString(string key, string value) => Set(key, "string", value ?? "");
        public static void SetInt(string key, int value) => Set(key, "int", value.ToString(CultureInfo.InvariantCulture));

        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Get(key, "string") ?? defaultValue;

        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) =>
            Get(key, "int") is string s ? int.Parse(s, CultureInfo.InvariantCulture) : defaultValue;

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) => Values.Remove(key);

        public static void Save()
        {
            var data = Values;
            string dir = Path.GetDirectoryName(Path.GetFullPath(loadedPath));
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            File.WriteAllText(loadedPath, JsonSerializer.Serialize(data, new JsonSerializerOptions { WriteIndented = true }));
        }
    }
}
