// Stand-in for Unity's UnityEngine.PlayerPrefs (Unity can't be had here): preferences kept, as
// Unity keeps them between runs, in a file of their own in the user's folder
// (<application data>/unity3d/<productName>/prefs, one "key<TAB>type<TAB>value" a line), read on
// first use and written on each change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Keeps int and float preferences in two dictionaries, loaded from a tab-separated file on
    /// first use and rewritten whole by each setter; unlike Unity, it stores no strings and has no
    /// Save, HasKey or DeleteKey.
    /// </summary>
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, int> ourInts = new Dictionary<string, int>();
        private static readonly Dictionary<string, float> ourFloats = new Dictionary<string, float>();
        private static string ourLoadedPath;

        private static string path()
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create);
            return Path.Combine(folder, "unity3d", Application.productName, "prefs");
        }

        /// <summary>Reads the file when the user's folder is new to this run (the first use).</summary>
        private static void load()
        {
            string file = path();
            if (file == ourLoadedPath) return;
            ourLoadedPath = file;
            ourInts.Clear();
            ourFloats.Clear();
            if (!File.Exists(file)) return;
            foreach (string line in File.ReadAllLines(file))
            {
                string[] parts = line.Split('\t');
                if (parts.Length != 3) continue;
                if (parts[1] == "int") ourInts[parts[0]] = int.Parse(parts[2], CultureInfo.InvariantCulture);
                else if (parts[1] == "float") ourFloats[parts[0]] = float.Parse(parts[2], CultureInfo.InvariantCulture);
            }
        }

        private static void save()
        {
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, int> pair in ourInts) lines.Add(pair.Key + "\tint\t" + pair.Value.ToString(CultureInfo.InvariantCulture));
            foreach (KeyValuePair<string, float> pair in ourFloats) lines.Add(pair.Key + "\tfloat\t" + pair.Value.ToString("R", CultureInfo.InvariantCulture));
            Directory.CreateDirectory(Path.GetDirectoryName(ourLoadedPath));
            File.WriteAllLines(ourLoadedPath, lines);
        }

        public static void SetInt(string key, int value)
        {
            load();
            ourInts[key] = value;
            // Unlike Unity, which writes to disk on Save or at quit, each set here rewrites the
            // whole file at once.
            save();
        }

        public static int GetInt(string key, int defaultValue)
        {
            load();
            int value;
            return ourInts.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public static void SetFloat(string key, float value)
        {
            load();
            ourFloats[key] = value;
            save();
        }

        public static float GetFloat(string key, float defaultValue)
        {
            load();
            float value;
            return ourFloats.TryGetValue(key, out value) ? value : defaultValue;
        }
    }
}
