namespace Collections
{
	/// <summary>
	/// Read-only view of the entities of one level layer, addressed by position
	/// (LevelObjectsManager.getLayerEntities).
	/// </summary>
	public interface LayerEntityList<T>
	{
		int GetCount();

		int size();

		T GetItem(int index);

		T get(int index);
	}
}
