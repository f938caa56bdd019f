/*
 * Column holding a string, stored in BinaryWriter's format: a 7-bit encoded byte length followed
 * by UTF-8 bytes.
 */
using System.IO;
using Animation2;
using App.Processing;
using Collections;
using Components;
using ni.db;

namespace WorkNodes
{
    internal class StringColumn : TableColumn
    {
        #region Private Fields

        private string _value;
        #endregion

        #region Internal Methods

        internal StringColumn(Table table, string name, int version) : base(table, name, version)
        {
        }

        public override object GetValue()
        {
            return _value;
        }

        public override void SetValue(object value)
        {
            // Null becomes the empty string; a value that is not a string throws
            // InvalidCastException.
            if (value == null)
            {
                value = string.Empty;
            }
            
            _value = (string)value;
        }

        public override void ReadValue(BinaryReader reader)
        {
            // Example: "ab" is read from three bytes, the length 2 and then the two characters.
            _value = reader.ReadString();
        }

        public override object WriteValue(BinaryWriter writer)
        {
            // If neither SetValue nor ReadValue has run, _value is null and this write throws
            // ArgumentNullException.
            writer.Write(_value);
            return _value;
        }

        public override ColumnSerializer CreateSerializer()
        {
            return new StringSerializer();
        }

        public override IValueFactory CreateMetadata()
        {
            return new StringKey();
        }

        public override ColumnType GetColumnType()
        {
            return ColumnType.String;
        }
        #endregion
    }
}
