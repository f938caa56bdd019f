/*
 * Keeps level editor settings in one JSON document, read from a fixed text file and held in a
 * single static serializer. Every getter and setter goes through GetSerializer, which runs Load on
 * first use, so callers need no explicit setup. Getters return a caller-supplied default when a
 * key is absent. Each setter writes the whole document back to disk unless told not to.
 */
namespace Animation2
{
	public static class LevelEditorConfig
	{
        static ni.serialization.JsonSerializer mySerializer;
        private static readonly ni.utils.str.Str filePath = ni.utils.str.Str.create("Assets/DontCommit/Resources/Common/Config/levelEditorConfig.txt");

        public static void Load()
        {
            global::App.GameContext.GetLogger(global::App.LogLevel.core)?.Log("blue", "Load level editor config: " + filePath?.ToString());
            var config = new global::Animation2.TextFileWriter(filePath.String, System.Text.Encoding.UTF8);
            string saveData;
            // A missing file is treated as an empty JSON object, so first use starts with no keys
            // instead of failing.
            if (!config.Exists())
                saveData = "{}";
            else
                saveData = config.ReadAll().Trim();

            // The serializer is created only once, and a repeated Load parses into the same
            // instance.
            if(mySerializer == null)
                mySerializer = new global::ni.serialization.JsonSerializer();
            // A failed validate is thrown inside the try, so it is also caught below, registered
            // with the error manager and replaced by a fresh GameLoadException.
            try
            {
                mySerializer.unSerialize(saveData);
                if(!mySerializer.validate())
                    throw new global::Animation2.GameLoadException("Error while unserializing level editor config");
            }
            catch (global::System.Exception ex)
            {
                global::App.GameContext.errorManager.registerException(ex);
                throw new global::Animation2.GameLoadException("Error while unserializing level editor config");
            }
        }

        /// <summary>
        /// Writes the full serialized document, not just the changed keys. It expects mySerializer
        /// to exist already, which Load or any accessor ensures.
        /// </summary>
        public static void Save()
        {
            var config = new global::Animation2.TextFileWriter(filePath.String, global::System.Text.Encoding.UTF8);
            config.WriteAll(mySerializer.serialize());
        }

        /// <summary>
        /// Load assigns mySerializer before parsing, so a Load that throws still leaves it set, and
        /// later calls do not retry the file.
        /// </summary>
        static ni.serialization.JsonSerializer GetSerializer()
        {
            if(mySerializer == null)
                Load();
            return mySerializer;
        }

        public static bool GetBool(string key, bool defaultValue = false)
        {
            var node = GetSerializer().getJSONNode(key);
            if(node != null)
                return bool.Parse(node.Value.ToLower());
            return defaultValue;
        }

        /// <summary>
        /// Pass then_save false to set several keys, then call Save once at the end, avoiding a
        /// disk write per key.
        /// </summary>
        public static void SetBool(string key, bool val, bool then_save = true)
        {
            GetSerializer().add(key, val);
            if(then_save)
                Save();
        }

        public static ni.utils.str.Str GetString(string key)
        {
            var node = GetSerializer().getJSONNode(key);
            if (node == null)
                return ni.utils.str.Str.Empty;
            return ni.utils.str.Str.create((string)node);
        }

        public static string GetStringOrDefault(string key, string defaultValue = "")
        {
            var node = GetSerializer().getJSONNode(key);
            if (node != null)
                return node.Value;
            return defaultValue;
        }

        public static void SetString(string key, string val, bool then_save = true)
        {
            GetSerializer().add(key, val);
            if (then_save)
                Save();
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            var node = GetSerializer().getJSONNode(key);
            // The value is parsed as a long and then narrowed. In the default unchecked context a
            // value beyond int range keeps only its low 32 bits, so 4294967297 reads as 1.
            if (node == null || !ni.utils.math.NIMathUtils.TryParse(node.Value, out long parsedValue))
                return defaultValue;
            return (int)parsedValue;
        }

        public static void SetInt(string key, int val, bool then_save = true)
        {
            GetSerializer().add(key, val);
            if (then_save)
                Save();
        }

        public static long GetLong(string key, int defaultValue = 0)
        {
            var node = GetSerializer().getJSONNode(key);
            if (node == null || !ni.utils.math.NIMathUtils.TryParse(node.Value, out long parsedValue))
                return defaultValue;
            return parsedValue;
        }

        public static void SetLong(string key, long val, bool then_save = true)
        {
            GetSerializer().add(key, val);
            if (then_save)
                Save();
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            var node = GetSerializer().getJSONNode(key);
            // A missing key and text that does not parse as a float both fall back to
            // defaultValue.
            if (node == null || !ni.utils.math.NIMathUtils.TryParse(node.Value, out float parsedValue))
                return defaultValue;
            return parsedValue;
        }

        public static void SetFloat(string key, float val, bool then_save = true)
        {
            GetSerializer().add(key, val);
            if (then_save)
                Save();
        }
	}
}
