/*
 * Reads and writes index keys for DateTime columns as 64-bit tick counts; unlike
 * DateTimeColumn.ReadValue, this code throws ArgumentOutOfRangeException directly when the tick
 * count is out of range.
 */
using System;
using System.IO;
using Animation2;
using Components;

namespace WorkNodes
{
    internal class DateTimeSerializer : ColumnSerializer
    {
        #region Internal Methods

        public override IndexKey Deserialize(BinaryReader reader)
        {
            return new DateTimeKey(new DateTime(reader.ReadInt64()));
        }

        public override void Serialize(BinaryWriter writer, object value)
        {
            DateTime d = (DateTime)value;
            writer.Write(d.Ticks);
        }
        #endregion
    }
}
