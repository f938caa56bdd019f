/*
 * Column holding an int, stored in binary as 4 little-endian bytes through BinaryWriter and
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
    internal class IntegerColumn : TableColumn
    {
        #region Private Fields

        private int _value;
        #endregion

        #region Internal Methods

        internal IntegerColumn(Table table, string name, int version) : base(table, name, version)
        {
        }

        public override object GetValue()
        {
            return _value;
        }

        public override void SetValue(object value)
        {
            // Null becomes 0. The unboxing cast needs a boxed int exactly, so a boxed long such as
            // 5L or a boxed short throws InvalidCastException.
            if (value == null)
            {
                value = 0;
            }
            
            _value = (int)value;
        }

        public override void ReadValue(BinaryReader reader)
        {
            _value = reader.ReadInt32();
        }

        public override object WriteValue(BinaryWriter writer)
        {
            writer.Write(_value);
            // Returns the written value boxed.
            return _value;
        }

        /// <summary>
        /// The serializer reads and writes the same 4-byte form, producing IntKey values for the
        /// index.
        /// </summary>
        public override ColumnSerializer CreateSerializer()
        {
            return new IntegerSerializer();
        }

        public override IValueFactory CreateMetadata()
        {
            return new IntKey();
        }

        public override ColumnType GetColumnType()
        {
            return ColumnType.Integer;
        }
        #endregion
    }
}
