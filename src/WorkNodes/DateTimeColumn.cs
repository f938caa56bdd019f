/*
 * Column holding a DateTime, stored in binary as its 64-bit tick count.
 */
using System;
using System.IO;
using Animation2;
using App.Processing;
using Collections;
using Components;
using ni.db;

namespace WorkNodes
{
    internal class DateTimeColumn : TableColumn
    {
        #region Private Fields

        private DateTime _value;
        #endregion

        #region Internal Methods

        internal DateTimeColumn(Table table, string name, int version) : base(table, name, version)
        {
        }

        public override void ReadValue(BinaryReader reader)
        {
            try
            {
                // Ticks outside 0 to DateTime.MaxValue.Ticks make the constructor throw, and this
                // is reported as a ConfigException.
                _value = new DateTime(reader.ReadInt64());
            }
            catch (ArgumentOutOfRangeException)
            {
                throw new ConfigException("Invalid DateTime ticks value");
            }
        }

        public override object WriteValue(BinaryWriter writer)
        {
            // Only Ticks is written, so Kind is lost and a value read back has
            // DateTimeKind.Unspecified.
            writer.Write(_value.Ticks);
            return _value;
        }

        public override ColumnSerializer CreateSerializer()
        {
            // The serializer writes the same tick format, so index keys match the column's own
            // encoding.
            return new DateTimeSerializer();
        }

        public override IValueFactory CreateMetadata()
        {
            return new DateTimeKey();
        }

        public override object GetValue()
        {
            return _value;
        }
        public override void SetValue(object value)
        {
            // Null becomes DateTime.MinValue, which has tick count 0; any other non-DateTime value
            // throws InvalidCastException.
            if (value == null)
            {
                value = DateTime.MinValue;
            }
            
            _value = (DateTime)value;
        }
        public override ColumnType GetColumnType()
        {
            return ColumnType.DateTime;
        }
        #endregion
    }
}
