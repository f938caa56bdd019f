/*
 * Adds nothing to the base list, so it starts empty and not live.
 */
namespace App.Coloring
{
	internal class EmptyResourceList : global::WorkNodes.ResourceList
	{
		public EmptyResourceList()
		{
		}
	}
}
