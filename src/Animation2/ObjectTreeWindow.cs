/*
 * Shows an object hierarchy as a tree and forwards clicks to registered property windows.
 * Selecting a root links every descendant into the tree control. Each clicked node is bound to all
 * registered windows, together with the tree's root. Node labels get a short type prefix.
 */
using System;
using UnityEngine;
using ni.animation;
using ni.animation.mesh;
using ni.ui.alignment;
using ni.ui;
using App.Coloring;
using ni.ui.controls;
using ni.algo.graph;
using ni.game.based;
using ni.game.based.text;
using ni.utils.str;
using Events;

namespace Animation2
{
	public class ObjectTreeWindow : TreeWindowBase<BaseObject>
	{
		/// <summary>
		/// Registers a property window. Every later click binds the clicked object to each window
		/// in this list.
		/// </summary>
		public void OnItemSelected(IPropertyWindow b)
		{
			propertyWindows.add(b);
		}

		public override void OnItemSelected(BaseObject baseObject)
		{
			// Even through the cast, the call below dispatches virtually to this override, so the
			// loop walks the entire subtree depth first. A childless object links nothing.
			IIndexedCollection<BaseObject> children = baseObject.getChildren();
			for(int i = 0; i < children.GetCount(); i++)
			{
				myTreeControl.LinkNodes(baseObject, children.GetItem(i));
				((TreeWindowBase<BaseObject>)this).OnItemSelected(children.GetItem(i));
			}
		}

		protected override void OnItemClicked(BaseObject baseObject)
		{
			BaseObject currentObject = myTreeControl.GetRootValue();
			for (int i = 0; i < propertyWindows.GetCount(); i++)
			{
				propertyWindows.GetItem(i).BindObject(baseObject, currentObject);
			}

			GetParentWindow().layout();
		}

		protected override string OnItemSelected(Node<BaseObject> node)
		{
			BaseObject value = node.getValue();
			return GenerateTypePrefix(value) + value.name;
		}

		static string GenerateTypePrefix(BaseObject value)
		{
			MeshAnimator animator = value as MeshAnimator;
			if(animator != null && animator.getMode() == MeshAnimator.Mode.Multiline)
			{
				return "(M)";
			}
			if(animator != null)
			{
				return "";
			}

			NIContainer container = value as NIContainer;
			if(container != null)
			{
				// A childless container whose name lowercases to "iconcontainer" gets a default
				// icon child here, so building a label can change the tree. For example, an empty
				// "IconContainer" gains a child and is labelled "(C)IconContainer".
				if(container.getChildren().GetCount() == 0 && container.getName().String.ToLower() == "iconcontainer")
				{
					container.addChild(MeshAnimatorClass.build(Str.create("rtuiitdefico"), false), Vector3.zero, true);
				}
				return "(C)";
			}

			if(value is TextObjectTMP)
			{
				return "(Text)";
			}

			return "";
		}

		readonly PooledList<IPropertyWindow> propertyWindows = new PooledList<IPropertyWindow>(4, false);
	}
}
