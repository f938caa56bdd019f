using System.Collections.Generic;

namespace Events
{
	/// <summary>
	/// List that is searched by equality: Find takes a search key that equals a held item (by the
	/// item type's Equals, e.g. a cost provider for the same entity) and returns the held item.
	/// Duplicates are allowed; searches see the first equal item.
	/// </summary>
	public class SearchableList<T> : IIndexedCollection<T>
	{
		private readonly List<T> myItems;

		/// <summary>
		/// isSerializing and hint are accepted but not used, as in HashMap.
		/// </summary>
		public SearchableList(int capacity = 4, bool isSerializing = false, string hint = "")
		{
			myItems = new List<T>(capacity);
		}

		public int GetCount()
		{
			return myItems.Count;
		}

		public T GetItem(int index)
		{
			return myItems[index];
		}

		public void add(T item)
		{
			myItems.Add(item);
		}

		public void Add(T item)
		{
			add(item);
		}

		public void insertLast(T item)
		{
			add(item);
		}

		/// <summary>
		/// The first held item equal to the key, or default(T) when there is none.
		/// </summary>
		public T Find(T key)
		{
			int index = myItems.IndexOf(key);
			if (index < 0)
			{
				return default(T);
			}
			return myItems[index];
		}

		public bool Contains(T key)
		{
			return myItems.IndexOf(key) >= 0;
		}

		/// <summary>
		/// Removes the first held item equal to the key; false when there is none.
		/// </summary>
		public bool Remove(T key)
		{
			return myItems.Remove(key);
		}

		/// <summary>
		/// Sorts the held items in place.
		/// </summary>
		public void sort(IComparer<T> comparer)
		{
			myItems.Sort(comparer);
		}

		public void clear()
		{
			myItems.Clear();
		}
	}
}
