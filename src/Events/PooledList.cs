using System.Collections.Generic;
using Collections;

namespace Events
{
	/// <summary>
	/// List without duplicates: adding an item already held changes nothing and reports false.
	/// Items keep the order they were added in; membership is looked up in a HashMap, so items
	/// must not be null.
	/// </summary>
	public class PooledList<T> : IIndexedCollection<T>
	{
		private readonly List<T> myItems;

		private readonly HashMap<T, bool> myIndex;

		/// <summary>
		/// isSerializing and hint go to the HashMap, which accepts them without using them.
		/// </summary>
		public PooledList(int capacity = 4, bool isSerializing = false, string hint = "")
		{
			myItems = new List<T>(capacity);
			myIndex = new HashMap<T, bool>(capacity, isSerializing, hint);
		}

		/// <summary>
		/// Starts with the items of the collection, in its order.
		/// </summary>
		public PooledList(IIndexedCollection<T> items, bool isSerializing = false, string hint = "")
			: this(items.GetCount(), isSerializing, hint)
		{
			addAll(items);
		}

		public int GetCount()
		{
			return myItems.Count;
		}

		public int size()
		{
			return GetCount();
		}

		public int Count()
		{
			return GetCount();
		}

		public int getActiveElementCount()
		{
			return GetCount();
		}

		public int count()
		{
			return GetCount();
		}

		public T GetItem(int index)
		{
			return myItems[index];
		}

		/// <summary>
		/// Reads the item at index. For a PooledList of int, Contains(int) is this read: the int
		/// overload is chosen over Contains(T).
		/// </summary>
		public T Contains(int index)
		{
			return GetItem(index);
		}

		public T get(int index)
		{
			return GetItem(index);
		}

		public T Get(int index)
		{
			return GetItem(index);
		}

		public bool Contains(T item)
		{
			return myIndex.ContainsKey(item);
		}

		/// <summary>
		/// Appends the item unless it is already held; true when it was appended.
		/// </summary>
		public bool add(T item)
		{
			if (!myIndex.TryAdd(item, true))
			{
				return false;
			}
			myItems.Add(item);
			return true;
		}

		public bool Add(T item)
		{
			return add(item);
		}

		/// <summary>
		/// Adds each item of the collection in turn, skipping those already held.
		/// </summary>
		public void addAll(IIndexedCollection<T> items)
		{
			for (int i = 0; i < items.GetCount(); i++)
			{
				add(items.GetItem(i));
			}
		}

		public void Contains(IIndexedCollection<T> items)
		{
			addAll(items);
		}

		/// <summary>
		/// Adds each item of the list in turn, skipping those already held.
		/// </summary>
		public void addAll(List<T> items)
		{
			for (int i = 0; i < items.Count; i++)
			{
				add(items[i]);
			}
		}

		/// <summary>
		/// Removes the item, keeping the order of the rest; false when it was not held.
		/// </summary>
		public bool remove(T item)
		{
			if (!myIndex.ContainsKey(item))
			{
				return false;
			}
			myIndex.Remove(item);
			myItems.Remove(item);
			return true;
		}

		public bool Remove(T item)
		{
			return remove(item);
		}

		/// <summary>
		/// Removes the item at index, keeping the order of the rest, and returns it. For a
		/// PooledList of int, remove(int) is this removal by index.
		/// </summary>
		public T removeAt(int index)
		{
			T item = myItems[index];
			myItems.RemoveAt(index);
			myIndex.Remove(item);
			return item;
		}

		public T remove(int index)
		{
			return removeAt(index);
		}

		public T RemoveAt(int index)
		{
			return removeAt(index);
		}

		public void clear()
		{
			myItems.Clear();
			myIndex.Clear();
		}

		public void Clear()
		{
			clear();
		}
	}
}
