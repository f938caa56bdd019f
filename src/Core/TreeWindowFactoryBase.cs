/*
 * Builds the object tree window for an object. The subtree is linked in through the window's
 * selection override, and a childless object is added as the only node so the graph is not empty.
 * The content container is then given a collider and mouse-wheel scrolling.
 */
using ni.animation;
using ni.utils.str;
using ni.ui;
using ni.algo.graph;
using App.Coloring;
using ni.ui.controls;
using ni.game.based;
using Animation2;
using Components;

namespace Core
{
	public abstract class TreeWindowFactoryBase : ObjectTreeWindow
	{
		public static ObjectTreeWindow SetParentWindow(BaseObject baseObject)
		{
			LayoutContainer itemContainer;

			ObjectTreeWindow treeWindow = AnimatorRegistry.createFromJson<ObjectTreeWindow>(TreeWindowBase<BaseObject>.str_treeWindowName);
			treeWindow.onObjectCreated();
			((TreeWindowBase<BaseObject>)treeWindow).OnItemSelected(baseObject);

			Graph<BaseObject> graph = treeWindow.GetTreeControl().GetGraph();
			if(graph.getNodesCount() == 0)
			{
				graph.addNode(baseObject);
			}

			treeWindow.BuildTree();
			treeWindow.layout();

			itemContainer = treeWindow.findChildByNameAndTypeDeep<LayoutContainer>("content");
			itemContainer.addCollider(null);
			itemContainer.setOnMouseWheelDelegate(delegate(float dy)
			{
				EntityTransform tdc = itemContainer.TransformDataComponent;
				// Each wheel unit moves the content by 3; dy = 1 lowers y by 3.
				tdc.SetY(tdc.GetY() - 3f * dy);
				tdc.ApplyChanges();
			});

			return treeWindow;
		}
	}
}
