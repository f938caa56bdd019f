/*
 * Creates a blackboard panel bound to an entity. The entity is passed through SetEntity before
 * onObjectCreated runs, because that setup looks up components through myEntity. The two calls
 * therefore have to stay in this order.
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
	public abstract class BlackboardPanelFactory : AnimatorPartsEditor.BlackboardPanel
	{
		/// <summary>
		/// This static method hides the inherited member and creates and returns a new panel. The
		/// panel.SetEntity call in Initialize still reaches the panel's instance method, because
		/// panel is typed as BlackboardPanel.
		/// </summary>
		public static new AnimatorPartsEditor.BlackboardPanel SetEntity(Core.Entity entity)
		{
			AnimatorPartsEditor.BlackboardPanel panel = BaseObject.startObjectCreation<AnimatorPartsEditor.BlackboardPanel>(null);
			Initialize(panel, entity);
			return panel;
		}

		public static new void Initialize(AnimatorPartsEditor.BlackboardPanel panel, Core.Entity entity)
		{
			panel.SetEntity(entity);
			panel.onObjectCreated();
		}
	}
}
