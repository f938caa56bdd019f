/*
 * Provides a size-capped stack over a linked list and four separate-chaining hash containers (a
 * generic map, a generic set, an int-to-object table and an int-to-int table) that share one
 * design. Each hash container keeps an array of bucket chains, a count and a growth threshold.
 * Inserts prepend to the chain that FindEntry located, and once the count passes the threshold
 * Resize picks the next size from HashSizes and relinks every node. Resize gathers nodes through
 * CopyTo, which walks the container's own enumerator, so that enumerator decides which nodes
 * survive the rebuild. Enumerators walk buckets in index order and stop after the count they were
 * given.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace Collections
{
	/// <summary>
	/// Treats the list tail as the top of a stack: Push appends at the end and Pop and Peek read
	/// from the end, while overflow drops the head, so the oldest element is lost first.
	/// </summary>
	[global::System.Serializable]
	public class BoundedList<T> : LinkedList<T>
	{
		/// <summary>
		/// Largest element count Push keeps; the default uint.MaxValue lies beyond any int Count,
		/// so a default-constructed list never trims.
		/// </summary>
		private readonly uint myMaxSize;

		public BoundedList(uint maxSize = uint.MaxValue)
		{
			myMaxSize = maxSize;
		}

		/// <summary>
		/// Returns the newest element; the list must be non-empty, since Last is dereferenced
		/// without a check.
		/// </summary>
		public T Peek()
		{
			return base.Last.Value;
		}

		/// <summary>
		/// Returns the element just below the top, or default(T) when the list holds fewer than two
		/// elements; for a, b, c it returns b.
		/// </summary>
		public T PeekPrevious()
		{
			LinkedListNode<T> last = base.Last;
			if (last != null)
			{
				last = base.Last.Previous;
				if (last != null)
				{
					return last.Value;
				}
			}
			return default(T);
		}

		/// <summary>
		/// Removes and returns the newest element, or default(T) on an empty list, so a stored
		/// default value and an empty list look the same to the caller.
		/// </summary>
		public T Pop()
		{
			LinkedListNode<T> last = base.Last;
			if (last != null)
			{
				RemoveLast();
				return last.Value;
			}
			return default(T);
		}

		public void Push(T element)
		{
			AddLast(new LinkedListNode<T>(element));
			// Count is compared after adding, so at most one head is dropped per push; with
			// maxSize 3, pushing a, b, c, d leaves b, c, d, and with maxSize 0 every push is
			// immediately undone.
			if (base.Count > myMaxSize)
			{
				RemoveFirst();
			}
		}
	}
	/// <summary>
	/// Sizing constants read by every hash container's Resize.
	/// </summary>
	internal static class HashSizes
	{
		/// <summary>
		/// Growth factor: Resize sets the threshold to this times the table size plus 8, so a table
		/// of 11 buckets grows on its 31st entry.
		/// </summary>
		public static readonly int MaxMeanValuesPerIndex = 2;

		/// <summary>
		/// Ascending bucket counts; Resize takes the first one not smaller than the requested
		/// capacity, so a request must not exceed the last value or the search runs past the array.
		/// </summary>
		public static readonly int[] TableSizes = new int[27]
		{
			11, 23, 47, 101, 199, 397, 797, 1597, 3191, 6397,
			12799, 25589, 51199, 102397, 204793, 409579, 819157, 2295859, 4591721, 9183457,
			18366923, 36733847, 73467739, 146935499, 293871013, 587742049, 1175484103
		};
	}
	/// <summary>
	/// Bucket index helpers used by the int-keyed tables.
	/// </summary>
	public static class HashIndexing
	{
		/// <summary>
		/// Maps a hash to a bucket in [0, size) by negating negative remainders. For example, hash
		/// -25 with size 11 gives -(-25 % 11) = 3.
		/// </summary>
		public static int ComputeBucket(int hash, int size)
		{
			hash %= size;
			if (hash < 0)
			{
				hash = -hash;
			}
			return hash;
		}

		/// <summary>
		/// Negates before taking the remainder, so -25 with size 11 becomes 25 % 11 = 3, the same
		/// bucket the int overload gives.
		/// </summary>
		public static int ComputeBucket(long hash, int size)
		{
			if (hash < 0)
			{
				hash = -hash;
			}
			return (int)(hash % size);
		}

		/// <summary>
		/// Works on the key's own GetHashCode, negated before the remainder like the long overload;
		/// the key must be non-null.
		/// </summary>
		public static int ComputeBucket(object key, int size)
		{
			int hash = key.GetHashCode();
			if (hash < 0)
			{
				hash = -hash;
			}
			return hash % size;
		}
	}
	/// <summary>
	/// Generic map with separate chaining; keys are bucketed by GetHashCode and matched with
	/// Equals, and both the enumerator and CopyTo yield Entry nodes rather than values.
	/// </summary>
	public class HashMap<TKey, TValue> : ICollection, IEnumerable
	{
		/// <summary>
		/// Chain node; its fields are public and mutable, so a caller holding an Entry from
		/// GetEntry can change a stored value in place, but changing Key would leave the node in
		/// the bucket of its old hash.
		/// </summary>
		public class Entry
		{
			public TKey Key;

			public TValue Value;

			public Entry Next;

			/// <summary>
			/// Builds a key-less node, used by Reset as the enumerator's starting point linked
			/// ahead of bucket 0.
			/// </summary>
			public Entry(Entry next)
			{
				Next = next;
			}

			public Entry(TKey key, TValue value)
			{
				Key = key;
				Value = value;
			}
		}

		/// <summary>
		/// Walks the bucket array in index order and each chain front to back, returning Entry
		/// objects through Current.
		/// </summary>
		protected internal class HashMapEnumerator : IEnumerator
		{
			private readonly Entry[] m_HashTable;

			/// <summary>
			/// Number of nodes to return; reaching it ends the walk, which is what stops MoveNext
			/// from indexing past the last non-empty bucket, so it must match the nodes actually
			/// stored in the array.
			/// </summary>
			private readonly int m_iCount;

			private int m_iReturned;

			private int m_iCurrentIndex;

			private Entry m_Current;

			public object Current => m_Current;

			public HashMapEnumerator(Entry[] hashTable, int count)
			{
				m_HashTable = hashTable;
				m_iCount = count;
				Reset();
			}

			public virtual bool MoveNext()
			{
				if (m_iReturned == m_iCount)
				{
					return false;
				}
				// Step along the chain from the sentinel or the previous node; when the chain
				// ends, move to the next bucket until a node is found.
				m_Current = m_Current.Next;
				while (m_Current == null)
				{
					Entry[] hashTable = m_HashTable;
					int nextIndex;
					m_iCurrentIndex = (nextIndex = m_iCurrentIndex + 1);
					m_Current = hashTable[nextIndex];
				}
				m_iReturned++;
				return true;
			}

			public void Reset()
			{
				m_iReturned = 0;
				m_iCurrentIndex = 0;
				// A sentinel whose Next is bucket 0's head lets the first MoveNext use the same
				// Next step as every later one.
				m_Current = new Entry(m_HashTable[0]);
			}
		}

		/// <summary>
		/// Bucket heads; chains are singly linked through Entry.Next, newest insertion first.
		/// </summary>
		protected internal Entry[] m_HashTable;

		protected internal int m_iCount;

		/// <summary>
		/// Recomputed on every Resize, including Resize(0), and left as it is by Clear when the
		/// table already exists.
		/// </summary>
		protected internal int m_iMaxCountBeforeResize;

		/// <summary>
		/// Clear sees a null table here and allocates the smallest size.
		/// </summary>
		public HashMap(bool isSerializing = false, string hint = "")
		{
			Clear();
		}

		/// <summary>
		/// Table size becomes the first listed size at or above capacity, so 100 gives 101 buckets.
		/// </summary>
		public HashMap(int capacity, bool isSerializing = false, string hint = "")
		{
			m_iCount = 0;
			Resize(capacity);
		}

		public Entry GetEntry(TKey pKey)
		{
			int ppIndex;
			return FindEntry(pKey, out ppIndex);
		}

		public bool ContainsKey(TKey pKey)
		{
			int ppIndex;
			return FindEntry(pKey, out ppIndex) != null;
		}

		/// <summary>
		/// Unlike the indexer, tells a missing key apart from a stored default value through the
		/// return value.
		/// </summary>
		public bool TryGetValue(TKey pKey, out TValue value)
		{
			int ppIndex;
			Entry entry = FindEntry(pKey, out ppIndex);
			value = ((entry != null) ? entry.Value : default(TValue));
			return entry != null;
		}

		public TValue this[TKey pKey]
		{
			// A missing key yields default(TValue), the same as a stored default.
			get
			{
				int ppIndex;
				Entry entry = FindEntry(pKey, out ppIndex);
				if (entry != null)
				{
					return entry.Value;
				}
				return default(TValue);
			}
			set
			{
				Put(pKey, value);
			}
		}

		/// <summary>
		/// Returns false when an existing entry was overwritten and true when a new one was added.
		/// </summary>
		public virtual bool Put(TKey pKey, TValue pValue)
		{
			int ppIndex;
			Entry entry = FindEntry(pKey, out ppIndex);
			if (entry != null)
			{
				entry.Value = pValue;
				return false;
			}
			entry = new Entry(pKey, pValue);
			// FindEntry reports the bucket even on a miss, so the new node is pushed onto that
			// chain's head without hashing again.
			entry.Next = m_HashTable[ppIndex];
			m_HashTable[ppIndex] = entry;
			int newCount = m_iCount + 1;
			m_iCount = newCount;
			if (newCount > m_iMaxCountBeforeResize)
			{
				// Asking for one more than the current length picks the next listed size; from 11
				// buckets, a 31st entry moves the map to 23 buckets with threshold 54.
				Resize(m_HashTable.Length + 1);
			}
			return true;
		}

		/// <summary>
		/// Same insert path as Put, but an existing key keeps its value and false is returned.
		/// </summary>
		public virtual bool TryAdd(TKey pKey, TValue pValue)
		{
			int ppIndex;
			Entry entry = FindEntry(pKey, out ppIndex);
			if (entry != null)
			{
				return false;
			}
			entry = new Entry(pKey, pValue);
			entry.Next = m_HashTable[ppIndex];
			m_HashTable[ppIndex] = entry;
			int newCount = m_iCount + 1;
			m_iCount = newCount;
			if (newCount > m_iMaxCountBeforeResize)
			{
				Resize(m_HashTable.Length + 1);
			}
			return true;
		}

		public void Remove(TKey pKey)
		{
			// Same bucket rule as FindEntry; the two must agree or Remove would search a different
			// chain from the one insertion used.
			int bucket = pKey.GetHashCode() % m_HashTable.Length;
			if (bucket < 0)
			{
				bucket = -bucket;
			}
			Entry previous = null;
			for (Entry entry = m_HashTable[bucket]; entry != null; entry = entry.Next)
			{
				if (pKey.Equals(entry.Key))
				{
					// Unlinks the node; when it is the chain head, the bucket slot itself is
					// updated.
					if (previous != null)
					{
						previous.Next = entry.Next;
					}
					else
					{
						m_HashTable[bucket] = entry.Next;
					}
					int newCount;
					m_iCount = (newCount = m_iCount - 1);
					if (newCount == 0)
					{
						// Emptying the map shrinks the table back to the smallest size, or keeps
						// it when it already has that size.
						Resize(0);
					}
					break;
				}
				previous = entry;
			}
		}

		/// <summary>
		/// Keeps the current bucket array and threshold and only nulls the slots; during
		/// construction the table is still null, so it is allocated instead.
		/// </summary>
		public void Clear()
		{
			m_iCount = 0;
			if (m_HashTable != null)
			{
				int length = m_HashTable.Length;
				for (int i = 0; i < length; i++)
				{
					m_HashTable[i] = null;
				}
			}
			else
			{
				Resize(0);
			}
		}

		public int Count => m_iCount;

		public bool IsSynchronized => false;

		public object SyncRoot => this;

		/// <summary>
		/// Stores Entry nodes, not values, in enumeration order; the range check needs room for
		/// Count elements starting at index.
		/// </summary>
		public void CopyTo(Array array, int index)
		{
			if ((object)array == null)
			{
				throw new ArgumentNullException("HashMap.CopyTo()'s first parameter is null");
			}
			if (index < 0 || index + m_iCount > array.Length)
			{
				throw new ArgumentOutOfRangeException("Array passed to HashMap.CopyTo() has invalid range");
			}
			foreach (Entry item in this)
			{
				array.SetValue(item, index++);
			}
		}

		public virtual IEnumerator GetEnumerator()
		{
			return new HashMapEnumerator(m_HashTable, m_iCount);
		}

		/// <summary>
		/// Selects the table size and resets the threshold, then either installs an empty array
		/// when there are no entries or rebuilds the chains from the existing nodes.
		/// </summary>
		protected internal void Resize(int capacity)
		{
			int i = 0;
			while (capacity > HashSizes.TableSizes[i])
			{
				i++;
			}
			int tableSize = HashSizes.TableSizes[i];
			m_iMaxCountBeforeResize = HashSizes.MaxMeanValuesPerIndex * tableSize + 8;
			if (m_iCount == 0)
			{
				// Avoids reallocating when an empty table already has the chosen size, as after
				// removing the last entry from a small table.
				if (m_HashTable != null && m_HashTable.Length == tableSize)
				{
					return;
				}
				m_HashTable = new Entry[tableSize];
				return;
			}
			// Nodes are collected from the old array first; CopyTo enumerates m_HashTable, so this
			// must happen before the field is replaced.
			Entry[] array = new Entry[m_iCount];
			CopyTo(array, 0);
			m_HashTable = new Entry[tableSize];
			for (i = 0; i < m_iCount; i++)
			{
				Entry entry = array[i];
				int bucket = entry.Key.GetHashCode() % tableSize;
				if (bucket < 0)
				{
					bucket = -bucket;
				}
				// Each node's Next is overwritten, so old chain links never carry over into the
				// new table.
				entry.Next = m_HashTable[bucket];
				m_HashTable[bucket] = entry;
			}
			// After the loop i equals m_iCount, so this assignment leaves the count unchanged.
			m_iCount = i;
		}

		/// <summary>
		/// Returns the matching node or null, and always reports the bucket through ppIndex so
		/// insertion can reuse it; the key must be non-null because GetHashCode is called on it.
		/// </summary>
		protected internal Entry FindEntry(TKey pKey, out int ppIndex)
		{
			// For hash -25 over 11 buckets: -25 % 11 = -3, negated to 3.
			ppIndex = pKey.GetHashCode() % m_HashTable.Length;
			if (ppIndex < 0)
			{
				ppIndex = -ppIndex;
			}
			Entry entry = m_HashTable[ppIndex];
			while (entry != null && !pKey.Equals(entry.Key))
			{
				entry = entry.Next;
			}
			return entry;
		}

		/// <summary>
		/// Returns the head of the lowest-index non-empty bucket, so the value returned depends on
		/// hashes and chain order, not insertion order; returns default(TValue) when the map is
		/// empty.
		/// </summary>
		public TValue FirstValue()
		{
			for (int i = 0; i < m_HashTable.Length; i++)
			{
				Entry entry = m_HashTable[i];
				if (entry != null)
				{
					return entry.Value;
				}
			}
			return default(TValue);
		}
	}
	/// <summary>
	/// Key-only counterpart of HashMap with the same chaining, growth and enumeration; Add ignores
	/// keys already present.
	/// </summary>
	public class ObjectHashSet<T> : ICollection, IEnumerable
	{
		public class SetNode
		{
			public T Key;

			public SetNode Next;

			public SetNode(SetNode next)
			{
				Next = next;
			}

			public SetNode(T key)
			{
				Key = key;
			}
		}

		protected internal class ObjectHashSetEnumerator : IEnumerator
		{
			private readonly SetNode[] m_HashTable;

			private readonly int m_iCount;

			private int m_iReturned;

			private int m_iCurrentIndex;

			private SetNode m_Current;

			public object Current => m_Current;

			public ObjectHashSetEnumerator(SetNode[] hashTable, int count)
			{
				m_HashTable = hashTable;
				m_iCount = count;
				Reset();
			}

			public virtual bool MoveNext()
			{
				if (m_iReturned == m_iCount)
				{
					return false;
				}
				m_Current = m_Current.Next;
				while (m_Current == null)
				{
					SetNode[] hashTable = m_HashTable;
					int nextIndex;
					m_iCurrentIndex = (nextIndex = m_iCurrentIndex + 1);
					m_Current = hashTable[nextIndex];
				}
				m_iReturned++;
				return true;
			}

			public void Reset()
			{
				m_iReturned = 0;
				m_iCurrentIndex = 0;
				m_Current = new SetNode(m_HashTable[0]);
			}
		}

		protected internal SetNode[] m_HashTable;

		protected internal int m_iCount;

		protected internal int m_iMaxCountBeforeResize;

		public ObjectHashSet()
		{
			Clear();
		}

		public ObjectHashSet(int capacity)
		{
			m_iCount = 0;
			Resize(capacity);
		}

		public bool Contains(T pKey)
		{
			int ppIndex;
			return FindEntry(pKey, out ppIndex) != null;
		}

		/// <summary>
		/// Does nothing for a key already in the set, so the count changes only on a real insert.
		/// </summary>
		public virtual void Add(T pKey)
		{
			int ppIndex;
			SetNode node = FindEntry(pKey, out ppIndex);
			if (node == null)
			{
				node = new SetNode(pKey);
				node.Next = m_HashTable[ppIndex];
				m_HashTable[ppIndex] = node;
				int newCount = m_iCount + 1;
				m_iCount = newCount;
				if (newCount > m_iMaxCountBeforeResize)
				{
					Resize(m_HashTable.Length + 1);
				}
			}
		}

		public void Remove(T pKey)
		{
			int bucket = pKey.GetHashCode() % m_HashTable.Length;
			if (bucket < 0)
			{
				bucket = -bucket;
			}
			SetNode previous = null;
			for (SetNode node = m_HashTable[bucket]; node != null; node = node.Next)
			{
				if (pKey.Equals(node.Key))
				{
					if (previous != null)
					{
						previous.Next = node.Next;
					}
					else
					{
						m_HashTable[bucket] = node.Next;
					}
					int newCount;
					m_iCount = (newCount = m_iCount - 1);
					if (newCount == 0)
					{
						Resize(0);
					}
					break;
				}
				previous = node;
			}
		}

		public void Clear()
		{
			m_iCount = 0;
			// Unlike HashMap.Clear, drops the array, so Resize(0) always allocates a fresh table
			// of the smallest size and resets the threshold.
			m_HashTable = null;
			Resize(0);
		}

		public int Count => m_iCount;

		public bool IsSynchronized => false;

		public object SyncRoot => this;

		public void CopyTo(Array array, int index)
		{
			if ((object)array == null)
			{
				throw new ArgumentNullException("HashMap.CopyTo()'s first parameter is null");
			}
			if (index < 0 || index + m_iCount > array.Length)
			{
				throw new ArgumentOutOfRangeException("Array passed to HashMap.CopyTo() has invalid range");
			}
			foreach (SetNode item in this)
			{
				array.SetValue(item, index++);
			}
		}

		public virtual IEnumerator GetEnumerator()
		{
			return new ObjectHashSetEnumerator(m_HashTable, m_iCount);
		}

		protected internal void Resize(int capacity)
		{
			int i = 0;
			while (capacity > HashSizes.TableSizes[i])
			{
				i++;
			}
			int tableSize = HashSizes.TableSizes[i];
			m_iMaxCountBeforeResize = HashSizes.MaxMeanValuesPerIndex * tableSize + 8;
			if (m_iCount == 0)
			{
				if (m_HashTable != null && m_HashTable.Length == tableSize)
				{
					return;
				}
				m_HashTable = new SetNode[tableSize];
				return;
			}
			// Collected through CopyTo before the array is swapped, as in HashMap.Resize.
			SetNode[] array = new SetNode[m_iCount];
			CopyTo(array, 0);
			m_HashTable = new SetNode[tableSize];
			for (i = 0; i < m_iCount; i++)
			{
				SetNode node = array[i];
				int bucket = node.Key.GetHashCode() % tableSize;
				if (bucket < 0)
				{
					bucket = -bucket;
				}
				node.Next = m_HashTable[bucket];
				m_HashTable[bucket] = node;
			}
			m_iCount = i;
		}

		/// <summary>
		/// Takes object, so a value-type key is boxed and compared with Equals(object).
		/// </summary>
		protected internal SetNode FindEntry(object pKey, out int ppIndex)
		{
			ppIndex = pKey.GetHashCode() % m_HashTable.Length;
			if (ppIndex < 0)
			{
				ppIndex = -ppIndex;
			}
			SetNode node = m_HashTable[ppIndex];
			while (node != null && !pKey.Equals(node.Key))
			{
				node = node.Next;
			}
			return node;
		}
	}
	/// <summary>
	/// Int-keyed table of object values; buckets come from HashIndexing.ComputeBucket and keys are
	/// compared with ==, so no GetHashCode call is made on the key.
	/// </summary>
	public class IntObjectHashTable : ICollection, IEnumerable
	{
		public class IntObjectEntry
		{
			public readonly int Key;

			public object Value;

			public IntObjectEntry Next;

			public IntObjectEntry(IntObjectEntry next)
			{
				Next = next;
			}

			public IntObjectEntry(int key, object value)
			{
				Key = key;
				Value = value;
			}
		}

		protected internal class IntObjectEnumerator : IEnumerator
		{
			private readonly IntObjectEntry[] m_HashTable;

			private readonly int m_iCount;

			private int m_iReturned;

			private int m_iCurrentIndex;

			private IntObjectEntry m_Current;

			public object Current => m_Current;

			public IntObjectEnumerator(IntObjectEntry[] hashTable, int count)
			{
				m_HashTable = hashTable;
				m_iCount = count;
				Reset();
			}

			public virtual bool MoveNext()
			{
				if (m_iReturned == m_iCount)
				{
					return false;
				}
				m_Current = m_Current.Next;
				while (m_Current == null)
				{
					IntObjectEntry[] hashTable = m_HashTable;
					int nextIndex;
					m_iCurrentIndex = (nextIndex = m_iCurrentIndex + 1);
					m_Current = hashTable[nextIndex];
				}
				m_iReturned++;
				return true;
			}

			public void Reset()
			{
				m_iReturned = 0;
				m_iCurrentIndex = 0;
				m_Current = new IntObjectEntry(m_HashTable[0]);
			}
		}

		protected internal IntObjectEntry[] m_HashTable;

		protected internal int m_iCount;

		protected internal int m_iMaxCountBeforeResize;

		public IntObjectHashTable()
		{
			Clear();
		}

		public IntObjectHashTable(int capacity)
		{
			m_iCount = 0;
			Resize(capacity);
		}

		public IntObjectEntry GetEntry(int pKey)
		{
			int ppIndex;
			return FindEntry(pKey, out ppIndex);
		}

		public bool ContainsKey(int pKey)
		{
			int ppIndex;
			return FindEntry(pKey, out ppIndex) != null;
		}

		public bool Contains(int pKey)
		{
			return ContainsKey(pKey);
		}

		/// <summary>
		/// Returns the raw stored value without going through the virtual indexer, so a subclass
		/// that overrides the indexer can still read what was stored.
		/// </summary>
		protected object Lookup(int pKey)
		{
			int ppIndex;
			IntObjectEntry entry = FindEntry(pKey, out ppIndex);
			if (entry != null)
			{
				return entry.Value;
			}
			return null;
		}

		/// <summary>
		/// A missing key reads as null, the same as a stored null.
		/// </summary>
		public virtual object this[int pKey]
		{
			get
			{
				int ppIndex;
				IntObjectEntry entry = FindEntry(pKey, out ppIndex);
				if (entry != null)
				{
					return entry.Value;
				}
				return null;
			}
			set
			{
				Put(pKey, value);
			}
		}

		public virtual bool Put(int pKey, object pValue)
		{
			int ppIndex;
			IntObjectEntry entry = FindEntry(pKey, out ppIndex);
			if (entry != null)
			{
				entry.Value = pValue;
				return false;
			}
			entry = new IntObjectEntry(pKey, pValue);
			entry.Next = m_HashTable[ppIndex];
			m_HashTable[ppIndex] = entry;
			int newCount = m_iCount + 1;
			m_iCount = newCount;
			if (newCount > m_iMaxCountBeforeResize)
			{
				Resize(m_HashTable.Length + 1);
			}
			return true;
		}

		/// <summary>
		/// Returns whether a node was removed; an absent key leaves the table untouched.
		/// </summary>
		public bool Remove(int pKey)
		{
			int bucket = HashIndexing.ComputeBucket(pKey, m_HashTable.Length);
			IntObjectEntry previous = null;
			for (IntObjectEntry entry = m_HashTable[bucket]; entry != null; entry = entry.Next)
			{
				if (entry.Key == pKey)
				{
					if (previous != null)
					{
						previous.Next = entry.Next;
					}
					else
					{
						m_HashTable[bucket] = entry.Next;
					}
					int newCount;
					m_iCount = (newCount = m_iCount - 1);
					if (newCount == 0)
					{
						Resize(0);
					}
					return true;
				}
				previous = entry;
			}
			return false;
		}

		public void Clear()
		{
			m_iCount = 0;
			m_HashTable = null;
			Resize(0);
		}

		public int Count => m_iCount;

		public bool IsSynchronized => false;

		public object SyncRoot => this;

		public void CopyTo(Array array, int index)
		{
			if ((object)array == null)
			{
				throw new ArgumentNullException("IntHashTable.CopyTo()'s first parameter is null");
			}
			if (index < 0 || index + m_iCount > array.Length)
			{
				throw new ArgumentOutOfRangeException("Array passed to IntHashTable.CopyTo() has invalid range");
			}
			foreach (IntObjectEntry item in this)
			{
				array.SetValue(item, index++);
			}
		}

		public virtual IEnumerator GetEnumerator()
		{
			return new IntObjectEnumerator(m_HashTable, m_iCount);
		}

		protected internal void Resize(int capacity)
		{
			int i = 0;
			while (capacity > HashSizes.TableSizes[i])
			{
				i++;
			}
			int tableSize = HashSizes.TableSizes[i];
			m_iMaxCountBeforeResize = HashSizes.MaxMeanValuesPerIndex * tableSize + 8;
			if (m_iCount == 0)
			{
				if (m_HashTable != null && m_HashTable.Length == tableSize)
				{
					return;
				}
				m_HashTable = new IntObjectEntry[tableSize];
				return;
			}
			IntObjectEntry[] array = new IntObjectEntry[m_iCount];
			// CopyTo enumerates through the virtual GetEnumerator, so a subclass enumerator that
			// skips nodes leaves trailing nulls in this array.
			CopyTo(array, 0);
			m_HashTable = new IntObjectEntry[tableSize];
			for (i = 0; i < m_iCount; i++)
			{
				IntObjectEntry entry = array[i];
				// The first null marks the end of what was collected; the count set after the loop
				// then equals the number of nodes relinked, which drops any skipped nodes from the
				// table.
				if (entry == null)
				{
					break;
				}
				int bucket = HashIndexing.ComputeBucket(entry.Key, tableSize);
				entry.Next = m_HashTable[bucket];
				m_HashTable[bucket] = entry;
			}
			m_iCount = i;
		}

		/// <summary>
		/// Bucket from ComputeBucket(int): key 25 over 11 buckets lands in 3, and so does -25.
		/// </summary>
		protected internal IntObjectEntry FindEntry(int pKey, out int ppIndex)
		{
			ppIndex = HashIndexing.ComputeBucket(pKey, m_HashTable.Length);
			IntObjectEntry entry = m_HashTable[ppIndex];
			while (entry != null && entry.Key != pKey)
			{
				entry = entry.Next;
			}
			return entry;
		}
	}
	/// <summary>
	/// Int-to-int variant of IntObjectHashTable; values are held as plain ints in the nodes.
	/// </summary>
	public class IntIntHashTable : ICollection, IEnumerable
	{
		public class IntIntEntry
		{
			public readonly int Key;

			public int Value;

			public IntIntEntry Next;

			public IntIntEntry(IntIntEntry next)
			{
				Next = next;
			}

			public IntIntEntry(int key, int value)
			{
				Key = key;
				Value = value;
			}
		}

		protected internal class IntIntEnumerator : IEnumerator
		{
			private readonly IntIntEntry[] m_HashTable;

			private readonly int m_iCount;

			private int m_iReturned;

			private int m_iCurrentIndex;

			private IntIntEntry m_Current;

			public object Current => m_Current;

			public IntIntEnumerator(IntIntEntry[] hashTable, int count)
			{
				m_HashTable = hashTable;
				m_iCount = count;
				Reset();
			}

			public virtual bool MoveNext()
			{
				if (m_iReturned == m_iCount)
				{
					return false;
				}
				m_Current = m_Current.Next;
				while (m_Current == null)
				{
					IntIntEntry[] hashTable = m_HashTable;
					int nextIndex;
					m_iCurrentIndex = (nextIndex = m_iCurrentIndex + 1);
					m_Current = hashTable[nextIndex];
				}
				m_iReturned++;
				return true;
			}

			public void Reset()
			{
				m_iReturned = 0;
				m_iCurrentIndex = 0;
				m_Current = new IntIntEntry(m_HashTable[0]);
			}
		}

		protected internal IntIntEntry[] m_HashTable;

		protected internal int m_iCount;

		protected internal int m_iMaxCountBeforeResize;

		public IntIntHashTable()
		{
			Clear();
		}

		public IntIntHashTable(int capacity)
		{
			m_iCount = 0;
			Resize(capacity);
		}

		public IntIntEntry GetEntry(int pKey)
		{
			int ppIndex;
			return FindEntry(pKey, out ppIndex);
		}

		public bool ContainsKey(int pKey)
		{
			int ppIndex;
			return FindEntry(pKey, out ppIndex) != null;
		}

		public bool Contains(int pKey)
		{
			return ContainsKey(pKey);
		}

		public virtual int this[int pKey]
		{
			get
			{
				int ppIndex;
				IntIntEntry entry = FindEntry(pKey, out ppIndex);
				if (entry != null)
				{
					return entry.Value;
				}
				// int.MaxValue marks a missing key, so a stored int.MaxValue reads the same as
				// absence; GetEntry or ContainsKey tell the two apart.
				return int.MaxValue;
			}
			set
			{
				Put(pKey, value);
			}
		}

		/// <summary>
		/// Overwrites an existing key's value; otherwise it prepends a node and grows past the
		/// threshold, without reporting which case happened.
		/// </summary>
		public virtual void Put(int pKey, int pValue)
		{
			int ppIndex;
			IntIntEntry entry = FindEntry(pKey, out ppIndex);
			if (entry != null)
			{
				entry.Value = pValue;
				return;
			}
			entry = new IntIntEntry(pKey, pValue);
			entry.Next = m_HashTable[ppIndex];
			m_HashTable[ppIndex] = entry;
			int newCount = m_iCount + 1;
			m_iCount = newCount;
			if (newCount > m_iMaxCountBeforeResize)
			{
				Resize(m_HashTable.Length + 1);
			}
		}

		public void Remove(int pKey)
		{
			int bucket = HashIndexing.ComputeBucket(pKey, m_HashTable.Length);
			IntIntEntry previous = null;
			for (IntIntEntry entry = m_HashTable[bucket]; entry != null; entry = entry.Next)
			{
				if (entry.Key == pKey)
				{
					if (previous != null)
					{
						previous.Next = entry.Next;
					}
					else
					{
						m_HashTable[bucket] = entry.Next;
					}
					int newCount;
					m_iCount = (newCount = m_iCount - 1);
					if (newCount == 0)
					{
						Resize(0);
					}
					break;
				}
				previous = entry;
			}
		}

		public void Clear()
		{
			m_iCount = 0;
			m_HashTable = null;
			Resize(0);
		}

		public int Count => m_iCount;

		public bool IsSynchronized => false;

		public object SyncRoot => this;

		public void CopyTo(Array array, int index)
		{
			if ((object)array == null)
			{
				throw new ArgumentNullException("IntHashTable.CopyTo()'s first parameter is null");
			}
			if (index < 0 || index + m_iCount > array.Length)
			{
				throw new ArgumentOutOfRangeException("Array passed to IntHashTable.CopyTo() has invalid range");
			}
			foreach (IntIntEntry item in this)
			{
				array.SetValue(item, index++);
			}
		}

		public virtual IEnumerator GetEnumerator()
		{
			return new IntIntEnumerator(m_HashTable, m_iCount);
		}

		protected internal void Resize(int capacity)
		{
			int i = 0;
			while (capacity > HashSizes.TableSizes[i])
			{
				i++;
			}
			int tableSize = HashSizes.TableSizes[i];
			m_iMaxCountBeforeResize = HashSizes.MaxMeanValuesPerIndex * tableSize + 8;
			if (m_iCount == 0)
			{
				if (m_HashTable != null && m_HashTable.Length == tableSize)
				{
					return;
				}
				m_HashTable = new IntIntEntry[tableSize];
				return;
			}
			IntIntEntry[] array = new IntIntEntry[m_iCount];
			CopyTo(array, 0);
			m_HashTable = new IntIntEntry[tableSize];
			for (i = 0; i < m_iCount; i++)
			{
				IntIntEntry entry = array[i];
				int bucket = HashIndexing.ComputeBucket(entry.Key, tableSize);
				entry.Next = m_HashTable[bucket];
				m_HashTable[bucket] = entry;
			}
			m_iCount = i;
		}

		protected internal IntIntEntry FindEntry(int pKey, out int ppIndex)
		{
			ppIndex = HashIndexing.ComputeBucket(pKey, m_HashTable.Length);
			IntIntEntry entry = m_HashTable[ppIndex];
			while (entry != null && entry.Key != pKey)
			{
				entry = entry.Next;
			}
			return entry;
		}
	}
}
