using System.Collections.Generic;

namespace Collections
{
	/// <summary>
	/// Stack of items: pools keep freed objects in it for reuse, and it also holds call and state
	/// stacks. Index 0 is the bottom, Count - 1 the top.
	/// </summary>
	public class ObjectPool<T> : StackStorage<T>
	{
		private readonly List<T> myItems;

		public ObjectPool(int capacity)
		{
			myItems = new List<T>(capacity);
		}

		public int count()
		{
			return myItems.Count;
		}

		public int Size()
		{
			return count();
		}

		public int getItemsCount()
		{
			return count();
		}

		public int getActiveElementCount()
		{
			return count();
		}

		public void push(T item)
		{
			myItems.Add(item);
		}

		public void Push(T item)
		{
			push(item);
		}

		public void add(T item)
		{
			push(item);
		}

		public void free(T item)
		{
			push(item);
		}

		public void release(T item)
		{
			push(item);
		}

		/// <summary>
		/// Removes and returns the top item; an empty stack gives default(T), which pools read as
		/// "nothing free".
		/// </summary>
		public T pop()
		{
			int last = myItems.Count - 1;
			if (last < 0)
			{
				return default(T);
			}
			T item = myItems[last];
			myItems.RemoveAt(last);
			return item;
		}

		public T Pop()
		{
			return pop();
		}

		public T retrieve()
		{
			return pop();
		}

		public T alloc()
		{
			return pop();
		}

		/// <summary>
		/// Reads the top item without removing it; throws on an empty stack.
		/// </summary>
		public T get()
		{
			return myItems[myItems.Count - 1];
		}

		/// <summary>
		/// The item at index, counted from the bottom.
		/// </summary>
		public T get(int index)
		{
			return myItems[index];
		}

		public void clear()
		{
			myItems.Clear();
		}

		public void Clear()
		{
			clear();
		}
	}
}
