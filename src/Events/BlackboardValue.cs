/*
 * Keeps an ordered list of mixed values and writes it to, or reads it from, a JsonSerializer.
 * Serialize emits an array under a key with one object per value, each holding a "type" tag and a
 * "value" field. Deserialize walks that array and appends each decoded value. SerializeValue takes
 * the tag from the runtime type name, but uses short tags for FeatureBindKeyChain and nested
 * BlackboardValue. DeserializeValue maps each tag back to a reader, and a nested BlackboardValue
 * recurses through the same pair of methods.
 */
namespace Events {
    using System;
    using System.Globalization;
    using Animation2;
    using Collections;
    using ni.game.logic.features;
    using ni.serialization;
    using ni.utils.str;
    using UnityEngine;

    public class BlackboardValue {
        /// <summary>
        /// Values in insertion order. An element may itself be a BlackboardValue, which is written
        /// as its own nested array.
        /// </summary>
        private readonly ItemList<object> myArray = new ItemList<object>(8);

        /// <summary>
        /// DeserializeValue matches against these tags. The first eight equal the full names that
        /// Type.ToString gives for the types SerializeValue tags by name.
        /// </summary>
        private static readonly Str strUnityEngineVector3 = Str.create("UnityEngine.Vector3");

        private static readonly Str strStr = Str.create("ni.utils.str.Str");

        private static readonly Str strBoolean = Str.create("System.Boolean");

        private static readonly Str strInt32 = Str.create("System.Int32");

        private static readonly Str strInt64 = Str.create("System.Int64");

        private static readonly Str strGuids = Str.create("System.Guid");

        private static readonly Str strString = Str.create("System.String");

        private static readonly Str strFloat = Str.create("System.Single");

        /// <summary>
        /// Short tags written in place of the type name for these two kinds of value.
        /// </summary>
        private static readonly Str strFeatureBindKeyChain = Str.create("FeatureBindKeyChain");

        private static readonly Str strVariantArray = Str.create("VariantArray");

        public BlackboardValue() {
        }

        public void Serialize(JsonSerializer serializer, string key) {
            JsonSerializer.Array array = serializer.addArray(key, null);
            int i = 0;
            while (i < this.myArray.GetCount()) {
                object value = this.myArray.get(i);
                SerializeValue(array.addItem(), value);
                i++;
            }
        }

        /// <summary>
        /// Appends to whatever is already held instead of clearing it first. If no array exists
        /// under the key, it throws GameLoadException.
        /// </summary>
        public void Deserialize(JsonSerializer serializer, string key) {
            JsonSerializer.Array jsonSerializerArray = serializer.getJsonSerializerArray(key);
            if (jsonSerializerArray == null) {
                throw new GameLoadException("myBindKeys.Count == 0");
            }
            for (int i = 0; i < jsonSerializerArray.size(); i++) {
                JsonSerializer item = jsonSerializerArray.getItem(i);
                // The "type" tag chooses the reader. An unknown tag throws NotImplementedException
                // and stops the load partway.
                object value = DeserializeValue(item.getStr("type"), item);
                this.myArray.add(value);
            }
        }

        public void Add(object value) {
            this.myArray.add(value);
        }

        public void Insert(int index, object value) {
            this.myArray.set(index, value);
        }

        public object GetItem(int index) {
            return this.myArray.get(index);
        }

        public int Count() {
            return this.myArray.GetCount();
        }

        /// <summary>
        /// Writes "type" before any value. The FeatureBindKeyChain and BlackboardValue branches
        /// then add "type" again with a short tag, which is the form DeserializeValue recognises
        /// for them.
        /// </summary>
        public static void SerializeValue(JsonSerializer serializer, object value) {
            serializer.add("type", value.GetType().ToString());
            if (value is Guid) {
                Guid guid = (Guid) value;
                // Guid.ToString gives the hyphenated default format, which Guid.TryParse reads
                // back.
                serializer.add("value", guid.ToString());
                return;
            }
            FeatureBindKeyChain featureBindKeyChain = value as FeatureBindKeyChain;
            if (featureBindKeyChain != null) {
                serializer.add("type", strFeatureBindKeyChain.String);
                featureBindKeyChain.serialize(serializer, "value");
                return;
            }
            BlackboardValue blackboardValue = value as BlackboardValue;
            if (blackboardValue != null) {
                serializer.add("type", strVariantArray.String);
                blackboardValue.Serialize(serializer, "value");
                return;
            }
            if (value is float) {
                float floatValue = (float) value;
                // Invariant culture fixes the decimal point, so 1.5 is stored as "1.5" rather than
                // "1,5" under locales that use a comma.
                serializer.add("value", floatValue.ToString(CultureInfo.InvariantCulture));
                return;
            }
            // Every other value falls back to ToString. On load, only the tags listed in
            // DeserializeValue are understood.
            serializer.add("value", value.ToString());
        }

        public static object DeserializeValue(Str type, JsonSerializer serializer) {
            if (type == strUnityEngineVector3) {
                return SerializerHelper.vector3FromString(serializer.getString("value", ""));
            }
            if (type == strStr) {
                return serializer.getStr("value");
            }
            if (type == strBoolean) {
                return serializer.getBool("value", false);
            }
            if (type == strInt32) {
                return serializer.getInt("value", 0);
            }
            if (type == strInt64) {
                long longValue;
                // If TryParse fails, longValue is left at 0, so a missing or malformed entry loads
                // as 0L instead of throwing.
                long.TryParse(serializer.getString("value", ""), NumberStyles.Integer, CultureInfo.InvariantCulture, out longValue);
                return longValue;
            }
            if (type == strString) {
                return serializer.getString("value", "");
            }
            if (type == strFloat) {
                return serializer.getFloat("value", 0f);
            }
            if (type == strGuids) {
                Guid result;
                // An unparseable or missing string yields Guid.Empty.
                Guid.TryParse(serializer.getString("value", ""), out result);
                return result;
            }
            if (type == strFeatureBindKeyChain) {
                FeatureBindKeyChain featureBindKeyChain = new FeatureBindKeyChain();
                featureBindKeyChain.unSerialize(serializer, "value");
                return featureBindKeyChain;
            }
            if (type == strVariantArray) {
                BlackboardValue blackboardValue = new BlackboardValue();
                // Recurses: the nested array sits under the "value" key of this item.
                blackboardValue.Deserialize(serializer, "value");
                return blackboardValue;
            }
            throw new NotImplementedException();
        }
    }
}
