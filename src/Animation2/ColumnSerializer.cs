/*
 * Abstract base for reading index keys and writing values in binary form.
 */
using System.IO;
using WorkNodes;

namespace Animation2 {
    internal abstract class ColumnSerializer
    {
        public abstract IndexKey Deserialize(BinaryReader reader);
        public abstract void Serialize(BinaryWriter writer, object value);
    }
}
