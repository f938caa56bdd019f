namespace ni.utils.json
{
    using System.Globalization;

    /// <summary>
    /// A fractional number. A float keeps the shortest text that reads back as the same float, so
    /// 0.1f is written as 0.1 and not as the digits of the wider double.
    /// </summary>
    public class JSONNumber : JSONNode
    {
        private readonly double myValue;
        private readonly string myText;

        public JSONNumber(double value)
        {
            myValue = value;
            myText = value.ToString("R", CultureInfo.InvariantCulture);
        }

        public JSONNumber(float value)
        {
            myValue = value;
            myText = value.ToString("R", CultureInfo.InvariantCulture);
        }

        public JSONNumber(int value)
            : this((double) value)
        { }

        public override bool IsNumber
        { get { return true; } }

        public override string Value
        { get { return myText; } }

        public override bool AsBool
        { get { return myValue != 0; } }

        public override object getRawData()
        { return myValue; }

        protected override double toDouble()
        { return myValue; }
    }
}
