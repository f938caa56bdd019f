/*
 * Reads and writes double index keys as 8 bytes, wrapping read values in DoubleKey; Serialize
 * needs a boxed double.
 */
using System.IO;
using Components;

namespace WorkNodes {
    internal class DoubleSerializer : Animation2.ColumnSerializer
    {
        public override IndexKey Deserialize(BinaryReader reader) {
            return new DoubleKey(reader.ReadDouble());
        }

        public override void Serialize(BinaryWriter writer, object value) {
            writer.Write((double)value);
        }
    }
}
