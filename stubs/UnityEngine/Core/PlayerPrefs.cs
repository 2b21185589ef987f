// Stand-in for UnityEngine (Unity engine): PlayerPrefs, kept in playerprefs.txt in $PLAYERPREFS_DIR (default $HOME/.program-playerprefs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class PlayerPrefsException : Exception
    {
        public PlayerPrefsException(string error) : base(error) { }
    }

    /// <summary>
    /// Unity's PlayerPrefs also has DeleteKey for removing a single key, which this stub does not
    /// declare; here entries can only be removed all at once through DeleteAll.
    /// </summary>
    public static class PlayerPrefs
    {
        // value is int, float or string
        static Dictionary<string, object> s_Values;

        /// <summary>Stand-in only: the file the preferences are saved to.</summary>
        public static string FilePath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("PLAYERPREFS_DIR");
                if (string.IsNullOrEmpty(dir))
                {
                    string home = Environment.GetEnvironmentVariable("HOME");
                    if (string.IsNullOrEmpty(home)) home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                    dir = Path.Combine(home, ".program-playerprefs");
                }
                return Path.Combine(dir, "playerprefs.txt");
            }
        }

        /// <summary>Stand-in only: forget the in-memory values; the next access reads the file again.</summary>
        public static void Reload() { s_Values = null; }

        static Dictionary<string, object> Values
        {
            get
            {
                if (s_Values == null) s_Values = Load();
                return s_Values;
            }
        }

        static Dictionary<string, object> Load()
        {
            var d = new Dictionary<string, object>();
            string path = FilePath;
            if (!File.Exists(path)) return d;
            foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
            {
                string[] parts = line.Split('\t');
                if (parts.Length != 3) continue;
                string key = Unescape(parts[1]), val = Unescape(parts[2]);
                switch (parts[0])
                {
                    case "int":
                        int i;
                        if (int.TryParse(val, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) d[key] = i;
                        break;
                    case "float":
                        float f;
                        if (float.TryParse(val, NumberStyles.Float, CultureInfo.InvariantCulture, out f)) d[key] = f;
                        break;
                    case "string":
                        d[key] = val;
                        break;
                }
            }
            return d;
        }

        static string Escape(string s)
        {
            return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        static string Unescape(string s)
        {
            var sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length)
                {
                    char n = s[++i];
                    sb.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
                }
                else sb.Append(c);
            }
            return sb.ToString();
        }

        public static void SetInt(string key, int value) { Values[key] = value; }
        public static void SetFloat(string key, float value) { Values[key] = value; }
        public static void SetString(string key, string value) { Values[key] = value ?? ""; }

        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue)
        {
            object v;
            return Values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue;
        }

        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue)
        {
            object v;
            return Values.TryGetValue(key, out v) && v is float ? (float)v : defaultValue;
        }

        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue)
        {
            object v;
            return Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue;
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }

        public static void DeleteAll()
        {
            Values.Clear();
            Save();
        }

        public static void Save()
        {
            var sb = new StringBuilder();
            foreach (var kv in Values)
            {
                string type = kv.Value is int ? "int" : kv.Value is float ? "float" : "string";
                string val = kv.Value is float ? ((float)kv.Value).ToString("R", CultureInfo.InvariantCulture)
                    : kv.Value is int ? ((int)kv.Value).ToString(CultureInfo.InvariantCulture) : (string)kv.Value;
                sb.Append(type).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(Escape(val)).Append('\n');
            }
            string path = FilePath;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, sb.ToString(), Encoding.UTF8);
            }
            catch (Exception e)
            {
                throw new PlayerPrefsException("Could not save preferences to " + path + ": " + e.Message);
            }
        }
    }
}
