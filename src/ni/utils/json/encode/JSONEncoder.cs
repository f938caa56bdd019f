/*
 * encode starts writeNode at depth 0. writeNode sends objects and arrays to their writers, which
 * call it back for each child at depth + 1, and writes any other node as its Value, quoted and
 * escaped only when IsString. Depth is how many copies of the indent newLine writes. Everything is
 * appended to the caller's builder, which is returned for chaining.
 */
namespace ni.utils.json.encode
{
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// Writes a JSON tree as text. With an indent, each member or element goes on its own line,
    /// indented once more per level, and a key is followed by " : " (a layout people can read and
    /// edit). Without one (null), the text has no spaces or line breaks. An empty object or array
    /// is written as {} or [] either way. Strings are escaped as JSON requires; other characters,
    /// non-ASCII included, are written as they are.
    /// </summary>
    public static class JSONEncoder
    {
        public static StringBuilder encode(StringBuilder builder, JSONNode node, string indent)
        {
            writeNode(builder, node, indent, 0);
            return builder;
        }

        private static void writeNode(StringBuilder builder, JSONNode node, string indent, int depth)
        {
            JSONObject jsonObject = node as JSONObject;
            if (jsonObject != null)
            {
                writeObject(builder, jsonObject, indent, depth);
                return;
            }

            JSONArray jsonArray = node as JSONArray;
            if (jsonArray != null)
            {
                writeArray(builder, jsonArray, indent, depth);
                return;
            }

            if (node.IsString)
            {
                writeString(builder, node.Value);
                return;
            }

            // A non-string leaf is written bare as its Value text, for example JSONBool's true or
            // false; a null Value is written as null.
            string value = node.Value;
            builder.Append(value == null ? "null" : value);
        }

        private static void writeObject(StringBuilder builder, JSONObject jsonObject, string indent, int depth)
        {
            // Members are written in the order getKeys gives.
            IReadOnlyList<string> keys = jsonObject.getKeys();
            if (keys.Count == 0)
            {
                builder.Append("{}");
                return;
            }

            builder.Append('{');
            for (int i = 0; i < keys.Count; i++)
            {
                // The comma goes before the line break, so it ends the previous line. With an
                // indent of two spaces, {"a":1,"b":[]} comes out as {\n  "a" : 1,\n  "b" : []\n}.
                if (i > 0)
                    builder.Append(',');
                newLine(builder, indent, depth + 1);
                writeString(builder, keys[i]);
                builder.Append(indent == null ? ":" : " : ");
                writeNode(builder, jsonObject.getValue(keys[i]), indent, depth + 1);
            }

            // The closing brace goes on its own line at the parent's depth, one indent less than
            // the members.
            newLine(builder, indent, depth);
            builder.Append('}');
        }

        private static void writeArray(StringBuilder builder, JSONArray jsonArray, string indent, int depth)
        {
            if (jsonArray.Count == 0)
            {
                builder.Append("[]");
                return;
            }

            builder.Append('[');
            for (int i = 0; i < jsonArray.Count; i++)
            {
                if (i > 0)
                    builder.Append(',');
                newLine(builder, indent, depth + 1);
                writeNode(builder, jsonArray[i], indent, depth + 1);
            }

            newLine(builder, indent, depth);
            builder.Append(']');
        }

        private static void newLine(StringBuilder builder, string indent, int depth)
        {
            // A null indent means compact text with no breaks; an empty indent still breaks lines
            // but indents nothing.
            if (indent == null)
                return;
            builder.Append('\n');
            for (int i = 0; i < depth; i++)
                builder.Append(indent);
        }

        private static void writeString(StringBuilder builder, string text)
        {
            builder.Append('"');
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                switch (c)
                {
                    case '"': builder.Append("\\\""); break;
                    case '\\': builder.Append("\\\\"); break;
                    case '\n': builder.Append("\\n"); break;
                    case '\r': builder.Append("\\r"); break;
                    case '\t': builder.Append("\\t"); break;
                    case '\b': builder.Append("\\b"); break;
                    case '\f': builder.Append("\\f"); break;
                    default:
                        if (c < ' ')
                            builder.Append("\\u").Append(((int) c).ToString("x4"));
                        else
                            builder.Append(c);
                        break;
                }
            }
            builder.Append('"');
        }
    }
}
