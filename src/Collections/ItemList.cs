using System.Collections.Generic;

namespace Collections
{
	/// <summary>
	/// Growable list addressed by position. Setting an index past the end grows the list and fills
	/// the gap with default(T), and reading an index past the end gives default(T), so the list
	/// also serves as a sparse table keyed by small numbers (key codes, layers, cameras).
	/// </summary>
	public class ItemList<T> : EntityList<T>
	{
		private readonly List<T> myItems;

		public ItemList(int capacity)
		{
			myItems = new List<T>(capacity);
		}

		public int GetCount()
		{
			return myItems.Count;
		}

		public int size()
		{
			return GetCount();
		}

		public int Size()
		{
			return GetCount();
		}

		public int count()
		{
			return GetCount();
		}

		public int Count()
		{
			return GetCount();
		}

		public int getCount()
		{
			return GetCount();
		}

		public bool isEmpty()
		{
			return myItems.Count == 0;
		}

		public bool IsEmpty()
		{
			return isEmpty();
		}

		/// <summary>
		/// An index at or past the count reads as default(T); a negative index throws.
		/// </summary>
		public T get(int index)
		{
			if (index >= myItems.Count)
			{
				return default(T);
			}
			return myItems[index];
		}

		public T Get(int index)
		{
			return get(index);
		}

		public T at(int index)
		{
			return get(index);
		}

		public T getElement(int index)
		{
			return get(index);
		}

		public T getItem(int index)
		{
			return get(index);
		}

		public T GetItem(int index)
		{
			return get(index);
		}

		public T GetAt(int index)
		{
			return get(index);
		}

		public T getAt(int index)
		{
			return get(index);
		}

		public T this[int index]
		{
			get
			{
				return get(index);
			}
		}

		public void add(T item)
		{
			myItems.Add(item);
		}

		public void Add(T item)
		{
			add(item);
		}

		public void push(T item)
		{
			add(item);
		}

		public void Set(T item)
		{
			add(item);
		}

		/// <summary>
		/// Replaces the item at index; an index past the end first grows the list with
		/// default(T) up to it.
		/// </summary>
		public void set(int index, T item)
		{
			while (myItems.Count <= index)
			{
				myItems.Add(default(T));
			}
			myItems[index] = item;
		}

		public void put(int index, T item)
		{
			set(index, item);
		}

		public void Set(int index, T item)
		{
			set(index, item);
		}

		public void SetAt(int index, T item)
		{
			set(index, item);
		}

		public void setItem(int index, T item)
		{
			set(index, item);
		}

		/// <summary>
		/// Shifts the items from index on one place up; index may equal the count.
		/// </summary>
		public void insert(int index, T item)
		{
			myItems.Insert(index, item);
		}

		public void Insert(int index, T item)
		{
			insert(index, item);
		}

		/// <summary>
		/// Removes the item at index, shifting the later ones down, and returns it.
		/// </summary>
		public T removeAt(int index)
		{
			T item = myItems[index];
			myItems.RemoveAt(index);
			return item;
		}

		/// <summary>
		/// For an ItemList of int, remove(int) is this removal by index: the int overload is
		/// chosen over remove(T).
		/// </summary>
		public T remove(int index)
		{
			return removeAt(index);
		}

		public T RemoveAt(int index)
		{
			return removeAt(index);
		}

		/// <summary>
		/// Removes the first item equal to the given one, keeping the order of the rest; false
		/// when there is none.
		/// </summary>
		public bool remove(T item)
		{
			return myItems.Remove(item);
		}

		public bool Remove(T item)
		{
			return remove(item);
		}

		public void clear()
		{
			myItems.Clear();
		}

		public void Clear()
		{
			clear();
		}

		public void clean()
		{
			clear();
		}

		public int indexOf(T item)
		{
			return myItems.IndexOf(item);
		}

		public bool contains(T item)
		{
			return indexOf(item) >= 0;
		}

		public bool isContain(T item)
		{
			return contains(item);
		}

		public bool Contains(T item)
		{
			return contains(item);
		}

		/// <summary>
		/// Appends every item, in order, to the given list and returns that list.
		/// </summary>
		public List<T> copyTo(List<T> list)
		{
			list.AddRange(myItems);
			return list;
		}

		public List<T> getItemsByName(List<T> list)
		{
			return copyTo(list);
		}

		/// <summary>
		/// A new array holding exactly the items, in order.
		/// </summary>
		public T[] asArray()
		{
			return myItems.ToArray();
		}

		public T[] GetItems()
		{
			return asArray();
		}

		public void Sort(IComparer<T> comparer)
		{
			myItems.Sort(comparer);
		}
	}
}
