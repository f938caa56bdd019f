/*
 * Defines the base for a table column that holds one current value under a name and version.
 * Subclasses supply value access, binary reading and writing of that value, a serializer for index
 * keys, a key factory from CreateMetadata and the column type. The index holder is set and read
 * from outside.
 */
using System.IO;
using App.Processing;
using Collections;
using ni.db;
using WorkNodes;

namespace Animation2
{
    internal abstract class TableColumn
    {
        #region Protected Fields

        protected string _name;
        protected int _version;
        #endregion

        #region Private Fields

        private IStateHolder _index;
        #endregion

        #region Internal Methods

        internal TableColumn(Table table, string name, int version)
        {
            _name = name;
            _version = version;
        }

        public abstract ColumnSerializer CreateSerializer();
        public abstract IValueFactory CreateMetadata();
        public abstract object GetValue();
        public abstract void SetValue(object value);
        public abstract object WriteValue(BinaryWriter writer);
        public abstract void ReadValue(BinaryReader reader);
        public abstract ColumnType GetColumnType();

        public string GetName()
        {
            return _name;
        }

        /// <summary>
        /// Puts the current value into the map under the column's name.
        /// </summary>
        public void AddTo(HashMap<string, object> map)
        {
            map.Put(_name, GetValue());
        }

        public IStateHolder GetIndex()
        {
            return _index;
        }
        public void SetIndex(IStateHolder index)
        {
            _index = index;
        }
        #endregion
    }
}
