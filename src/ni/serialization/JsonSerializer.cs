/*
 * Implements ISerializer over a single JSONObject. Writers add typed values under keys, and
 * readers return typed values with defaults. On read, string values starting with '$' or '#' are
 * redirected to ConstantsGetter, so data can refer to logic variables or config constants. Nested
 * objects and arrays are handed out as further JsonSerializer or Array wrappers. Static factories
 * read text from a file under Assets/Resources first and from Unity Resources second, parse it,
 * and return a serializer or null. The serialize methods render the tree through one shared
 * StringBuilder.
 */
namespace ni.serialization
{
    using Animation2;
    using App;
    using ni.game.logic.features;
    using ni.utils.json;
    using ni.utils.json.decode;
    using ni.utils.json.encode;
    using ni.utils.math;
    using ni.utils.str;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    public class JsonSerializer : ISerializer
    {
        /// <summary>
        /// Shared by every instance and cleared at the start of each serialize call, so each call
        /// turns it into a string before returning.
        /// </summary>
        private static readonly StringBuilder staticBuilder = new StringBuilder();
        /// <summary>
        /// Four spaces, the indent used by serialize and serializeDirectlyToFile.
        /// </summary>
        private static readonly Str str_aIndent = Str.create("    ");
        /// <summary>
        /// Parent folder that createFromCommonTextFile prepends to resource paths.
        /// </summary>
        public static readonly Str str_Common = Str.create("Common");
        /// <summary>
        /// The tree that every add and get method acts on; unSerialize replaces it, and it is null
        /// after a parse that yields null.
        /// </summary>
        private JSONObject myObject;

        public JsonSerializer(JSONObject jsonObject)
        { myObject = jsonObject; }

        public JsonSerializer()
        { myObject = new JSONObject(); }

        public bool containsKey(string key)
        { return myObject.containsKey(key); }

        /// <summary>
        /// Null is rejected with a GameDataException naming the key, whereas addNotEmpty skips it
        /// silently.
        /// </summary>
        public void add(string key, Str value)
        {
            if (value == null)
                throw new GameDataException("Value must be not null, key == " + key);
            myObject.Add(key, new JSONString(value.String));
        }

        public void add(string key, string value)
        {
            if (value == null)
                throw new GameDataException("Value must be not null, key == " + key);
            myObject.Add(key, new JSONString(value));
        }

        /// <summary>
        /// Omits the key entirely for null or empty strings, so readers see their default.
        /// </summary>
        public void addNotEmpty(string key, Str value)
        {
            if (Str.isNullOrEmpty(value))
                return;
            myObject.Add(key, new JSONString(value.String));
        }

        public void addNotEmpty(string key, string value)
        {
            if (string.IsNullOrEmpty(value))
                return;
            myObject.Add(key, new JSONString(value));
        }

        /// <summary>
        /// Zero is left out of the output; a reader using the default of 0 gets the same value
        /// back.
        /// </summary>
        public void addNotZero(string key, int value)
        {
            if (value == 0)
                return;
            myObject.Add(key, new JSONNumber(value));
        }

        /// <summary>
        /// The zero test is notZero, so any value it treats as zero is dropped.
        /// </summary>
        public void addNotZero(string key, float value)
        {
            if (value.notZero() == false)
                return;
            myObject.Add(key, new JSONNumber(value));
        }

        /// <summary>
        /// Whole numbers go in as JSON longs, everything else as a float. For example, an int 5
        /// prints "5", NIMathUtils.TryParse yields 5, and it is stored through add(string, long). A
        /// float always takes the float path, even when it has no fraction.
        /// </summary>
        public void add(string key, IComparable value)
        {
            long vNum;
            if (value.GetType() != typeof(float) && NIMathUtils.TryParse(value.ToString(), out vNum))
            {
                add(key, vNum);
                return;
            }

            add(key, (float) value);
        }

        /// <summary>
        /// Creates an empty child object under key and returns a serializer wrapping it, for
        /// writing nested fields.
        /// </summary>
        public JsonSerializer addObject(string key)
        {
            JSONObject jObj = new JSONObject();
            myObject.Add(key, jObj);
            return new JsonSerializer(jObj);
        }

        /// <summary>
        /// Attaches the tree held by objSerializer and returns that same serializer.
        /// </summary>
        public JsonSerializer addObject(string key, JsonSerializer objSerializer)
        {
            myObject.Add(key, objSerializer.myObject);
            return objSerializer;
        }

        public void add(string key, JSONNode value)
        { myObject.Add(key, value); }

        public void add(string key, float value)
        { myObject.Add(key, new JSONNumber(value)); }

        public void add(string key, double value)
        { myObject.Add(key, new JSONNumber(value)); }

        /// <summary>
        /// Ints are stored as JSONLong rather than JSONNumber.
        /// </summary>
        public void add(string key, int value)
        { myObject.Add(key, new JSONLong(value)); }

        public void add(string key, long value)
        { myObject.Add(key, new JSONLong(value)); }

        public void add(string key, Guid value)
        { add(key, value.ToString()); }

        /// <summary>
        /// Guid.Empty is skipped; other guids are stored in their default string form.
        /// </summary>
        public void addNotEmpty(string key, Guid value)
        {
            if(value == Guid.Empty)
                return;
            add(key, value.ToString());
        }

        /// <summary>
        /// Writes only true; a missing key reads back as false through the default getBool.
        /// </summary>
        public void addIfTrue(string key, bool value)
        {
            if (value == false)
                return;
            myObject.Add(key, new JSONBool(true));
        }

        public void add(string key, bool value)
        { myObject.Add(key, new JSONBool(value)); }

        public void remove(string key)
        { myObject.Remove(key); }

        public IReadOnlyList<string> getKeys()
        { return myObject.getKeys(); }

        /// <summary>
        /// Reads the node as text and picks a type from it: text without a '.' is tried as a long
        /// and text with one as a float, so "12" gives long 12 and "1.5" gives float 1.5.
        /// </summary>
        public object getValue(string key)
        {
            string value = (string) myObject[key];
            if (value.IndexOf(".") == -1)
            {
                long resultLong;
                if (NIMathUtils.TryParse(value, out resultLong))
                    return resultLong;
            }
            else
            {
                float resultFloat;
                if (NIMathUtils.TryParse(value, out resultFloat))
                    return resultFloat;
            }

            throw new NotImplementedException("ask dana how to implement");
        }

        /// <summary>
        /// A missing key returns the default. A present object supplies x and y through getFloat,
        /// so each component may be a '$' or '#' reference, and an absent component reads 0.
        /// </summary>
        public UnityEngine.Vector2 getVector2(string key, UnityEngine.Vector2 defaultValue)
        {
            JsonSerializer jsonSerializer = getObject(key);
            if (jsonSerializer == null)
                return defaultValue;
            float x = jsonSerializer.getFloat("x");
            float y = jsonSerializer.getFloat("y");
            
            return new UnityEngine.Vector2(x, y);
        }

        /// <summary>
        /// Same rules as getVector2, with z and w added.
        /// </summary>
        public UnityEngine.Vector4 getVector4(string key, UnityEngine.Vector4 defaultValue)
        {
            JsonSerializer jsonSerializer = getObject(key);
            if (jsonSerializer == null)
                return defaultValue;
            float x = jsonSerializer.getFloat("x");
            float y = jsonSerializer.getFloat("y");
            float z = jsonSerializer.getFloat("z");
            float w = jsonSerializer.getFloat("w");
            
            return new UnityEngine.Vector4(x, y, z, w);
        }

        public JSONNode getRawValue(string key)
        {
            return myObject.getValue(key);
        }

        /// <summary>
        /// A missing key gives the default. A non-empty string starting with '$' or '#' is resolved
        /// by ConstantsGetter with the same default; for example, "#speed" reads config constant
        /// speed. Anything else is cast to float by JSONNode.
        /// </summary>
        public float getFloat(string key, float defaultValue = 0)
        {
            JSONNode val = myObject.getValue(key);
            if (val == null)
                return defaultValue;

            if (val.IsString && string.IsNullOrEmpty(val.Value) == false)
            {
                char symbol = val.Value[0];
                if (symbol == '$' || symbol == '#')
                {
                    return ConstantsGetter.getFloat(val.Value, defaultValue);
                }
            }

            return (float)val;
        }

        /// <summary>
        /// Returns true for a literal value; for a reference, the flag and value come from
        /// ConstantsGetter, so a failed lookup reports false.
        /// </summary>
        public bool _getFloat(string key, out float value, float defaultValue = 0)
        {
            JSONNode val = myObject.getValue(key);
            if (val == null)
            {
                value = defaultValue;
                return false;
            }

            if (val.IsString && string.IsNullOrEmpty(val.Value) == false)
            {
                char symbol = val.Value[0];
                if (symbol == '$' || symbol == '#')
                {
                    return ConstantsGetter.getFloat((string)val, out value, defaultValue);
                }
            }

            value = (float)val;
            return true;
        }

        /// <summary>
        /// Does not resolve '$' or '#' references; both the stored value and the default pass
        /// through roundXdigits(2).
        /// </summary>
        public float getFloatRounded2(string key, float defaultValue = 0)
        {
            JSONNode val = myObject.getValue(key);
            if (val == null)
                return (defaultValue).roundXdigits(2);
            return ((float) val).roundXdigits(2);
        }

        public bool _getFloatRounded2(string key, out float value, float defaultValue = 0)
        {
            JSONNode val = myObject.getValue(key);
            if (val == null)
            {
                value = (defaultValue).roundXdigits(2);
                return false;
            }

            value = ((float) val).roundXdigits(2);
            return true;
        }

        /// <summary>
        /// Plain cast, with no reference resolution.
        /// </summary>
        public double getDouble(string key, double defaultValue = 0)
        {
            JSONNode val = myObject.getValue(key);
            if (val == null)
                return defaultValue;

            return (double)val;
        }

        /// <summary>
        /// Same missing-key and reference rules as getFloat, ending with an int cast.
        /// </summary>
        public int getInt(string key, int defaultValue = 0)
        {
            JSONNode val = myObject.getValue(key);
            if(val == null)
                return defaultValue;

            if (val.IsString && string.IsNullOrEmpty(val.Value) == false)
            {
                char symbol = val.Value[0];
                if (symbol == '$' || symbol == '#')
                {
                    return ConstantsGetter.getInt(val.Value, defaultValue);
                }
            }

            return (int)val;
        }

        public bool getInt(string key, out int value, int defaultValue = 0)
        {
            JSONNode val = myObject.getValue(key);
            if(val == null)
            {
                value = defaultValue;
                return false;
            }

            if (val.IsString && string.IsNullOrEmpty(val.Value) == false)
            {
                char symbol = val.Value[0];
                if (symbol == '$' || symbol == '#')
                {
                    return ConstantsGetter.getInt(val.Value, out value, defaultValue);
                }
            }
            
            value = (int)val;
            return true;
        }

        /// <summary>
        /// References go through ConstantsGetter.getBool, where a '$' variable counts as true only
        /// when it equals 1.
        /// </summary>
        public bool getBool(string key, bool defaultValue = false)
        {
            JSONNode val = myObject.getValue(key);
            if (val == null)
                return defaultValue;

            if (val.IsString && string.IsNullOrEmpty(val.Value) == false)
            {
                char symbol = val.Value[0];
                if (symbol == '$' || symbol == '#')
                {
                    return ConstantsGetter.getBool(val.Value, defaultValue);
                }
            }

            return (bool)val;
        }

        public bool getBool(string key, out bool value, bool defaultValue = false)
        {
            JSONNode val = myObject.getValue(key);
            if(val == null)
            {
                value = defaultValue;
                return false;
            }

            if (val.IsString && string.IsNullOrEmpty(val.Value) == false)
            {
                char symbol = val.Value[0];
                if (symbol == '$' || symbol == '#')
                {
                    return ConstantsGetter.getBool(val.Value, out value, defaultValue);
                }
            }
            
            value = (bool)val;
            return true;
        }

        /// <summary>
        /// Reads text through getString, which does not resolve references; a missing key, empty
        /// text, or text Guid.TryParse rejects all give the default.
        /// </summary>
        public Guid getGuid(string key, Guid defaultValue = default)
        {
            string str = getString(key, "");
            if (string.IsNullOrEmpty(str) == false && Guid.TryParse(str,out Guid value))
                return value;
            return defaultValue;
        }
        
        public bool getGuid(string key, out Guid value, Guid defaultValue = default)
        {
            string str = getString(key, "");
            if (string.IsNullOrEmpty(str) == false && Guid.TryParse(str,out value))
                return true;
            value = defaultValue;
            return false;
        }

        public JSONNode getJSONNode(string key)
        { return myObject.getValue(key); }

	    /// <summary>
	    /// Uses the indexer rather than getValue; a null node gives null, and a present node must
	    /// be a JSONObject for the cast.
	    /// </summary>
	    public JsonSerializer getObject(string key)
	    {
	        JSONNode jsonNode = myObject[key];
	        if (jsonNode == null)
	            return null;
		    return new JsonSerializer((JSONObject) jsonNode);
	    }

        /// <summary>
        /// True when getValue finds a non-null node for key.
        /// </summary>
        public bool hasKey(string key)
        { return myObject.getValue(key) != null; }

        /// <summary>
        /// Builds a new chain and lets it read itself from this serializer under key.
        /// </summary>
        public FeatureBindKeyChain getFeatureBindKeyChain(string key)
        {
            FeatureBindKeyChain featureBindKeyChain = new FeatureBindKeyChain();
            featureBindKeyChain.unSerialize(this, key);
            return featureBindKeyChain;
        }

        /// <summary>
        /// A missing key gives Str.Empty. Only '#' strings are resolved, as config strings, while
        /// '$' text is returned as written.
        /// </summary>
        public Str getStr(string key)
        {
            JSONNode val = myObject.getValue(key);
            if (val == null)
                return Str.Empty;

            if (val.IsString
                && string.IsNullOrEmpty(val.Value) == false
                && val.Value[0] == '#')
            {
                return ConstantsGetter.getStr((string) val);
            }
            return val.StrValue;
        }

        /// <summary>
        /// Same as getStr(key), except a missing key gives defaultValue, and defaultValue is passed
        /// on to ConfigConstants for '#' strings.
        /// </summary>
        public Str getStr(string key, Str defaultValue)
        {
            JSONNode val = myObject.getValue(key);
            if (val == null)
                return defaultValue;

            if (val.IsString
                && string.IsNullOrEmpty(val.Value) == false
                && val.Value[0] == '#')
            {
                return ConstantsGetter.getStr((string) val, defaultValue);
            }
            
            return val.StrValue;
        }

        public bool getStr(string key, out Str value, Str defaultValue)
        {
            JSONNode val = myObject.getValue(key);
            if(val == null)
            {
                value = defaultValue;
                return false;
            }

            if(val.IsString && string.IsNullOrEmpty(val.Value) == false && val.Value[0] == '#')
            {
				return ConstantsGetter.getStr((string) val, out value, defaultValue);
            }

            value = val.StrValue;
            return true;
        }

        /// <summary>
        /// Returns the raw string form, with no '$' or '#' resolution.
        /// </summary>
        public string getString(string key, string defaultValue = "")
        {
            JSONNode val = myObject.getValue(key);
            if(val == null)
                return defaultValue;

            return (string)val;
        }

        /// <summary>
        /// Missing or empty text gives the default, and text Enum.TryParse rejects throws
        /// GameDataException. Text that parses but names no defined member also gives the default,
        /// such as "99" for an enum without the value 99.
        /// </summary>
        public T getEnum<T>(string key, T defaultValue = default) where T : struct
        {
            string str = getString(key, "");
            if (string.IsNullOrEmpty(str) == false)
            {
                if (Enum.TryParse(str, out T value))
                {
                    if (Enum.IsDefined(typeof(T), value))
                        return value;
                }
                else
                    throw new GameDataException("key = " + str + " cannot be converted to enum " + typeof(T));
            }
            
            return defaultValue;
        }

        public bool getString(string key, out string value, string defaultValue = "")
        {
            JSONNode val = myObject.getValue(key);
            if(val == null)
            {
                value = defaultValue;
                return false;
            }

            value = (string)val;
            return true;
        }

        /// <summary>
        /// Uses a new empty JSONArray when none is given; the returned Array wraps the same array
        /// that was added under key.
        /// </summary>
        public Array addArray(string key, JSONArray array = null)
        {
            if(array == null)
                array = new JSONArray();
            myObject.Add(key, array);
            return new Array(array);
        }

        /// <summary>
        /// Stores the array held by the wrapper and returns the wrapper itself.
        /// </summary>
        public Array addJsonSerializerArray(string key, Array array)
        {
            JSONArray jsonArray = array.getJSONArray();
            myObject.Add(key, jsonArray);
            return array;
        }

        /// <summary>
        /// Returns null when key is missing or its value is not a JSONArray.
        /// </summary>
        public Array getJsonSerializerArray(string key)
        {
            JSONArray jsonArray = myObject[key] as JSONArray;
            if (jsonArray == null)
                return null;

            return new Array(jsonArray);
        }

        /// <summary>
        /// Writes an empty string first, then writes the tree with a four-space indent, and closes
        /// the writer last.
        /// </summary>
        public void serializeDirectlyToFile(TextFileWriter file)
        {
            file.WriteAll("");
            myObject.writeToFile(file, str_aIndent.String);
            file.CloseWriter();
        }

        /// <summary>
        /// Logs the shared builder's capacity at debug level before rendering with a four-space
        /// indent.
        /// </summary>
        public string serialize()
        {
            staticBuilder.Clear();
            GameContext.GetLogger(LogLevel.debug)?.Log("blue", staticBuilder.Capacity.ToString() + "Capacity");
            GameContext.GetLogger(LogLevel.debug)?.Log("blue", staticBuilder.MaxCapacity.ToString() + "MaxCapacity");
            return myObject.ToString(staticBuilder, str_aIndent.String).ToString();
        }

        public string serializeWithIndent(string indent)
        {
            staticBuilder.Clear();
            return myObject.ToString(staticBuilder, indent).ToString();
        }

        /// <summary>
        /// Renders without indentation.
        /// </summary>
        public string serializeWithoutIndent()
        {
            staticBuilder.Clear();
            return myObject.ToString(staticBuilder).ToString();
        }

        /// <summary>
        /// Replaces the current tree with the parsed text; the parse result must be a JSON object
        /// for the cast.
        /// </summary>
        public void unSerialize(string text)
        { myObject = (JSONObject) JSON.Parse(text); }

        /// <summary>
        /// False after a parse that produced null.
        /// </summary>
        public bool validate()
        { return myObject != null; }

        /// <summary>
        /// Wraps a JSONArray whose items are read as JSON objects and handed out as JsonSerializer
        /// instances.
        /// </summary>
        public class Array
        {
            private readonly JSONArray myArray;

            public Array(JSONArray array)
            { myArray = array; }

            public JSONArray getJSONArray()
            { return myArray; }

            /// <summary>
            /// Appends a new empty object and returns a serializer for filling it in.
            /// </summary>
            public JsonSerializer addItem()
            {
                JSONObject newObj = new JSONObject();
                myArray.Add(newObj);
                return new JsonSerializer(newObj);
            }

            public JsonSerializer addItem(JsonSerializer objectSerializer)
            {
                JSONObject newObj = objectSerializer.myObject;
                myArray.Add(newObj);
                return objectSerializer;
            }

            /// <summary>
            /// The item at index must be a JSONObject; getNode reads items of any type.
            /// </summary>
            public JsonSerializer getItem(int index)
            { return new JsonSerializer((JSONObject) myArray[index]); }

            /// <summary>
            /// Removes the item at index and wraps the removed node.
            /// </summary>
            public JsonSerializer removeItem(int index)
            { return new JsonSerializer((JSONObject) myArray.Remove(index)); }

            public JSONNode getNode(int index)
            { return myArray[index]; }

            public int size()
            { return myArray.Count; }
        }

        /// <summary>
        /// Loads the file through create, which throws FileNotFoundException for a missing file,
        /// and then lets obj read itself; returns obj, or default when the serializer or its tree
        /// is null.
        /// </summary>
        public static TSerializable unSerialize<TSerializable>(string filePath, TSerializable obj)
                            where TSerializable : ISerializable
        {
            JsonSerializer jsonSerializer = create(filePath);
            obj.unSerialize(jsonSerializer);
            if (jsonSerializer == null || jsonSerializer.myObject == null)
                return default;
            
            return obj;
        }

        /// <summary>
        /// With safe set, a missing file returns null instead of throwing; text that parses to null
        /// also returns null.
        /// </summary>
        public static JsonSerializer create(string filePath, bool safe = false)
        {
            TextFileWriter file = new TextFileWriter(filePath, Encoding.UTF8);
            if(file.Exists() == false)
            {
                if (safe)
                    return null;
                throw new FileNotFoundException("Cannot find file: " + filePath);
            }

            string text = file.ReadAll();

            JsonSerializer serializer = new JsonSerializer();
            serializer.unSerialize(text);
            if(serializer.myObject == null)
                return null;
            
            return serializer;
        }
        
        /// <summary>
        /// Same as unSerialize, but loads filePath from the Common resource folder through
        /// createFromCommonTextFile.
        /// </summary>
        public static TSerializable unSerializeAsText<TSerializable>(string filePath, TSerializable obj)
            where TSerializable : ISerializable
        {
            JsonSerializer jsonSerializer = createFromCommonTextFile(Str.create(filePath));
            obj.unSerialize(jsonSerializer);
            if (jsonSerializer == null || jsonSerializer.myObject == null)
                return default;
            
            return obj;
        }

        /// <summary>
        /// Returns null when the parse yields no object.
        /// </summary>
        public static JsonSerializer createFromText(string text)
        {
            JsonSerializer serializer = new JsonSerializer();
            serializer.unSerialize(text);
            if(serializer.myObject == null)
                return null;
            return serializer;
        }

        public static JsonSerializer createFromCommonTextFile(Str resPath, bool mustExist = true)
        { return createFromTextFile(str_Common, resPath, mustExist); }

        public static JsonSerializer createFromTextFile(Str parentPath, Str resPath, bool mustExist = true)
        { return createFromTextFile(parentPath.String, resPath.String, mustExist); }

        /// <summary>
        /// Joins the paths with '/', or uses resPath alone when parentPath is null; for example,
        /// ("Common", "levels/a") gives "Common/levels/a". A file at
        /// Assets/Resources/Common/levels/a.txt on disk is read first. Otherwise Resources.Load
        /// looks up the same path without an extension, and a missing asset throws when mustExist
        /// is set or returns null.
        /// </summary>
        public static JsonSerializer createFromTextFile(string parentPath, string resPath, bool mustExist = true)
        {
            string fullPath = parentPath != null ? (parentPath + "/" + resPath) : resPath;
            
            if(true) // check exist
            {
                JsonSerializer jsonSerializer = create("Assets/Resources/"+fullPath+".txt", true);
                if (jsonSerializer != null)
                    return jsonSerializer;
            }

            UnityEngine.TextAsset textAsset = UnityEngine.Resources.Load<UnityEngine.TextAsset>(fullPath);
            if(textAsset == null)
            {
                if (mustExist)
                    throw new FileNotFoundException("Cannot find file: " + fullPath);
                return null;
            }

            return createFromText(textAsset.text);
        }

        /// <summary>
        /// Same two-step lookup as createFromTextFile, disk file first and then Resources.Load,
        /// without parsing anything.
        /// </summary>
        public static bool exists(string parentPath, string resPath)
        {
            string fullPath = parentPath != null ? (parentPath + "/" + resPath) : resPath;
            
            if(true) // check exist
            {
                bool ok = System.IO.File.Exists("Assets/Resources/"+fullPath+".txt");
                if (ok)
                    return true;
            }

            UnityEngine.TextAsset textAsset = UnityEngine.Resources.Load<UnityEngine.TextAsset>(fullPath);
            if(textAsset == null)
            {
                return false;
            }
            
            return true;
        }

    }
}
