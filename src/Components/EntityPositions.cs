
/*
 * A resource list seeded with its owner node, optionally subscribed to store events.
 */
namespace Components
{
	class EntityPositions : global::WorkNodes.ResourceList
	{
		internal EntityPositions(global::App.Processing.IPropertyNode owner, bool needSubscription) : base(needSubscription)
		{
			AddResource(owner);
		}
	}
}
