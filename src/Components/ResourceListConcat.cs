namespace Components
{
	/// <summary>
	/// The resources of one list that another does not hold (ResourceList.Except), in the order of
	/// the first list.
	/// </summary>
	internal class ResourceListConcat : global::WorkNodes.ResourceList
	{
		internal ResourceListConcat(global::WorkNodes.ResourceList first, global::WorkNodes.ResourceList second)
		{
			foreach (int key in first.GetSortedIds())
			{
				if (!second.ContainsId(key))
				{
					_list.Add(key);
				}
			}
		}
	}
}
