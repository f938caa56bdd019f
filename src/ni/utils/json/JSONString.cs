/*
 * A JSON string; IsString makes the encoder quote and escape Value instead of writing it bare.
 */
namespace ni.utils.json
{
    public class JSONString : JSONNode
    {
        private readonly string myValue;

        public JSONString(string value)
        { myValue = value; }

        public override bool IsString
        { get { return true; } }

        public override string Value
        { get { return myValue; } }

        public override object getRawData()
        { return myValue; }
    }
}
