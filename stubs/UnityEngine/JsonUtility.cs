// Stand-in for Unity's UnityEngine.JsonUtility (Unity can't be had here): JSON through
// System.Text.Json, with Unity's rule of what is serialized: an object's public fields (not
// properties, not readonly or [NonSerialized] fields).
using System;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions ourCompact = makeOptions(false);
        private static readonly JsonSerializerOptions ourPretty = makeOptions(true);

        private static JsonSerializerOptions makeOptions(bool prettyPrint)
        {
            DefaultJsonTypeInfoResolver resolver = new DefaultJsonTypeInfoResolver();
            resolver.Modifiers.Add(keepSerializedFields);
            return new JsonSerializerOptions
            {
                IncludeFields = true,
                IgnoreReadOnlyFields = true,
                WriteIndented = prettyPrint,
                IndentSize = 4,
                TypeInfoResolver = resolver
            };
        }

        /// <summary>
        /// Only public fields arrive here, because System.Text.Json's default resolver lists only
        /// public members; a private [SerializeField] field, which Unity writes and reads, is left
        /// out of the JSON.
        /// </summary>
        private static void keepSerializedFields(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object) return;
            for (int i = info.Properties.Count - 1; i >= 0; i--)
            {
                FieldInfo field = info.Properties[i].AttributeProvider as FieldInfo;
                if (field == null || field.IsDefined(typeof(NonSerializedAttribute))) info.Properties.RemoveAt(i);
            }
        }

        public static string ToJson(object obj)
        {
            return ToJson(obj, false);
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            return JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? ourPretty : ourCompact);
        }

        public static T FromJson<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json, ourCompact);
        }
    }
}
