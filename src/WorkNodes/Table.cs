/*
 * Stores one table as an append-only file of records and keeps its single-column and compound
 * indexes in step with that file. Each record is a marker byte (0 for Normal, 1 for Deleted)
 * followed by every column's value, written and read in the order of the column map. To add a row,
 * call Refresh to clear the columns and assign the next id, Set to fill values, then Flush to
 * append the record and feed every index. Deletes only rewrite the marker byte. Queries resolve
 * values to record offsets through the indexes, and LoadRecord reads a record back into the shared
 * column objects.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;
using Animation2;
using App;
using App.Processing;
using Collections;
using Components;
using ni.algo.cache;
using ni.db;

namespace WorkNodes
{
	internal class Table : IQueryBuilder, IRecordStore
	{
		private readonly Database _database;

		/// <summary>
		/// Column name to TableColumn; iterating this map defines the field order used both when
		/// writing and when reading a record.
		/// </summary>
		private readonly HashMap<string, object> _columns = new HashMap<string, object>(false, "");

		private readonly HashMap<string, object> _BLOBcolumns = new HashMap<string, object>(false, "");

		private readonly HashMap<string, object> _indexes = new HashMap<string, object>(false, "");

		private readonly HashMap<string, object> _compoundIndexes = new HashMap<string, object>(false, "");

		/// <summary>
		/// Compound indexes keyed by their first column (Tooltip); when two indexes share a first
		/// column, the one registered last wins.
		/// </summary>
		private readonly HashMap<string, object> _compoundIndexesByFirstColumn = new HashMap<string, object>(false, "");

		private readonly FileStream _file;

		private readonly BinaryReader _reader;

		private readonly BinaryWriter _writer;

		private readonly ObjectCache _cache;

		/// <summary>
		/// Reusable probe key that wraps _searchCompoundKey; callers set its _primary and
		/// _secondary parts before each use, so it is shared mutable state.
		/// </summary>
		private readonly IndexKey _searchDBKeyForCompound;

		private readonly CompoundKey _searchCompoundKey;

		private readonly TableStructure _tblStructure;

		private TableColumn _idColumn;

		/// <summary>
		/// Offset the shared stream is taken to be at, or -1 when unknown; Flush and LoadRecord
		/// compare it with the real position to decide whether to seek.
		/// </summary>
		private int _currentOffset = -1;

		/// <summary>
		/// Offset of the record whose values currently sit in the column objects, or -1; LoadRecord
		/// skips the file read when asked for this offset.
		/// </summary>
		private int _lastCommitted = -1;

		/// <summary>
		/// Shared empty offset set, used to build cursors for queries that can match nothing.
		/// </summary>
		private readonly IntSet _emptyArrayList = new IntSet();

		private readonly HashMap<string, object> _blobStreams = new HashMap<string, object>(false, "");

		internal Table(Database database, TableStructure structure)
		{
			_database = database;
			_tblStructure = structure;
			_cache = new ObjectCache(database.CacheSize());
			BufferedStream buffered;
			// The reader and writer below wrap one buffered stream, so any read moves the write
			// position and the reverse.
			FileOpener.Open(FileOpener.GetPath(_database.Subtitle(), _database.Title(), Path()), FileMode.OpenOrCreate, out _file, out buffered);
			_reader = new BinaryReader(buffered);
			_writer = new BinaryWriter(buffered);
			_searchCompoundKey = new CompoundKey();
			// The ObjectKey is built once around the reusable compound key, so later changes to
			// the key's parts are seen through it.
			_searchDBKeyForCompound = new ObjectKey(_searchCompoundKey);
		}

		public DatabaseMode Mode()
		{
			return _tblStructure.GetMode();
		}

		public int Size()
		{
			return _database.Index();
		}

		/// <summary>
		/// Returns the count of the first single index, or of the first compound index if there is
		/// none; CheckIndexCounts enforces that all counts agree. Throws when the table has no
		/// index at all.
		/// </summary>
		public int RowCount()
		{
			if (_indexes.Count == 0 && _compoundIndexes.Count == 0)
			{
				throw new Exception("Cannot access count for tables with no indexes");
			}
			foreach (HashMap<string, object>.Entry entry in _indexes)
			{
				return ((IStateHolder)entry.Value).Count();
			}
			foreach (HashMap<string, object>.Entry entry in _compoundIndexes)
			{
				return ((IStateHolder)entry.Value).Count();
			}
			throw new Exception("Cannot access count for tables with no indexes");
		}

		public string Path()
		{
			return _tblStructure.GetName();
		}

		public IRecordSource Owner()
		{
			return _database;
		}

		public bool IsOpen()
		{
			return _tblStructure.IsOpen();
		}

		private void LogIndexCounts()
		{
			Console.WriteLine("#############################################");
			GameContext.GetLogger(LogLevel.db)?.Log("blue", "#############################################");
			Logger logger = GameContext.GetLogger(LogLevel.db);
			if (logger != null)
			{
				logger.Log("blue", "Common count: " + RowCount().ToString());
			}
			foreach (HashMap<string, object>.Entry entry in _indexes)
			{
				IStateHolder index = (IStateHolder)entry.Value;
				Console.WriteLine(index.Caption() + " index count: " + index.Count().ToString());
				GameContext.GetLogger(LogLevel.db)?.Log("blue", index.Caption() + " index count: " + index.Count().ToString());
			}
			foreach (HashMap<string, object>.Entry entry in _compoundIndexes)
			{
				IStateHolder index = (IStateHolder)entry.Value;
				Console.WriteLine(index.Caption() + " index count: " + index.Count().ToString());
				GameContext.GetLogger(LogLevel.db)?.Log("blue", index.Caption() + " index count: " + index.Count().ToString());
			}
			GameContext.GetLogger(LogLevel.db)?.Log("blue", "#############################################");
		}

		/// <summary>
		/// Compares every index count with RowCount and throws ColumnException on any mismatch,
		/// after logging all counts. With no indexes, RowCount throws and the check is skipped.
		/// </summary>
		private void CheckIndexCounts()
		{
			int count = 0;
			try
			{
				count = RowCount();
			}
			catch (Exception)
			{
				return;
			}
			foreach (HashMap<string, object>.Entry entry in _indexes)
			{
				if (((IStateHolder)entry.Value).Count() != count)
				{
					LogIndexCounts();
					throw new ColumnException("Table: " + Path());
				}
			}
			foreach (HashMap<string, object>.Entry entry in _compoundIndexes)
			{
				if (((IStateHolder)entry.Value).Count() != count)
				{
					LogIndexCounts();
					throw new ColumnException("Table: " + Path());
				}
			}
		}

		internal void DropIndex(string name)
		{
			GameContext.GetLogger(LogLevel.db)?.Log("blue", "Drop index: " + name);
			if (_indexes.ContainsKey(name))
			{
				_indexes.Remove(name);
				return;
			}
			if (_compoundIndexes.ContainsKey(name))
			{
				IStateHolder dropped = (IStateHolder)_compoundIndexes[name];
				_compoundIndexes.Remove(name);
				// The first-column entry is removed only if it still points to the dropped index,
				// because Replace may have since mapped that column to another compound index.
				if (object.ReferenceEquals(_compoundIndexesByFirstColumn[dropped.Tooltip()], dropped))
				{
					_compoundIndexesByFirstColumn.Remove(dropped.Tooltip());
				}
				return;
			}
			throw new FieldException(name);
		}

		private void FlushIndexes(HashMap<string, object> indexes)
		{
			GameContext.GetLogger(LogLevel.db)?.Log("blue", "FlushIndexes");
			foreach (HashMap<string, object>.Entry entry in indexes)
			{
				((IStateHolder)entry.Value).Rebuild();
			}
		}

		/// <summary>
		/// Rebuilds every single and compound index, then clears the structure's modified flag; the
		/// MonitorHelper lock is held throughout.
		/// </summary>
		public void Flush3()
		{
			MonitorHelper.Lock(this);
			GameContext.GetLogger(LogLevel.db)?.Log("blue", "Flushing");
			FlushIndexes(_indexes);
			FlushIndexes(_compoundIndexes);
			_tblStructure.SetModified(false);
			GameContext.GetLogger(LogLevel.db)?.Log("blue", "Flushed");
			MonitorHelper.Unlock(this);
		}

		/// <summary>
		/// Keeps a list of streams per name so that CloseBlobStreams can close all streams opened
		/// for one name at once.
		/// </summary>
		internal void AddBlobStream(string name, Stream stream)
		{
			object obj = _blobStreams[name];
			ArrayList streams;
			if (obj == null)
			{
				object item = (streams = new ArrayList());
				_blobStreams.Put(name, item);
			}
			else
			{
				streams = (ArrayList)obj;
			}
			streams.Add(stream);
		}

		private void CloseAllBlobStreams()
		{
			foreach (HashMap<string, object>.Entry entry in _blobStreams)
			{
				CloseStreams((ArrayList)entry.Value);
			}
		}

		internal void CloseBlobStreams(string name)
		{
			if (_blobStreams[name] is ArrayList streams)
			{
				CloseStreams(streams);
				_blobStreams.Remove(name);
			}
		}

		/// <summary>
		/// A stream that fails to close is ignored, so the remaining streams in the list are still
		/// closed.
		/// </summary>
		private void CloseStreams(ArrayList streams)
		{
			foreach (Stream stream in streams)
			{
				try
				{
					stream.Close();
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// Blob streams are closed and indexes flushed before the writer and file are closed, since
		/// both need the table still open.
		/// </summary>
		internal void Shutdown()
		{
			lock (this)
			{
				GameContext.GetLogger(LogLevel.db)?.Log("blue", "Shutting down");
				CloseAllBlobStreams();
				Flush3();
				_writer.Flush();
				_writer.Close();
				_file.Close();
				Logger logger = GameContext.GetLogger(LogLevel.db);
				if (logger != null)
				{
					logger.Log("blue", "Shutted down");
				}
			}
		}

		/// <summary>
		/// Attaches the index to its column, which lets Flush feed it the written value, then
		/// registers it; CheckIndexCounts throws if its count differs from the existing indexes.
		/// </summary>
		public void Put(string name, IStateHolder index)
		{
			object obj = _columns[name];
			if (obj == null)
			{
				throw new ArgumentOrderException("Column does not exist", name);
			}
			((TableColumn)obj).SetIndex(index);
			GameContext.GetLogger(LogLevel.db)?.Log("blue", "Add index: " + name);
			_indexes.Put(name, index);
			CheckIndexCounts();
		}

		/// <summary>
		/// Registers a compound index under its name and under its first column (Tooltip), which
		/// GetIndex consults when asked for that column.
		/// </summary>
		public void Replace(string name, IStateHolder index)
		{
			GameContext.GetLogger(LogLevel.db)?.Log("blue", "Add index: " + name);
			_compoundIndexes.Put(name, index);
			_compoundIndexesByFirstColumn.Put(index.Tooltip(), index);
			CheckIndexCounts();
		}

		public ArrayList GetAll()
		{
			ArrayList arrayList = new ArrayList(_columns.Count);
			foreach (HashMap<string, object>.Entry entry in _columns)
			{
				TableColumn column = (TableColumn)entry.Value;
				arrayList.Add(new ColumnInfo(column.GetName(), column.GetColumnType()));
			}
			return arrayList;
		}

		public TableColumn Get(string name)
		{
			object obj = _columns[name];
			if (obj == null)
			{
				throw new ArgumentOrderException("Column does not exist", name);
			}
			return (TableColumn)obj;
		}

		/// <summary>
		/// Registers a column; one named "Id" becomes the id column used by Position and Refresh,
		/// and a BLOB column is also cast to BlobColumn and kept in _BLOBcolumns.
		/// </summary>
		public void Remove(TableColumn column)
		{
			GameContext.GetLogger(LogLevel.db)?.Log("blue", "Add column: " + column.GetName());
			if (column.GetName() == "Id")
			{
				_idColumn = column;
			}
			_columns.Put(column.GetName(), column);
			if (column.GetColumnType() == ColumnType.BLOB)
			{
				_BLOBcolumns.Put(column.GetName(), (BlobColumn)column);
			}
		}

		public int GetLastCommittedOffset()
		{
			return _lastCommitted;
		}

		/// <summary>
		/// Appends the current column values as a new Normal record and adds its offset to every
		/// index. If a read moved the stream, the positions differ and it seeks to the end first;
		/// for example, after LoadRecord read a record at 40, _currentOffset is 40 but the position
		/// is past it, so a 120-byte file is appended at 120.
		/// </summary>
		public void Flush()
		{
			_tblStructure.SetModified(true);
			if (_currentOffset != _writer.BaseStream.Position)
			{
				_writer.BaseStream.Seek(0L, SeekOrigin.End);
				_currentOffset = (int)_writer.BaseStream.Position;
			}
			// The new record becomes the committed one, so LoadRecord of this offset uses the
			// values still in the columns.
			_lastCommitted = _currentOffset;
			_writer.Write((byte)0);
			foreach (HashMap<string, object>.Entry entry in _columns)
			{
				TableColumn column = (TableColumn)entry.Value;
				// WriteValue returns the value it wrote, and that value goes to the column's own
				// index together with the record offset.
				object value = column.WriteValue(_writer);
				object index = column.GetIndex();
				if (index != null)
				{
					((IStateHolder)index).Lookup(value, _currentOffset);
				}
			}
			// The writer is flushed before the compound indexes are fed, so the record is fully in
			// the stream before any index refers to its offset.
			_writer.Flush();
			foreach (HashMap<string, object>.Entry entry in _compoundIndexes)
			{
				IStateHolder index = (IStateHolder)entry.Value;
				TableColumn first = (TableColumn)_columns[index.Tooltip()];
				TableColumn second = (TableColumn)_columns[index.Key()];
				object firstValue = first.GetValue();
				object secondValue = second.GetValue();
				// The compound key is built from each column's metadata so both parts are typed
				// values comparable inside the index.
				CompoundKey key = new CompoundKey(first.CreateMetadata().CreateValue(firstValue), second.CreateMetadata().CreateValue(secondValue));
				index.Lookup(key, _currentOffset);
			}
			// Recording the end position lets the next Flush append without seeking, unless
			// something moves the stream in between.
			_currentOffset = (int)_writer.BaseStream.Position;
			CheckIndexCounts();
		}

		/// <summary>
		/// Throws ArgumentOrderException naming the table and field when the column is unknown.
		/// </summary>
		public void Set(string name, object value)
		{
			object obj = _columns[name];
			if (obj != null)
			{
				TableColumn column = (TableColumn)obj;
				// Blob values are a Stream, or a stored file that is kept as it is.
				if (column is BlobColumn)
				{
					column.SetValue(value as BlobFile ?? new BlobFile(this, (Stream)value));
				}
				else
				{
					column.SetValue(value);
				}
				return;
			}
			throw new ArgumentOrderException("'" + Path() + "' table does not contain '" + name + "' field.", name);
		}

		/// <summary>
		/// Rows are cached by offset, so repeated calls for one offset return the same TableRow
		/// until the cache drops it.
		/// </summary>
		public TableRow GetRecordAt(int offset)
		{
			if (!(_cache.TryKey(offset) is TableRow row))
			{
				row = new TableRow(this, offset);
				_cache.CacheObject(offset, row);
			}
			return row;
		}

		internal object GetColumnValue(string name)
		{
			object obj = _columns[name];
			if (obj != null)
			{
				return ((TableColumn)obj).GetValue();
			}
			throw new ArgumentOrderException("'" + Path() + "' table does not contain '" + name + "' field.", name);
		}

		/// <summary>
		/// Returns the id column's current value cast to int, or 0 when the table has no "Id"
		/// column.
		/// </summary>
		public int Position()
		{
			if (_idColumn == null)
			{
				return 0;
			}
			return (int)_idColumn.GetValue();
		}

		/// <summary>
		/// Copies each column's current value into the map; the offset is not used, and a null map
		/// is ignored.
		/// </summary>
		public void ApplyToColumns(long offset, HashMap<string, object> values)
		{
			if (values == null)
			{
				return;
			}
			foreach (HashMap<string, object>.Entry entry in _columns)
			{
				((TableColumn)entry.Value).AddTo(values);
			}
		}

		/// <summary>
		/// Re-indexes the whole file: calls Shrink on every index, resets positions and ids, then
		/// reads records from offset 0 until EndOfStreamException ends the loop. Deleted records
		/// are read to step past them but not indexed. With three records, NextId runs five times
		/// after ResetId: once before the loop, once per record and once in the pass that hits the
		/// end.
		/// </summary>
		internal void RebuildIndexes()
		{
			GameContext.GetLogger(LogLevel.db)?.Log("blue", "Rebuild Indexes");
			foreach (HashMap<string, object>.Entry entry in _indexes)
			{
				((IStateHolder)entry.Value).Shrink();
			}
			foreach (HashMap<string, object>.Entry entry in _compoundIndexes)
			{
				((IStateHolder)entry.Value).Shrink();
			}
			_reader.BaseStream.Seek(0L, SeekOrigin.Begin);
			// Both offsets are reset so the next Flush seeks to the end and the next LoadRecord
			// reads from the file.
			_lastCommitted = -1;
			_currentOffset = -1;
			_tblStructure.ResetId();
			_tblStructure.NextId();
			try
			{
				while (true)
				{
					_tblStructure.NextId();
					int offset = (int)_reader.BaseStream.Position;
					RecordType recordType = (RecordType)_reader.ReadByte();
					foreach (HashMap<string, object>.Entry entry in _columns)
					{
						((TableColumn)entry.Value).ReadValue(_reader);
					}
					if (recordType == RecordType.Normal)
					{
						foreach (HashMap<string, object>.Entry entry in _indexes)
						{
							IStateHolder index = (IStateHolder)entry.Value;
							index.Lookup(((TableColumn)_columns[index.Caption()]).GetValue(), offset);
						}
						foreach (HashMap<string, object>.Entry entry in _compoundIndexes)
						{
							IStateHolder index = (IStateHolder)entry.Value;
							object firstValue = ((TableColumn)_columns[index.Tooltip()]).GetValue();
							object secondValue = ((TableColumn)_columns[index.Key()]).GetValue();
							// Here the compound key parts come from the index's own states rather
							// than from column metadata as in Flush.
							CompoundKey key = new CompoundKey(index.GetPreviousState().CreateValue(firstValue), index.GetDefaultState().CreateValue(secondValue));
							index.Lookup(key, offset);
						}
					}
				}
			}
			catch (EndOfStreamException)
			{
				GameContext.GetLogger(LogLevel.db)?.Log("blue", Path() + " index rebuilded successfully");
			}
			CheckIndexCounts();
		}

		/// <summary>
		/// Fills the columns, and the map when given, with the record at the offset. The committed
		/// offset is served from memory; a different offset is read from the file; if the stream
		/// already sits at the offset, the columns' current values are used. Throws IndexException
		/// when the record is marked Deleted.
		/// </summary>
		public void LoadRecord(int offset, HashMap<string, object> values)
		{
			lock (this)
			{
				if (_lastCommitted == offset)
				{
					ApplyToColumns(offset, values);
				}
				else
				{
					if (_currentOffset != offset)
					{
						_currentOffset = offset;
						_reader.BaseStream.Seek(offset, SeekOrigin.Begin);
						RecordType recordType = (RecordType)_reader.ReadByte();
						if (recordType == RecordType.Deleted)
						{
							throw new IndexException("Record was deleted already");
						}
						foreach (HashMap<string, object>.Entry entry in _columns)
						{
							TableColumn column = (TableColumn)entry.Value;
							column.ReadValue(_reader);
							if (values != null)
							{
								column.AddTo(values);
							}
						}
						_lastCommitted = _currentOffset;
					}
					else
					{
						ApplyToColumns(offset, values);
						_lastCommitted = _currentOffset;
					}
				}
			}
		}

		/// <summary>
		/// Prints column names, then every Normal record; Deleted records are still read so the
		/// stream advances past them. Reading stops at end of stream.
		/// </summary>
		public void DumpTable()
		{
			Console.WriteLine("Table = " + Path());
			_reader.BaseStream.Seek(0L, SeekOrigin.Begin);
			try
			{
				foreach (HashMap<string, object>.Entry entry in _columns)
				{
					Console.Write(((TableColumn)entry.Value).GetName() + "\t\t");
				}
				Console.WriteLine(string.Empty);
				while (true)
				{
					RecordType recordType = (RecordType)_reader.ReadByte();
					foreach (HashMap<string, object>.Entry entry in _columns)
					{
						TableColumn column = (TableColumn)entry.Value;
						column.ReadValue(_reader);
						if (recordType == RecordType.Normal)
						{
							Console.Write(column.GetValue() + "\t\t");
						}
					}
					if (recordType == RecordType.Normal)
					{
						Console.WriteLine(string.Empty);
					}
				}
			}
			catch (EndOfStreamException)
			{
				Console.WriteLine("______________________________________________________________________");
			}
		}

		/// <summary>
		/// Clears every column to null and, when an id column exists, gives it the next id; this
		/// prepares a fresh record before Set and Flush.
		/// </summary>
		public void Refresh()
		{
			foreach (HashMap<string, object>.Entry entry in _columns)
			{
				((TableColumn)entry.Value).SetValue(null);
			}
			if (_idColumn != null)
			{
				_idColumn.SetValue(_tblStructure.NextId());
			}
		}

		/// <summary>
		/// Returns the first row of an ascending equality query, or null when nothing matches; the
		/// result set is disposed in every case.
		/// </summary>
		public IResourceStore LookupRow(string name, object value)
		{
			IResultSet resultSet = null;
			IResourceStore result = null;
			try
			{
				resultSet = Query(name, value, SortOrder.Asc, Restriction.Equal);
				if (((ICollection)resultSet).Count > 0)
				{
					result = resultSet[0];
				}
			}
			finally
			{
				if (resultSet != null)
				{
					((IDisposable)resultSet).Dispose();
				}
			}
			return result;
		}

		/// <summary>
		/// Returns the offsets of forCycle that also appear in forSearch, keeping forCycle's order.
		/// forSearch's offsets are copied and sorted so each forCycle offset costs one binary
		/// search. Both input cursors are disposed whether this succeeds or throws.
		/// </summary>
		private RowCursor Intersect(RowCursor forCycle, RowCursor forSearch)
		{
			if (forCycle == null)
			{
				throw new ArgumentNullException("forCycle");
			}
			if (forSearch == null)
			{
				throw new ArgumentNullException("forSearch");
			}
			try
			{
				ArrayList arrayList = new ArrayList();
				for (int i = 0; i < forSearch.Count; i++)
				{
					arrayList.Add(forSearch.Offsets().Get(i));
				}
				if (arrayList.Count != 1)
				{
					arrayList.Sort();
				}
				IntSet offsets = new IntSet();
				foreach (int offset in forCycle.Offsets())
				{
					if (arrayList.BinarySearch(offset) >= 0)
					{
						offsets.Add(offset);
					}
				}
				return new RowCursor(this, offsets);
			}
			finally
			{
				forCycle.Dispose();
				forSearch.Dispose();
			}
		}

		/// <summary>
		/// Finds rows where both columns equal the given values. On success the lock stays held
		/// with the returned cursor; the failure path releases it before rethrowing.
		/// </summary>
		public IResultSet QueryFiltered(string firstName, object firstValue, string secondName, object secondValue)
		{
			MonitorHelper.Lock(this);
			// One column cannot equal two different values, so unequal values give an empty result
			// and equal values reduce to a single equality query.
			if (firstName == secondName)
			{
				if (firstValue.Equals(secondValue))
				{
					return new RowCursor(this, firstName, firstValue, SortOrder.Asc, Restriction.Equal);
				}
				return new RowCursor(this, _emptyArrayList);
			}
			else
			{
				// Without a compound index named "first#second", two equality cursors are
				// intersected, stopping early when either is empty.
				if (!(_compoundIndexes[firstName + "#" + secondName] is IStateHolder index))
				{
					RowCursor first = null;
					try
					{
						first = new RowCursor(this, firstName, firstValue, SortOrder.Asc, Restriction.Equal);
						int firstCount = first.Count;
						if (firstCount == 0)
						{
							first.Dispose();
							first = null;
							return new RowCursor(this, _emptyArrayList);
						}
						RowCursor second = new RowCursor(this, secondName, secondValue, SortOrder.Asc, Restriction.Equal);
						int secondCount = second.Count;
						if (secondCount == 0)
						{
							first.Dispose();
							first = null;
							return new RowCursor(this, _emptyArrayList);
						}
						// The cursor with fewer rows is passed as forCycle and the larger one is
						// sorted for searching; for example, counts 3 and 50 loop over 3 offsets
						// against the sorted 50.
						if (firstCount < secondCount)
						{
							return Intersect(first, second);
						}
						return Intersect(second, first);
					}
					catch (Exception ex)
					{
						GameContext.errorManager.registerException(ex, "");
						if (first != null)
						{
							first.Dispose();
						}
						MonitorHelper.Unlock(this);
						throw;
					}
				}
				// The shared probe key is filled in place, so its parts come from this index's
				// states and this call's values.
				_searchCompoundKey._primary = index.GetPreviousState();
				_searchCompoundKey._primary.SetValue(firstValue);
				_searchCompoundKey._secondary = index.GetDefaultState();
				_searchCompoundKey._secondary.SetValue(secondValue);
				IndexKey key = index.Transform(_searchDBKeyForCompound);
				if (key == null)
				{
					return new RowCursor(this, _emptyArrayList);
				}
				IntSet offsets = new IntSet(key.GetOffsets());
				return new RowCursor(this, offsets);
			}
		}

		/// <summary>
		/// Wraps the given ids directly as the cursor's offsets; the lock is held with the returned
		/// cursor.
		/// </summary>
		public IResultSet SelectByIds(ArrayList ids)
		{
			MonitorHelper.Lock(this);
			IntSet offsets = new IntSet(ids);
			return new RowCursor(this, offsets);
		}

		/// <summary>
		/// Marks a row Deleted by overwriting its marker byte with 1 and removes its offset from
		/// every index through Assign. It throws at once instead of waiting if another thread holds
		/// the table.
		/// </summary>
		public void Remove(TableRow row)
		{
			if (!Monitor.TryEnter(this))
			{
				throw new Exception("Table was locked when trying delete record");
			}
			_tblStructure.SetModified(true);
			// After the marker byte is written the position sits one byte past the row offset, so
			// the next Flush sees a mismatch and seeks to the end.
			if (row.Offset() != _writer.BaseStream.Position)
			{
				_writer.BaseStream.Seek(row.Offset(), SeekOrigin.Begin);
				_currentOffset = (int)_writer.BaseStream.Position;
			}
			_writer.Write((byte)1);
			_writer.Flush();
			foreach (HashMap<string, object>.Entry entry in _indexes)
			{
				IStateHolder index = (IStateHolder)entry.Value;
				IndexKey key = index.GetState();
				key.SetValue(row.GetField(index.Caption()));
				index.Assign(key, row.Offset());
			}
			foreach (HashMap<string, object>.Entry entry in _compoundIndexes)
			{
				IStateHolder index = (IStateHolder)entry.Value;
				// The compound key for removal is built in the shared probe key from the row's
				// stored field values.
				_searchCompoundKey._primary = index.GetPreviousState();
				_searchCompoundKey._primary.SetValue(row.GetField(index.Tooltip()));
				_searchCompoundKey._secondary = index.GetDefaultState();
				_searchCompoundKey._secondary.SetValue(row.GetField(index.Key()));
				index.Assign(_searchDBKeyForCompound, row.Offset());
			}
			CheckIndexCounts();
			MonitorHelper.Unlock(this);
		}

		/// <summary>
		/// An unknown column releases the lock and throws; a known one returns a cursor with the
		/// lock still held.
		/// </summary>
		public IResultSet Query(string name, object value, SortOrder order, Restriction restriction)
		{
			MonitorHelper.Lock(this);
			if (_columns.ContainsKey(name))
			{
				return new RowCursor(this, name, value, order, restriction);
			}
			MonitorHelper.Unlock(this);
			throw new ArgumentOrderException("Column does not exist", name);
		}

		public IResultSet QuerySorted(string name, SortOrder order)
		{
			MonitorHelper.Lock(this);
			return new RowCursor(this, name, order);
		}

		/// <summary>
		/// Finds rows with the first column equal to firstValue and the second column between
		/// lowValue and highValue.
		/// </summary>
		public IResultSet QueryRange(string firstName, object firstValue, string secondName, object lowValue, object highValue)
		{
			MonitorHelper.Lock(this);
			if (!(_compoundIndexes[firstName + "#" + secondName] is IStateHolder index))
			{
				RowCursor first = null;
				try
				{
					first = new RowCursor(this, firstName, firstValue, SortOrder.Asc, Restriction.Equal);
					if (first.Count == 0)
					{
						// An empty equality cursor is returned as the result itself; an empty
						// range cursor is returned in the same way below.
						return first;
					}
					RowCursor second = new RowCursor(this, secondName, lowValue, highValue, SortOrder.Asc);
					if (second.Count == 0)
					{
						first.Dispose();
						first = null;
						return second;
					}
					return Intersect(first, second);
				}
				catch (Exception ex)
				{
					GameContext.errorManager.registerException(ex, "");
					if (first != null)
					{
						first.Dispose();
					}
					MonitorHelper.Unlock(this);
					throw;
				}
			}
			// With a compound index, both range bounds share the same first part, so Merge
			// collects offsets for the second column's range within one first-column value.
			IntSet offsets = new IntSet();
			CompoundKey low = new CompoundKey();
			low._primary = index.GetPreviousState().CreateValue(firstValue);
			low._secondary = index.GetDefaultState().CreateValue(lowValue);
			CompoundKey high = new CompoundKey();
			high._primary = index.GetPreviousState().CreateValue(firstValue);
			high._secondary = index.GetDefaultState().CreateValue(highValue);
			index.Merge(offsets, new ObjectKey(low), new ObjectKey(high));
			return new RowCursor(this, offsets);
		}

		public IResultSet QueryOrdered(string name, object lowValue, object highValue, SortOrder order)
		{
			MonitorHelper.Lock(this);
			// Equal bounds reduce the range query to an equality query on that value.
			if (lowValue.Equals(highValue))
			{
				return new RowCursor(this, name, lowValue, order, Restriction.Equal);
			}
			return new RowCursor(this, name, lowValue, highValue, order);
		}

		/// <summary>
		/// Looks up a single index by name first, then a compound index by its full name, then a
		/// compound index by its first column; only the last sets byFirstColumn to true. Throws
		/// QueryException when none match.
		/// </summary>
		public IStateHolder GetIndex(string name, out bool byFirstColumn)
		{
			byFirstColumn = false;
			object obj = _indexes[name];
			if (obj != null)
			{
				return (IStateHolder)obj;
			}
			obj = _compoundIndexes[name];
			if (obj != null)
			{
				return (IStateHolder)obj;
			}
			obj = _compoundIndexesByFirstColumn[name];
			if (obj != null)
			{
				byFirstColumn = true;
				return (IStateHolder)obj;
			}
			throw new QueryException("Column '" + name + "' has not index");
		}

		/// <summary>
		/// The values match the marker byte on disk: Flush writes 0 for Normal and Remove writes 1
		/// for Deleted.
		/// </summary>
		private enum RecordType
		{
			Normal,
			Deleted
		}
	}
}
