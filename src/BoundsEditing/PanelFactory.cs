/*
 * Creates a time control window. startObjectCreation makes the object, and Initialize runs its
 * onObjectCreated setup. Unlike the panel factories beside it, this one takes no entity.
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

namespace BoundsEditing
{
	public abstract class PanelFactory : AnimatorPartsEditor.TimeControlWindow
	{
		public static new AnimatorPartsEditor.TimeControlWindow Create()
		{
			AnimatorPartsEditor.TimeControlWindow window = BaseObject.startObjectCreation<AnimatorPartsEditor.TimeControlWindow>(null);
			Initialize(window);
			return window;
		}

		public static new void Initialize(AnimatorPartsEditor.TimeControlWindow window)
		{
			window.onObjectCreated();
		}
	}
}
