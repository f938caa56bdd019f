/*
 * Combines two serializers into one for compound keys. Serialize writes the primary part, then the
 * secondary part, with no separator between them. Deserialize reads the two parts back in that
 * same order into a CompoundKey wrapped in an ObjectKey.
 */
using System.IO;
using Animation2;
using App.Processing;
using Components;

namespace WorkNodes
{
    internal class PairSerializer : ColumnSerializer
    {
        #region Private Fields
        private readonly ColumnSerializer _primary;
        private readonly ColumnSerializer _secondary;
        #endregion

        #region Internal Methods

        public PairSerializer(ColumnSerializer primary, ColumnSerializer secondary)
        {
            _primary = primary;
            _secondary = secondary;
        }

        public override IndexKey Deserialize(BinaryReader reader)
        {
            var primary = _primary.Deserialize(reader);
            var secondary = _secondary.Deserialize(reader);

            return new ObjectKey(new CompoundKey(primary, secondary));
        }
        public override void Serialize(BinaryWriter writer, object value)
        {
            // The value must be a CompoundKey, and each part's raw value is taken with GetValue.
            // With IntegerSerializer and StringSerializer, 7 and "ab" give 4 bytes and then 3
            // bytes.
            var primaryValue = ((CompoundKey)value)._primary.GetValue();
            var secondaryValue = ((CompoundKey)value)._secondary.GetValue();
            _primary.Serialize(writer, primaryValue);
            _secondary.Serialize(writer, secondaryValue);
        }
        #endregion
    }
}
