using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace WorkNodes
{
	using Animation2;
	using Collections;
	using App;
	using App.Processing;

	/// <summary>
	/// Sorted index over one field, or over two fields when the name has the form "first#second".
	/// Each distinct key keeps the table offsets of the records holding that value.
	/// </summary>
	internal class PersistentIndex : IStateHolder, IRankedNodeVisitor
	{
		// index kept in an ordered tree
		private RankedSet _index;

		// the field name
		private string _name;

		// store of keys
		private ColumnSerializer _keyStore;

		// description of the table
		private IRecordStore _tableDesign;

		// this is the index file
		private FileStream _file;
		private BufferedStream _stream;
		private BinaryWriter _writer;
		private BinaryReader _reader;

		/// <summary>
		/// This is the total number of offsets across all keys, not the number of keys. Values 5,
		/// 5, 7 give _count 3 and Capacity() 2.
		/// </summary>
		private int _count;
		private IndexKey _searchDBKey;
		private IndexKey _searchDBKeyFirst;
		private IndexKey _searchDBKeySecond;
		private string _firstCompoundName;
		private string _secondCompoundName;
		private IValueFactory _dbKeyFactory;

		// database structure version
		private int _version;

		/// <summary>  
		/// db index constructor
		/// </summary>  
		/// <param name="tableDesign">the db table descriptor</param>
		/// <param name="name">index name</param>
		/// <param name="keyStore">the store value of key</param>
		/// <param name="dbKeyFactory">key value factory</param>      
		internal PersistentIndex(IRecordStore tableDesign, string name, ColumnSerializer keyStore,
			IValueFactory dbKeyFactory, IValueFactory dbKeyFirstFactory, IValueFactory dbKeySecondFactory)
		{
			var log = GameContext.GetLogger(LogLevel.db);
			if (log != null)
			{
				log.Log("blue", "DBIndex - "
					+ name + ": ");
			}
			_dbKeyFactory = dbKeyFactory;
			_searchDBKey = _dbKeyFactory.CreateDefault();
			if (dbKeyFirstFactory != null)
				_searchDBKeyFirst = dbKeyFirstFactory.CreateDefault();
			if (dbKeySecondFactory != null)
				_searchDBKeySecond = dbKeySecondFactory.CreateDefault();

			// Init must run first, because the version below is read from _tableDesign, which Init
			// assigns.
			Init(tableDesign, name, keyStore);
			// Only a name with exactly one '#' sets the compound field names. Otherwise Tooltip()
			// and Key() return null.
			string[] comp = name.Split('#');
			if (comp.Length == 2)
			{
				_firstCompoundName = comp[0];
				_secondCompoundName = comp[1];
			}
			_version = _tableDesign.Size();
		}

		/// <summary>  
		/// Will return the DB version of the file
		/// </summary>  
		public int Priority()
		{
			return _version;
		}

		/// <summary>  
		/// the index  get search key
		/// </summary>  
		public IndexKey GetState()
		{
			return _searchDBKey;
		}


		/// <summary>  
		/// the index  get search key
		/// </summary>  
		public IndexKey GetPreviousState()
		{
			return _searchDBKeyFirst;
		}

		public IndexKey GetDefaultState()
		{
			return _searchDBKeySecond;
		}


		/// <summary>  
		/// constructor init
		/// </summary>  
		void Init(IRecordStore tableDesign, string name,
								ColumnSerializer keyStore)
		{
			_keyStore = keyStore;
			_name = name;
			_tableDesign = tableDesign;
			_index = new RankedSet();
		}

		/// <summary>  
		/// clear the index
		/// </summary>  
		public void Shrink()
		{
			// Clears only the copy in memory; the file changes on the next save.
			_count = 0;
			_index = new RankedSet();
		}

		/// <summary>  
		/// get the first field name for compound index
		/// </summary>  
		public string Tooltip()
		{
			return _firstCompoundName;
		}

		/// <summary>  
		/// get the second field name for compound index
		/// </summary>  
		public string Key()
		{
			return _secondCompoundName;
		}

		/// <summary>  
		/// get the index name
		/// </summary>  
		public string Caption()
		{
			return _name;
		}

		/// <summary>  
		/// close the index file
		/// </summary>  
		void closeFiles()
		{
			// Each close has its own try, so one failure does not leave the others open. All
			// fields end up null.
			if (_stream != null)
			{
				try
				{
					_stream.Flush();
				}
				catch (Exception e)
				{
					GameContext.errorManager.registerException(e, "");
				}
				try
				{
					_stream.Close();
				}
				catch (Exception e)
				{
					GameContext.errorManager.registerException(e, "");
				}
				_stream = null;
				try
				{
					_writer.Close();
				}
				catch (Exception e)
				{
					GameContext.errorManager.registerException(e, "");
				}
				_writer = null;
				try
				{
					_reader.Close();
				}
				catch (Exception e)
				{
					GameContext.errorManager.registerException(e, "");

				}
				_reader = null;
			}

			if (_file != null)
			{
				try
				{
					_file.Close();
				}
				catch (Exception e)
				{
					GameContext.errorManager.registerException(e, "");
				}
				_file = null;
			}
		}

		/// <summary>  
		/// open for read
		/// </summary>  
		void OpenForRead(IRecordStore tableDesc, FileMode fileMode)
		{
			FileOpener.OpenStream(FileOpener.BuildPath(tableDesc.Owner().GlobalPath(), tableDesc.Owner().LocalPath(), tableDesc.Path(), _name)
				, fileMode, out _file, out _stream);

			_reader = new BinaryReader(_stream);
			_writer = new BinaryWriter(_stream);
		}

		/// <summary>  
		/// this save the index (_index)
		/// </summary>  
		public void Reset()
		{
			// File layout is _count, then the number of keys, then each key. A failure is logged
			// and rethrown as StructureException, and the file is closed either way.
			try
			{
				OpenForRead(_tableDesign, FileMode.Truncate);
				_writer.Write(_count);
				_writer.Write(_index.Count);
				_index.VisitAll(this);
			}
			catch (Exception e)
			{
				GameContext.errorManager.registerException(e, "");
				throw new StructureException("Cannot save structure");
			}
			finally
			{
				closeFiles();
			}

			return;
		}

		/// <summary>  
		/// This loads the index
		/// </summary> 
		public void Clear()
		{
			var log = GameContext.GetLogger(LogLevel.db);
			if (log != null)
			{
				log.Log("blue", "Load structure");
			}
			try
			{
				OpenForRead(_tableDesign, FileMode.OpenOrCreate);
				// An empty file, or a table whose Mode() is None, loads nothing. Loaded keys are
				// added to whatever the tree already holds.
				if (_file.Length != 0 &&
				_tableDesign.Mode() != DatabaseMode.None)
				{
					_count = _reader.ReadInt32();
					// Files with a structure version below 3 hold one extra integer after the
					// count, which is skipped.
					if (Priority() < 3)
					{
						_reader.ReadInt32(); // old unique id
					}
					int num = _reader.ReadInt32();
					for (int i = 0; i < num; ++i)
					{
						IndexKey dbKey = _keyStore.Deserialize(_reader);
						_index.Add(dbKey);
						int count = _reader.ReadInt32();
						for (int j = 0; j < count; ++j)
						{
							dbKey.AddOffset(_reader.ReadInt32());
						}
					}
				}
			}
			catch (Exception e)
			{
				GameContext.errorManager.registerException(e, "");
				throw new StructureException("Cannot load structure");
			}
			finally
			{
				closeFiles();
			}
		}

		/// <summary>  
		/// close of the index
		/// </summary>  
		public void Rebuild()
		{
			// Saves the tree to disk, the same as Refresh.
			Reset();
		}

		/// <summary>  
		/// this close the resource
		/// </summary>  
		public void Refresh()
		{
			Reset();
		}

		/// <summary>  
		/// will return the number of nodes in the index tree
		/// </summary>  
		public int Count()
		{
			return _count;
		}

		/// <summary>  
		/// will return the number of keys in the index tree
		/// </summary>  
		public int Capacity()
		{
			return _index.Count;
		}

		/// <summary>  
		/// search in the index tree for the key
		/// and if there is such a key then return it
		/// else return null 
		/// </summary>  
		public IndexKey Transform(IndexKey dbKey)
		{
			// Returns the stored key, which carries the offsets, not the argument.
			RankNode node = _index.FindNode(dbKey);
			if (node == null)
			{
				return null;
			}
			return (IndexKey)node.Key;
		}

		/// <summary>  
		/// This goes over all the keys in the index tree
		/// and collects the offsets of each one in key order
		/// </summary>  
		public void Apply(IntSet offsets)
		{
			int size = Capacity();
			int i = 0;
			while (i < size)
			{
				IndexKey dbKey = KeyAt(i++);
				offsets.AddRange(dbKey.GetOffsets());
			}
		}

		/// <summary>  
		/// collects the offsets of the compound keys that follow the search key
		/// and share its primary value
		/// </summary>  
		public void MergeSorted(IntSet offsets, IndexKey key, IComparer comparer)
		{
			// The walk goes forward from the exact match, or else from the search key's insertion
			// point, until the first key whose primary value differs.
			object primary = ((CompoundKey)key.GetValue())._primary.GetValue();
			int index = IndexOf(key);
			if (index < 0)
			{
				index = ~index;
			}
			for (int size = Capacity(); index < size; index++)
			{
				IndexKey current = KeyAt(index);
				if (((IComparable)((CompoundKey)current.GetValue())._primary.GetValue()).CompareTo(primary) != 0)
				{
					break;
				}
				offsets.AddRange(current.GetOffsets());
			}
		}

		/// <summary>  
		/// select node from start to end
		/// </summary>  
		public void Merge(IntSet offsets, IndexKey start, IndexKey end)
		{
			// IndexOf gives the position of an exact match, or the complement of the insertion
			// point when the key is absent. With keys 10, 20, 30, start 15 gives ~1 and end 25
			// gives ~2, so last steps back to 1 and only 20 is collected. Exact bounds are
			// inclusive, and bounds given in reverse order are swapped.
			int first = IndexOf(start);
			int last = IndexOf(end);
			// Both being -1 means both bounds sort before every key.
			if (first == -1 && last == -1)
			{
				return;
			}
			bool firstb = false;
			if (first < 0)
			{
				firstb = true;
				first = ~first;
			}
			bool lastb = false;
			if (last < 0)
			{
				lastb = true;
				last = ~last;
			}
			if (first > last)
			{
				lastb = firstb;
				int temp = first;
				first = last;
				last = temp;
			}
			if (lastb)
			{
				last--;
			}
			int s = this.Capacity();
			if (first >= s)
			{
				return;
			}
			if (last >= s)
			{
				last = s - 1;
			}
			for (int j = first; j <= last; ++j)
			{
				offsets.AddRange(this.KeyAt(j).GetOffsets());
			}
		}

		/// <summary>  
		/// get the ley index
		/// </summary>  
		public int IndexOf(IndexKey key)
		{
			return _index.IndexOfKey(key);
		}

		public void Flush2()
		{
		}

		/// <summary>  
		/// DBIndex  get index db key it position n
		/// </summary>  
		public IndexKey KeyAt(int i)
		{
			return (IndexKey)_index.KeyAt(i);
		}

		/// <summary>  
		/// remove one offset of the key from store
		/// </summary>  
		public void Assign(IndexKey key, int offset)
		{
			// Removes one record's offset, and the key leaves the tree once it holds none. If the
			// key is absent, nothing changes, including _count.
			RankNode node = _index.FindNode(key);
			if (node != null)
			{
				IndexKey dbkey = (IndexKey)node.Key;
				dbkey.RemoveOffset(offset);
				if (dbkey.OffsetCount() <= 0)
				{
					_index.Remove(dbkey);
				}
				_count--;
			}
		}

		/// <summary>  
		/// insert into the index the key and offset
		/// </summary>  
		public int Lookup(object value, int offset)
		{
			_count++;
			_searchDBKey.SetValue(value);
			RankNode node;
			if (_index.TryAdd(_searchDBKey, out node))
			{
				IndexKey dbkey = (IndexKey)node.Key;
				dbkey.AddOffset(offset);
			}
			else
			{
				// On false the node holds the shared probe itself, so it is swapped for a new key.
				// The probe must not stay in the tree, because the next call rewrites its value.
				IndexKey dbkey = _dbKeyFactory.CreateValue(value);
				dbkey.AddOffset(offset);
				node.Key = dbkey;
			}
			return 0;
		}

		/// <summary>  
		/// will write the store key to file
		/// </summary>  
		public void Handle(RankNode node)
		{
			// Writes one key in the order Clear reads it back: value, offset count, offsets.
			IndexKey key = (IndexKey)node.Key;
			_keyStore.Serialize(_writer, key.GetValue());
			ICollection col = key.GetOffsets();
			_writer.Write(col.Count);
			foreach (int i in key.GetOffsets())
			{
				_writer.Write(i);
			}
		}
	}


}
