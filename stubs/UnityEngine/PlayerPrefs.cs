// Stand-in for Unity's UnityEngine.PlayerPrefs (Unity can't be had here): preferences kept in
// memory for the run; nothing is written to disk.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, int> ourInts = new Dictionary<string, int>();

        public static void SetInt(string key, int value)
        {
            ourInts[key] = value;
        }

        public static int GetInt(string key, int defaultValue)
        {
            int value;
            return ourInts.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        private static readonly Dictionary<string, float> ourFloats = new Dictionary<string, float>();

        public static void SetFloat(string key, float value)
        {
            ourFloats[key] = value;
        }

        public static float GetFloat(string key, float defaultValue)
        {
            float value;
            return ourFloats.TryGetValue(key, out value) ? value : defaultValue;
        }
    }
}
