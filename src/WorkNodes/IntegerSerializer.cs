/*
 * Reads and writes int index keys as 4 bytes: Deserialize wraps the value in an IntKey, and
 * Serialize requires a boxed int.
 */
using System.IO;
using Animation2;
using Components;

namespace WorkNodes
{
    internal class IntegerSerializer : ColumnSerializer
    {
        #region Internal Methods

        public override IndexKey Deserialize(BinaryReader reader)
        {
            return new IntKey(reader.ReadInt32());
        }
        public override void Serialize(BinaryWriter writer, object value)
        {
            writer.Write((int)value);
        }
        #endregion
    }
}
