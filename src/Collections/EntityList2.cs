namespace Collections
{
	/// <summary>
	/// Read-only view of the entities of one level layer, addressed by position
	/// (LevelObjectsManager.getLayerEntities). A different type from EntityList: here A(int)
	/// reads the item at an index.
	/// </summary>
	public interface EntityList2<T>
	{
		int GetCount();

		int A();

		int size();

		T GetItem(int index);

		T A(int index);

		T get(int index);
	}
}
