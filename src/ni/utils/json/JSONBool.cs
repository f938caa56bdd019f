/*
 * A JSON true or false. Value is the text the encoder writes bare, while AsBool and getRawData
 * give the bool itself.
 */
namespace ni.utils.json
{
    public class JSONBool : JSONNode
    {
        private readonly bool myValue;

        public JSONBool(bool value)
        { myValue = value; }

        public override bool IsBoolean
        { get { return true; } }

        public override string Value
        { get { return myValue ? "true" : "false"; } }

        public override bool AsBool
        { get { return myValue; } }

        public override object getRawData()
        { return myValue; }
    }
}
