/*
 * Reads and writes string index keys in BinaryWriter's length-prefixed form, wrapping read values
 * in StringKey; Serialize needs a string value.
 */
using System.IO;
using Animation2;
using Components;

namespace WorkNodes
{
    internal class StringSerializer : ColumnSerializer
    {
        #region Internal Methods

        public override IndexKey Deserialize(BinaryReader reader)
        {
            return new StringKey(reader.ReadString());
        }
        public override void Serialize(BinaryWriter writer, object value)
        {
            writer.Write((string)value);
        }
        #endregion
    }
}
