namespace ni.utils.json
{
    using Animation2;
    using ni.serialization;
    using ni.utils.json.encode;
    using ni.utils.math;
    using ni.utils.str;
    using System.Text;

    /// <summary>
    /// One value of a JSON tree. A scalar keeps its text in Value: a number as it is written, a
    /// bool as "true" or "false", a JSON null as null. The conversions read that text, so a
    /// string "5" converts to the number 5 as well.
    /// </summary>
    public abstract class JSONNode
    {
        public virtual bool IsString
        { get { return false; } }

        public virtual bool IsNumber
        { get { return false; } }

        public virtual bool IsBoolean
        { get { return false; } }

        /// <summary>
        /// The text of a scalar, null for a JSON null, and empty for an object or an array.
        /// </summary>
        public virtual string Value
        { get { return ""; } }

        public Str StrValue
        {
            get
            {
                string value = Value;
                return value == null ? null : Str.create(value);
            }
        }

        /// <summary>
        /// Text that is not a number reads as 0.
        /// </summary>
        public int AsInt
        { get { return (int) toDouble(); } }

        public float AsFloat
        { get { return (float) toDouble(); } }

        /// <summary>
        /// A number is true when it is not 0; any other value is true only for the text "true" in
        /// any letter case.
        /// </summary>
        public virtual bool AsBool
        {
            get
            {
                bool result;
                NIMathUtils.TryParse(Value, out result);
                return result;
            }
        }

        /// <summary>
        /// The value as a plain object: string, long, double, bool, or null for a JSON null. An
        /// object or an array gives the node itself.
        /// </summary>
        public virtual object getRawData()
        { return this; }

        /// <summary>
        /// Writes this node, whatever its kind, under the key.
        /// </summary>
        public void add(string key, JsonSerializer serializer)
        { serializer.add(key, this); }

        protected virtual double toDouble()
        {
            double result;
            NIMathUtils.TryParse(Value, out result);
            return result;
        }

        /// <summary>
        /// Appends the JSON text, one member or element a line, each level indented by one more
        /// indent. Returns the builder.
        /// </summary>
        public StringBuilder ToString(StringBuilder builder, string indent)
        { return JSONEncoder.encode(builder, this, indent); }

        /// <summary>
        /// Appends the JSON text on one line with no spaces. Returns the builder.
        /// </summary>
        public StringBuilder ToString(StringBuilder builder)
        { return JSONEncoder.encode(builder, this, null); }

        /// <summary>
        /// Appends the indented JSON text to the file; the caller flushes it.
        /// </summary>
        public void writeToFile(TextFileWriter file, string indent)
        { file.Append(ToString(new StringBuilder(), indent).ToString()); }

        public static explicit operator string(JSONNode node)
        { return node.Value; }

        public static explicit operator float(JSONNode node)
        { return node.AsFloat; }

        public static explicit operator double(JSONNode node)
        { return node.toDouble(); }

        public static explicit operator int(JSONNode node)
        { return node.AsInt; }

        public static explicit operator bool(JSONNode node)
        { return node.AsBool; }
    }
}
