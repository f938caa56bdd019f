/*
 * Creates a main menu panel in two steps: startObjectCreation makes the object, then Initialize
 * runs its onObjectCreated setup. The class is abstract, and all its members are static.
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

namespace AnimatorPartsEditor
{
	public abstract class MainMenuPanelFactory : MainMenuPanel
	{
		public static new MainMenuPanel Create()
		{
			MainMenuPanel panel = BaseObject.startObjectCreation<MainMenuPanel>(null);
			Initialize(panel);
			return panel;
		}

		public static new void Initialize(MainMenuPanel panel)
		{
			panel.onObjectCreated();
		}
	}
}
