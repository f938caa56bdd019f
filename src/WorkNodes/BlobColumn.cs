/*
 * Column whose value is a BlobFile: only the blob's id string is written and read, and the file
 * contents stay on disk in the blob folder.
 */
using System.IO;
using Animation2;
using App.Processing;
using Collections;
using ni.db;

namespace WorkNodes
{
    internal class BlobColumn : TableColumn
    {
        #region Private Fields

        private BlobFile _value;
        private readonly Table _table;
        #endregion

        #region Internal Methods

        internal BlobColumn(Table table, string name, int version) : base(table, name, version)
        {
            _table = table;
        }

        public override object GetValue()
        {
            return _value;
        }
        public override void SetValue(object value)
        {
            // A null value is ignored and the previous blob is kept, unlike the other column
            // types, which substitute a default.
            if (value != null)
            {
                _value = (BlobFile)value;
            }
        }

        /// <summary>
        /// Deletes the file of the current blob; with no value set, this call throws
        /// NullReferenceException.
        /// </summary>
        public void GetName()
        {
            _value.Delete();
        }

        public override void ReadValue(BinaryReader reader)
        {
            var id = reader.ReadString();
            _value = new BlobFile(_table, id);
        }

        public override object WriteValue(BinaryWriter writer)
        {
            writer.Write(_value.GetId());
            return _value;
        }

        public override ColumnSerializer CreateSerializer()
        {
            // No serializer or key factory exists for blobs, so both methods return null.
            return null;
        }

        public override IValueFactory CreateMetadata()
        {
            return null;
        }

        public override ColumnType GetColumnType()
        {
            return ColumnType.BLOB;
        }
        #endregion
    }
}
