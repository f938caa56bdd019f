using System;
using System.Collections;
using System.Collections.Generic;


namespace App.Processing
{
	public class ColumnInfo
	{
		private string _name;
		private ni.db.ColumnType _type;

		public ColumnInfo(string name, ni.db.ColumnType type)
		{
			_name = name; _type = type;
		}
		public string Name()
		{
			return _name;
		}
		public ni.db.ColumnType DataType()
		{
			return _type;
		}
	}

	public class NoMessageException : System.Exception
	{
		/// <summary>  Constructs the exception without a message.
		/// 
		/// </summary>
		public NoMessageException() : base() { }
	}

	public class StructureException : Exception
	{


		public StructureException(string message) : base(message) { }
	}

	public class RecordException : Exception
	{
		public RecordException(string msg) : base(msg) { }
	}


	public class FieldException : Exception
	{
		public FieldException(string msg) : base(msg) { }
	}


	public class ArgumentNameException : ArgumentException
	{
		public ArgumentNameException(string paramName, string message)
			: base(paramName, message)
		{
		}
	}


	public class ArgumentValueException : ArgumentException
	{
		public ArgumentValueException(string paramName, string message)
			: base(paramName, message)
		{
		}
	}

	public class ArgumentKeyException : ArgumentException
	{
		public ArgumentKeyException(string paramName, string message)
			: base(paramName, message)
		{
		}
	}

	public class ArgumentOrderException : ArgumentException
	{
		public ArgumentOrderException(string paramName, string message)
			: base(paramName, message)
		{
		}
	}

	public class QueryException : System.Exception
	{
		public QueryException(string msg) : base(msg) { }
	}

	public class CursorException : System.Exception
	{
		public CursorException(string msg) : base(msg) { }
	}

	public class IndexException : System.Exception
	{
		public IndexException(string msg) : base(msg) { }
	}

	public class ColumnException : System.Exception
	{
		public ColumnException(string msg) : base(msg) { }
	}

	public class ConfigException : System.Exception
	{
		public ConfigException(string msg) : base(msg) { }
	}
}

namespace WorkNodes
{
	using System;
	using Collections;
	using App.Processing;


	/// <summary>
	/// Base of the typed index keys. Subclasses must override CompareTo, since the base throws, and
	/// the factory methods let each index make keys of its own type.
	/// </summary>
	internal abstract class IndexKey : System.IComparable, IValueFactory
	{
		// the offset &/or list of the equal (same data) records in the table 
		private object _offsetOrList;

		// abstract methods
		// because it  don't now the Type of the key
		public abstract IndexKey CreateValue(object value);
		public abstract IndexKey CreateDefault();

		// virtual methods
		public virtual object GetValue()
		{
			return null;
		}
		public virtual void SetValue(object val) { }

		/// <summary>  
		/// will add an offset to _offsetOrList 
		/// </summary>  
		public void AddOffset(int offset)
		{
			// _offsetOrList is null with no offsets, a boxed int with one, and an IntSet from the
			// second on. Adding 4 then 9 turns the single 4 into the set {4, 9}.
			if (_offsetOrList == null)
			{
				_offsetOrList = offset;
				return;
			}
			if (_offsetOrList is int)
			{
				IntSet ar = new IntSet();
				ar.Add((int)_offsetOrList);
				ar.Add(offset);
				_offsetOrList = ar;
				return;
			}
			((IntSet)_offsetOrList).Add(offset);
		}

		/// <summary>  
		/// will remove the offset
		/// </summary>  
		public void RemoveOffset(int offset)
		{
			// Once it is an IntSet, the holder never goes back to a single int. The set may shrink
			// to one or zero entries, which OffsetCount() reports.
			if (_offsetOrList is IntSet)
			{
				IntSet ar = (IntSet)_offsetOrList;
				int index = ar.BinarySearch(offset);
				ar.RemoveAt(index);
			}
			else
			{
				_offsetOrList = null;
			}
		}

		/// <summary>  
		/// get List size
		/// </summary>  
		public int OffsetCount()
		{
			if (_offsetOrList is IntSet)
			{
				return ((IntSet)_offsetOrList).Count;
			}
			if (_offsetOrList != null)
			{
				return 1;
			}
			return 0;
		}

		/// <summary>  
		/// get List
		/// </summary>  
		public ICollection GetOffsets()
		{
			if (_offsetOrList is IntSet)
			{
				return (IntSet)_offsetOrList;
			}
			// Requires at least one offset, since with none the unboxing of null fails. A single
			// offset is returned in a new one-element array.
			return new int[] { (int)_offsetOrList };
		}

		/// <summary>  
		/// by implementing the interface IComparable
		/// will be able to do operation
		/// </summary>  
		public virtual int CompareTo(object obj)
		{
			throw new Exception("CompareTo");
		}
	}
}

namespace Components
{
	using System.Globalization;
	using WorkNodes;
	using App.Processing;

	/// <summary>  
	/// class int the key
	/// </summary>  
	internal class IntKey : IndexKey
	{
		int _key;

		public override IndexKey CreateValue(object value)
		{
			return new IntKey(value);
		}

		public override IndexKey CreateDefault()
		{
			return new IntKey();
		}

		public IntKey(object val)
		{
			_key = (int)val;
		}

		public IntKey() { }

		/// <summary> get the value of the key  </summary>  
		public override object GetValue()
		{
			return _key;
		}

		/// <summary> set the value of the key  </summary>    
		public override void SetValue(object val)
		{
			_key = (int)val;
		}

		/// <summary>  compare to  </summary>   
		public override int CompareTo(object obj)
		{
			return _key.CompareTo(((IntKey)obj)._key);
		}
	}

	/// <summary>  
	/// class double the key type
	/// </summary>  
	internal class DoubleKey : IndexKey
	{
		double _key;
		public override IndexKey CreateValue(object value)
		{
			return new DoubleKey(value);
		}
		public override IndexKey CreateDefault()
		{
			return new DoubleKey();
		}
		public DoubleKey(object val)
		{
			_key = (double)val;
		}
		public DoubleKey() { }


		public override object GetValue()
		{
			return _key;
		}
		public override void SetValue(object val)
		{
			_key = (double)val;
		}

		public override int CompareTo(object obj)
		{
			double cmp = ((DoubleKey)obj)._key;
			if (_key < cmp)
			{
				return -1;
			}
			else if (_key > cmp)
			{
				return 1;
			}
			else
			{
				return 0;
			}
		}
	}

	/// <summary>  
	/// class string the key
	/// </summary>  
	internal class StringKey : IndexKey
	{
		string _key;

		public override IndexKey CreateValue(object value)
		{
			return new StringKey(value);
		}

		public override IndexKey CreateDefault()
		{
			return new StringKey();
		}

		public StringKey(object val)
		{
			_key = (string)val;
		}

		public StringKey() { }

		/// <summary> get the value of the key  </summary>  
		public override object GetValue()
		{
			return _key;
		}

		/// <summary> set the value of the key  </summary>  
		public override void SetValue(object val)
		{
			_key = (string)val;
		}

		/// <summary> this static var is used to compare the strings </summary>  
		private static CompareInfo _comparer = System.Globalization.CultureInfo.CurrentCulture.CompareInfo;
		/// <summary>  
		/// compore to  
		/// </summary>  
		public override int CompareTo(object obj)
		{
			// Uses the culture current when this class was first initialised. With IgnoreCase,
			// "abc" and "ABC" are one key and share its offsets. StringSort compares hyphens and
			// apostrophes as symbols rather than with word-sort weighting.
			return _comparer.Compare(_key, ((StringKey)obj)._key, CompareOptions.IgnoreCase | CompareOptions.StringSort);
		}
	}

	/// <summary>  
	/// class date the key
	/// </summary>  
	internal class DateTimeKey : IndexKey
	{
		System.DateTime _key;

		public override IndexKey CreateValue(object value)
		{
			return new DateTimeKey(value);
		}

		public override IndexKey CreateDefault()
		{
			return new DateTimeKey();
		}

		public DateTimeKey(object val)
		{
			_key = (System.DateTime)val;
		}

		public DateTimeKey() { }

		/// <summary> get the key value  </summary>  
		public override object GetValue()
		{
			return _key;
		}

		/// <summary> set the key value  </summary>  
		public override void SetValue(object val)
		{
			_key = (System.DateTime)val;
		}

		/// <summary> compare to </summary>  
		public override int CompareTo(object obj)
		{
			// Compares ticks only and ignores DateTimeKind, so equal ticks in UTC and local time
			// are the same key.
			return System.DateTime.Compare(_key, ((DateTimeKey)obj)._key);
		}
	}

	/// <summary>  
	/// class object the key
	/// </summary>  
	internal class ObjectKey : IndexKey
	{
		CompoundKey _key;

		public override IndexKey CreateValue(object value)
		{
			return new ObjectKey(value);
		}

		public override IndexKey CreateDefault()
		{
			return new ObjectKey();
		}

		public ObjectKey(object val)
		{
			_key = (CompoundKey)val;
		}

		public ObjectKey() { }

		/// <summary> get the key value  </summary> 
		public override object GetValue()
		{
			return _key;
		}

		/// <summary> set the key value  </summary>  
		public override void SetValue(object val)
		{
			_key = (CompoundKey)val;
		}

		/// <summary> compare to  </summary>  
		public override int CompareTo(object obj)
		{
			// A key holding no compound value sorts below anything it is compared with.
			if (_key == null)
			{
				return -1;
			}
			return _key.CompareTo(((ObjectKey)obj)._key);
		}
	}
}

namespace App.Processing
{
	using System;
	using WorkNodes;

	/// <summary> 
	/// CompundKey is compound index representation
	/// this is an object having properties - each one represents an index 
	/// and has a comparer for comparisons
	/// </summary>
	internal class CompoundKey : System.IComparable
	{
		internal IndexKey _primary;
		internal IndexKey _secondary;

		public CompoundKey(IndexKey key1, IndexKey key2)
		{
			_primary = key1;
			_secondary = key2;
		}

		public CompoundKey() { }

		/// <summary> compare the compound key </summary>  
		public int CompareTo(object obj)
		{
			// Orders by primary value, and by secondary only on a tie; both parts must be set
			// before comparing.
			int primaryCompareResult = _primary.CompareTo(((CompoundKey)obj)._primary);
			if (primaryCompareResult != 0)
				return primaryCompareResult;
			return _secondary.CompareTo(((CompoundKey)obj)._secondary);
		}

		/// <summary>  
		/// setter
		/// </summary>  
		public void SetPrimary(IndexKey key)
		{
			_primary = key;
		}

		/// <summary>  
		/// setter
		/// </summary>  
		public void SetSecondary(IndexKey key)
		{
			_secondary = key;
		}
	}
}

namespace WorkNodes
{
	using System.Collections;
	using Animation2;
	using Collections;
	using App.Processing;
	using Components;


	/// <summary>
	/// Result list over table offsets that is also its own enumerator. Records are read from the
	/// table only when reached by position or by enumeration.
	/// </summary>
	internal class RowCursor : IResultSet, System.Collections.ICollection, System.Collections.IEnumerable,
	 System.IDisposable, System.Collections.IEnumerator
	{
		private Table _table;
		private string _filedName;
		private IStateHolder _index;
		private bool _isCompound;
		private int _cursor;
		private int _count;
		private IntSet _offsets;
		private ni.db.SortOrder _sortOrder;
		private IndexKey _beginDBKey, _endDBKey, _searchDBKeyForCompound;
		private CompoundKey _searchCompoundKey;

		public RowCursor(Table table, IntSet offsets)
		{
			_cursor = -1;
			_searchCompoundKey = new CompoundKey(_beginDBKey, _endDBKey);
			_searchDBKeyForCompound = new ObjectKey(_searchCompoundKey);
			_table = table;
			_offsets = offsets;
			_count = _offsets.Count;
		}

		public RowCursor(Table table, string fieldName, ni.db.SortOrder sortOrder)
		{
			_cursor = -1;
			Init(table, fieldName, sortOrder);

			// to store the offsets
			_offsets = new IntSet();
			// Offsets follow ascending key order. Descending reverses the whole list, including
			// records that share a key.
			_index.Apply(_offsets);

			// if decending
			if (sortOrder == ni.db.SortOrder.Desc)
			{
				_offsets.Reverse();
			}
			// set num of records
			_count = _offsets.Count;
		}

		public RowCursor(Table table, string fieldName, object firstVal,
	   object lastVal, ni.db.SortOrder sortOrder)
		{
			_cursor = -1;
			Init(table, fieldName, sortOrder);
			// Fresh keys of the index's key type, so the index's probe is not disturbed.
			_beginDBKey = _index.GetState().CreateDefault();
			_endDBKey = _index.GetState().CreateDefault();

			_beginDBKey.SetValue(firstVal);
			_endDBKey.SetValue(lastVal);

			// to store the offsets
			_offsets = new IntSet();
			// Bounds may come in either order; exact bounds are inclusive.
			_index.Merge(_offsets, _beginDBKey, _endDBKey);

			// if decending
			if (sortOrder == ni.db.SortOrder.Desc)
			{
				_offsets.Reverse();
			}
			// set num of records
			_count = _offsets.Count;
		}

		public RowCursor(Table table, string fieldName, object val, ni.db.SortOrder sortOrder,
			ni.db.Restriction restriction)
		{
			_cursor = -1;
			Init(table, fieldName, sortOrder);

			if (_isCompound)
			{
				_endDBKey = _index.GetState().CreateDefault();

				// _beginDBKey is still null here; SetPrimary below fills the primary before the
				// search.
				_searchCompoundKey = new CompoundKey(_beginDBKey, _endDBKey);
				_searchDBKeyForCompound = new ObjectKey(_searchCompoundKey);


				// This is the index's own first-field probe, not a copy, so each compound query
				// overwrites its value.
				_beginDBKey = _index.GetPreviousState();
				_beginDBKey.SetValue(val);
				// MergeSorted collects from the probe's exact match, else from its
				// insertion point. A secondary that sorts below every stored one puts that point
				// at the first entry with this primary.
				_endDBKey.SetValue(null);

				// prepre the compound for the search for query
				_searchCompoundKey.SetPrimary(_beginDBKey);
				_searchCompoundKey.SetSecondary(_endDBKey);
				_searchDBKeyForCompound.SetValue(_searchCompoundKey);


				// to store the offsets
				_offsets = new IntSet();
				// Restriction and sortOrder are not applied on the compound path.
				_index.MergeSorted(_offsets, _searchDBKeyForCompound, null);
				_count = _offsets.Count;
			}
			else
			{

				_beginDBKey = _index.GetState().CreateDefault();

				_beginDBKey.SetValue(val);

				// Only Equal is handled for a single-field index; any other restriction throws.
				if (restriction == ni.db.Restriction.Equal)
				{
					// get the key
					IndexKey found = _index.Transform(_beginDBKey);

					if (found != null)
					{
						// to store the offsets
						_offsets = new IntSet(found.GetOffsets());
						_count = _offsets.Count;
					}
					else
					{
						// to store the offsets
						_offsets = new IntSet(0);
						_count = 0;
					}
				}
				else
				{
					// state not supported
					throw new System.Exception(" Restriction does not supported ");
				}
			}

		}


		/// <summary>  
		/// DBSelection  get offsets array
		/// </summary>  
		internal IntSet Offsets()
		{
			return _offsets;
		}

		/// <summary>  
		/// DBSelection  init
		/// </summary>  
		void Init(Table table, string fieldName, ni.db.SortOrder sortOrder)
		{
			_table = table;
			_filedName = fieldName;
			_sortOrder = sortOrder;
			_index = _table.GetIndex(fieldName, out _isCompound);
		}

		/// <summary> DBSelection  interface memeber ICollection.CopyTo</summary>  
		void System.Collections.ICollection.CopyTo(System.Array array, int index)
		{
			foreach (int i in _offsets)
			{
				array.SetValue(_table.GetRecordAt(i), index);
				index++;
			}
		}

		/// <summary> DBSelection  interface memeber ICollection.IsSynchronized</summary>  
		bool System.Collections.ICollection.IsSynchronized
		{
			get
			{
				return false;
			}
		}
		/// <summary> DBSelection  interface memeber ICollection.SyncRoot</summary>  
		object System.Collections.ICollection.SyncRoot
		{
			get
			{
				return this;
			}
		}
		/// <summary> DBSelection  interface memeber ICollection.Count</summary>  
		public int Count
		{
			get
			{
				return _count;
			}
		}

		/// <summary> DBSelection  interface memeber IEnumerable.GetEnumerator() </summary>  
		System.Collections.IEnumerator IEnumerable.GetEnumerator()
		{
			// Returns this cursor without resetting it. A second enumeration continues from where
			// the previous one stopped unless IEnumerator.Reset is called first.
			return this;
		}

		/// <summary> 
		/// DBSelection  interface memeber 
		/// IEnumerable.Item(int index) 
		/// index is " i ",  _offset=  _offsets.Get( i ) )
		/// </summary>  
		public IResourceStore this[int index]
		{
			get
			{
				// The index is a position in this result, not a table offset.
				return _table.GetRecordAt(_offsets.Get(index));
			}
		}

		/// <summary> DBSelection  interface memeber IEnumerator.Reset</summary>  
		void IEnumerator.Reset()
		{
			_cursor = -1;
		}

		/// <summary> DBSelection  interface memeber IEnumerator.MoveNext</summary>  
		bool IEnumerator.MoveNext()
		{
			// The cursor stops at _count, so MoveNext keeps returning false after the end.
			if (_cursor < _count)
				_cursor++;
			return !(_cursor == _count);
		}

		/// <summary> DBSelection  interface memeber IEnumerator.Current</summary>  
		object IEnumerator.Current
		{
			get
			{
				// Valid only after a MoveNext that returned true.
				if (_cursor < 0 || _cursor == _count)
				{
					throw new System.InvalidOperationException();
				}
				return _table.GetRecordAt(_offsets.Get(_cursor));
			}
		}

		/// <summary> dispose </summary>  
		public void Dispose()
		{
			// Each call unlocks the table once, so disposing twice unlocks twice.
			MonitorHelper.Unlock(_table);
		}

	}
}

namespace WorkNodes
{
	using System.Collections;
	using App.Processing;
	using Animation2;
	using Collections;


	/// <summary>
	/// DBRecord class for handling a specific record
	/// </summary>
	internal class TableRow : IResourceStore
	{
		// table & offset
		private Table _table;
		/// <summary>
		/// Table offset of the record; it changes after each Commit.
		/// </summary>
		private int _offsets;

		// all fields in this record
		private HashMap<string, object> _fields;

		// change log for this record if any
		private HashMap<string, object> _changedFields;
		private bool _bChanged;


		internal TableRow(Table table, int offsets)
		{
			_table = table;
			_offsets = offsets;
			_fields = new HashMap<string, object>(false, "");
			_table.LoadRecord(_offsets, _fields);
		}

		/// <summary> 
		/// This method deletes the blob files held by this record
		/// and removes the record from the table.
		/// </summary>
		public void Update()
		{
			// Stored files are deleted before the record is removed.
			foreach (HashMap<string, object>.Entry logkvp in _fields)
			{
				object value = logkvp.Value;
				if (value is BlobFile)
					((BlobFile)value).Delete();
			}
			_table.Remove(this);
		}

		/// <summary> get the field value by the field name </summary>

		public object GetField(string name)
		{
			object obj;
			// Once any field is set, reads come from the edited copy, so values not yet committed
			// are visible.
			if (_bChanged)
			{
				obj = _changedFields[name];
			}
			else
			{
				obj = _fields[name];
			}

			// A stored-file field is returned as a stream opened anew on each read.
			if (obj is BlobFile)
				return ((BlobFile)obj).OpenStream();
			return obj;
		}

		/// <summary> set the field value </summary>  
		public void SetField(string field, object obj)
		{
			// The first edit copies every field, so _changedFields always holds a whole record.
			// Commit writes all of them, not only the edited ones.
			if (!_bChanged)
			{
				_bChanged = true;
				_changedFields = new HashMap<string, object>(false, "");
				this.copy(_fields, _changedFields);
			}
			_changedFields.Put(field, obj);
		}

		/// <summary> copy from the table to the changed fields </summary>  
		void copy(HashMap<string, object> from, HashMap<string, object> to)
		{
			// Shallow copy: values, including stored-file objects, are shared by both maps.
			foreach (HashMap<string, object>.Entry kvp in from)
				to.Put(kvp.Key, kvp.Value);
		}

		/// <summary> Updates the table according to the cached vars </summary>  
		public void Commit()
		{
			if (_bChanged)
			{
				// Commit removes the record and writes it again. The row then points at the offset
				// the table reports as last committed, while offsets captured earlier, as in a
				// RowCursor, still hold the old value.
				_bChanged = false;
				foreach (HashMap<string, object>.Entry logkvp in _fields)
				{
					object value = logkvp.Value;
					if (value is BlobFile && !ReferenceEquals(value, _changedFields[logkvp.Key]))
						((BlobFile)value).Delete();
				}
				_table.Remove(this);
				_table.Refresh();
				foreach (HashMap<string, object>.Entry kvp in _changedFields)
					_table.Set(kvp.Key, kvp.Value);
				_table.Flush();

				_offsets = _table.GetLastCommittedOffset();

				_fields = new HashMap<string, object>(false, "");
				_table.LoadRecord(_offsets, _fields);

				_changedFields = null;
			}
		}

		object IResourceStore.GetValue(string field)
		{
			return GetField(field);
		}

		void IResourceStore.SetValue(string field, object obj)
		{
			SetField(field, obj);
		}

		/// <summary> the store's Reset removes the record, as Update does </summary>
		void IResourceStore.Reset()
		{
			Update();
		}

		/// <summary> the store's Flush writes the cached changes, as Commit does </summary>
		void IResourceStore.Flush()
		{
			Commit();
		}

		/// <summary> get the string value by the field name </summary>  
		string IResourceStore.GetText(string field)
		{
			return (string)GetField(field);
		}

		/// <summary> get the int value by the field name </summary>  
		int IResourceStore.GetInt(string field)
		{
			// A null or missing field fails the unboxing here, and a value of another type throws
			// InvalidCastException. GetDouble and GetDate behave the same way.
			return (int)GetField(field);
		}

		/// <summary> get the double value by the field name </summary>  
		double IResourceStore.GetDouble(string field)
		{
			return (double)GetField(field);
		}

		/// <summary> get the stream value by the field name </summary>  
		System.IO.Stream IResourceStore.OpenStream(string field)
		{
			return (System.IO.Stream)GetField(field);
		}

		/// <summary> get the DateTime value by the field name </summary>  
		System.DateTime IResourceStore.GetDate(string field)
		{
			return (System.DateTime)GetField(field);
		}

		/// <summary>  
		/// get the record offset
		/// </summary>  
		internal int Offset()
		{
			return _offsets;
		}
	}
}
