namespace App.Coloring
{
	/// <summary>
	/// The resources of several lists (ResourceList.Union): those of the first list in its order,
	/// then those of each further list that are not listed yet.
	/// </summary>
	internal class MergedResourceList : global::WorkNodes.ResourceList
	{
		internal MergedResourceList(global::WorkNodes.ResourceList first, global::WorkNodes.ResourceList second)
		{
			AddList(first);
			AddList(second);
		}

		internal void AddList(global::WorkNodes.ResourceList list)
		{
			foreach (int key in list.GetSortedIds())
			{
				if (!ContainsId(key))
				{
					_list.Add(key);
				}
			}
		}
	}
}
