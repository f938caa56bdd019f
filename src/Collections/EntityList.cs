namespace Collections
{
	/// <summary>
	/// Read-only view of an ItemList, handed out by getters (an entity's used components, a
	/// base's workers, a component's dots) so that callers can walk the items by position without
	/// changing them.
	/// </summary>
	public interface EntityList<T>
	{
		int GetCount();

		int size();

		int count();

		int Count();

		/// <summary>
		/// The item at index; an index at or past the count reads as default(T).
		/// </summary>
		T get(int index);

		T Get(int index);

		T getItem(int index);

		T GetItem(int index);

		T getAt(int index);

		bool contains(T item);
	}
}
