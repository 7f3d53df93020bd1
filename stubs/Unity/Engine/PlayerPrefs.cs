// Part of the stand-in of the Unity engine: PlayerPrefs, written through to StandIn.Engine.PlayerPrefsPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using StandIn;

namespace UnityEngine
{
    /// <summary>
    /// Keeps preferences in a dictionary loaded lazily from the JSON file at Engine.PlayerPrefsPath
    /// and read again whenever that path changes. It rewrites the whole file through a .tmp file
    /// after every change, rather than on Save or on quit as Unity does. With a null path the
    /// values stay in memory only, and a file that cannot be parsed logs a warning and leaves the
    /// prefs empty.
    /// </summary>
    public static class PlayerPrefs
    {
        // key -> "kind:value", kind being int, float or string (e.g. "int:7", "string:Iron").
        private static Dictionary<string, string> values;
        private static string loadedFrom;
        private static readonly JsonSerializerOptions indented = new JsonSerializerOptions { WriteIndented = true };

        public static int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public static int GetInt(string key, int defaultValue)
        {
            string value = Get(key, "int");
            return value == null ? defaultValue : int.Parse(value, CultureInfo.InvariantCulture);
        }

        public static void SetInt(string key, int value)
        {
            Set(key, "int", value.ToString(CultureInfo.InvariantCulture));
        }

        public static float GetFloat(string key, float defaultValue)
        {
            string value = Get(key, "float");
            return value == null ? defaultValue : float.Parse(value, CultureInfo.InvariantCulture);
        }

        public static void SetFloat(string key, float value)
        {
            Set(key, "float", value.ToString("R", CultureInfo.InvariantCulture));
        }

        public static string GetString(string key)
        {
            return GetString(key, "");
        }

        public static string GetString(string key, string defaultValue)
        {
            return Get(key, "string") ?? defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Set(key, "string", value ?? "");
        }

        public static bool HasKey(string key)
        {
            return Values().ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            if (Values().Remove(key))
            {
                Write();
            }
        }

        public static void DeleteAll()
        {
            Values().Clear();
            Write();
        }

        // Every change is already on disk.
        public static void Save()
        {
        }

        // Read again on next use (after the host changes the path, or on Engine.Reset).
        internal static void Unload()
        {
            values = null;
        }

        private static string Get(string key, string kind)
        {
            return Values().TryGetValue(key, out string entry) && entry.StartsWith(kind + ":") ? entry.Substring(kind.Length + 1) : null;
        }

        private static void Set(string key, string kind, string value)
        {
            Values()[key] = kind + ":" + value;
            Write();
        }

        private static Dictionary<string, string> Values()
        {
            string path = Engine.PlayerPrefsPath;
            if (values != null && path == loadedFrom)
            {
                return values;
            }
            loadedFrom = path;
            values = new Dictionary<string, string>();
            if (path != null && File.Exists(path))
            {
                try
                {
                    values = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? values;
                }
                catch (Exception e)
                {
                    Debug.LogWarning("PlayerPrefs file " + path + " could not be read: " + e.Message);
                }
            }
            return values;
        }

        private static void Write()
        {
            string path = Engine.PlayerPrefsPath;
            if (path == null)
            {
                return;
            }
            string folder = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(folder);
            string temporary = path + ".tmp";
            File.WriteAllText(temporary, JsonSerializer.Serialize(values, indented));
            File.Move(temporary, path, true);
        }
    }
}
