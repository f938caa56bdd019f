namespace Components
{
	/// <summary>
	/// The resources that several lists have in common (ResourceList.Intersect), in the order of
	/// the first list.
	/// </summary>
	internal class ResourceListUnion : global::WorkNodes.ResourceList
	{
		internal ResourceListUnion(global::WorkNodes.ResourceList first, global::WorkNodes.ResourceList second)
		{
			AddResources(first.GetSortedIds());
			AddList(second);
		}

		/// <summary> Keeps only the resources that list also holds. </summary>
		internal void AddList(global::WorkNodes.ResourceList list)
		{
			for (int i = _list.Count - 1; i >= 0; i--)
			{
				if (!list.ContainsId(_list.GetAt(i)))
				{
					_list.RemoveAt(i);
				}
			}
		}
	}
}
