using System;
using System.Collections;

namespace Collections
{
	/// <summary>
	/// Ordered list of int keys (table offsets, resource ids). The order is the caller's: keys are
	/// appended or inserted at a position, and the list can be sorted, searched and reversed with a
	/// comparer over the boxed keys. Enumerating it gives the keys as boxed ints.
	/// </summary>
	public class IntSet : ICollection
	{
		private readonly ArrayList myItems;

		public IntSet()
		{
			myItems = new ArrayList();
		}

		public IntSet(int capacity)
		{
			myItems = new ArrayList(capacity);
		}

		/// <summary>
		/// Starts with the keys of the collection (ints, or another IntSet), in its order.
		/// </summary>
		public IntSet(ICollection items)
		{
			myItems = new ArrayList(items);
		}

		public int Count => myItems.Count;

		public bool IsSynchronized => false;

		public object SyncRoot => this;

		public void Add(int key)
		{
			myItems.Add(key);
		}

		/// <summary>
		/// Inserts the key at index, shifting the keys from there on one place up.
		/// </summary>
		public void Add(int index, int key)
		{
			myItems.Insert(index, key);
		}

		/// <summary>
		/// Appends the keys of the collection (ints, or another IntSet), in its order.
		/// </summary>
		public void AddRange(ICollection keys)
		{
			myItems.AddRange(keys);
		}

		public void Add(ICollection keys)
		{
			AddRange(keys);
		}

		public void RemoveAt(int index)
		{
			myItems.RemoveAt(index);
		}

		public int GetAt(int index)
		{
			return (int)myItems[index];
		}

		public int Get(int index)
		{
			return GetAt(index);
		}

		/// <summary>
		/// Linear search; -1 when the key is absent.
		/// </summary>
		public int IndexOf(int key)
		{
			return myItems.IndexOf(key);
		}

		/// <summary>
		/// Binary search for a list kept in ascending key order; -1 when the key is absent.
		/// </summary>
		public int QuickIndexOf(int key)
		{
			int index = BinarySearch(key);
			if (index < 0)
			{
				return -1;
			}
			return index;
		}

		/// <summary>
		/// Position of the key in a list sorted by comparer, or the complement of its insertion
		/// point when absent (-3 means it would go at 2). A comparer that throws surfaces as an
		/// InvalidOperationException holding that exception.
		/// </summary>
		public int BinarySearch(int key, IComparer comparer)
		{
			return myItems.BinarySearch(key, comparer);
		}

		/// <summary>
		/// BinarySearch in ascending key order.
		/// </summary>
		public int BinarySearch(int key)
		{
			return BinarySearch(key, null);
		}

		/// <summary>
		/// A comparer that throws surfaces as an InvalidOperationException holding that
		/// exception.
		/// </summary>
		public void Sort(IComparer comparer)
		{
			myItems.Sort(comparer);
		}

		public void Reverse()
		{
			myItems.Reverse();
		}

		public void CopyTo(Array array, int index)
		{
			myItems.CopyTo(array, index);
		}

		public IEnumerator GetEnumerator()
		{
			return myItems.GetEnumerator();
		}
	}
}
