/*
 * Column holding a double, stored in binary as an 8-byte IEEE 754 value through BinaryWriter and
 * BinaryReader.
 */
using System.IO;
using Animation2;
using App.Processing;
using Collections;
using Components;
using ni.db;

namespace WorkNodes
{
    internal class DoubleColumn : TableColumn
    {
        #region Private Fields

        private double _value;
        #endregion

        #region Internal Methods

        internal DoubleColumn(Table table, string name, int version) : base(table, name, version)
        {
        }

        public override object GetValue()
        {
            return _value;
        }

        public override void SetValue(object value)
        {
            // Null becomes 0d. The unboxing cast needs a boxed double exactly, so a boxed int such
            // as 5 throws InvalidCastException instead of becoming 5.0.
            if (value == null)
            {
                value = 0d;
            }
            
            _value = (double)value;
        }

        public override void ReadValue(BinaryReader reader)
        {
            _value = reader.ReadDouble();
        }

        public override object WriteValue(BinaryWriter writer)
        {
            writer.Write(_value);
            // Returns the written value boxed as a double.
            return _value;
        }

        /// <summary>
        /// The serializer uses the same 8-byte encoding for index keys.
        /// </summary>
        public override ColumnSerializer CreateSerializer()
        {
            return new DoubleSerializer();
        }

        public override IValueFactory CreateMetadata()
        {
            return new DoubleKey();
        }

        public override ColumnType GetColumnType()
        {
            return ColumnType.Double;
        }
        #endregion
    }
}
