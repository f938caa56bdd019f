namespace ni.utils.json
{
    using System.Globalization;

    /// <summary>
    /// A whole number, kept exactly in the whole long range, which a double can't do.
    /// </summary>
    public class JSONLong : JSONNode
    {
        private readonly long myValue;

        public JSONLong(long value)
        { myValue = value; }

        public override bool IsNumber
        { get { return true; } }

        public override string Value
        { get { return myValue.ToString(CultureInfo.InvariantCulture); } }

        public override bool AsBool
        { get { return myValue != 0; } }

        public override object getRawData()
        { return myValue; }

        protected override double toDouble()
        { return myValue; }
    }
}
