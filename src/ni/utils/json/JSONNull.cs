namespace ni.utils.json
{
    /// <summary>
    /// A JSON null read from text. It is a node, so a key holding null is still present; its
    /// Value and raw data are null.
    /// </summary>
    public class JSONNull : JSONNode
    {
        public override string Value
        { get { return null; } }

        public override object getRawData()
        { return null; }
    }
}
