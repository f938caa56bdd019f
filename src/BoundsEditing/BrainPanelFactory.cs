/*
 * Creates a brain panel for an entity. SetEntity is called before onObjectCreated, because that
 * setup reads the entity's ThoughtComponent, so the order of the two calls matters.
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
	public abstract class BrainPanelFactory : AnimatorPartsEditor.BrainPanel
	{
		public static new AnimatorPartsEditor.BrainPanel SetEntity(Core.Entity entity)
		{
			AnimatorPartsEditor.BrainPanel panel = BaseObject.startObjectCreation<AnimatorPartsEditor.BrainPanel>(null);
			Initialize(panel, entity);
			return panel;
		}

		public static new void Initialize(AnimatorPartsEditor.BrainPanel panel, Core.Entity entity)
		{
			panel.SetEntity(entity);
			panel.onObjectCreated();
		}
	}
}
