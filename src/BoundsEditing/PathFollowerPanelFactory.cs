/*
 * Creates a path follower panel for an entity. SetEntity is called before onObjectCreated, because
 * that setup reads the entity's PathFollowerComponent, so the order of the two calls matters.
 */
using UnityEngine;
using ni.game;
using ni.events;
using ni.ui.controls;
using ni.ui;
using ni.ui.controls.scroll;
using ni.ui.alignment;
using ni.serialization;
using ni.utils;
using ni.game.based;
using ni.game.based.text;
using ni.animation.mesh;
using ni.animation;
using Collections;
using Animation2;
using Entity = Core.Entity;

namespace BoundsEditing
{
	public abstract class PathFollowerPanelFactory : PathFollowerPanel
	{
		public static new PathFollowerPanel SetEntity(Core.Entity entity)
		{
			PathFollowerPanel panel = BaseObject.startObjectCreation<PathFollowerPanel>(null);
			Initialize(panel, entity);
			return panel;
		}

		public static new void Initialize(PathFollowerPanel panel, Core.Entity entity)
		{
			panel.SetEntity(entity);
			panel.onObjectCreated();
		}
	}
}
