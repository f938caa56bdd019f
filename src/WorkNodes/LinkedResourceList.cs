using System.Collections;

namespace WorkNodes
{
	/// <summary>
	/// The resources linked to a resource (Resource.SelectSet and the like), in the order given.
	/// </summary>
	internal class LinkedResourceList : ResourceList
	{
		internal LinkedResourceList(ICollection ids, bool needSubscription) : base(needSubscription)
		{
			AddResources(ids);
		}
	}
}
