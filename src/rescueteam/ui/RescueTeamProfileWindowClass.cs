/*
 * Creates one shared profile window on first use and centres it once. Every call re-initializes
 * the window for the given hasPlayers flag, plays the window sound, adds it as a system-modal
 * window, activates it and creates its hide screen.
 */
using System;
using ni.utils.str;
using ni.ui.controls;
using ni.ui.levelui;
using ni.core;
using ni.game.based;
using ni.animation;
using ni.ui;
using ni.game;
using ni.events;
using App;

using Type = System.Type;

namespace rescueteam.ui
{
	public abstract class RescueTeamProfileWindowClass
	{
		/// <summary>
		/// The shared window; nothing in this class resets it, so later calls reuse the same
		/// object.
		/// </summary>
		private static RescueTeamProfileWindow instance = null;

		public static RescueTeamProfileWindow getInstance(bool hasPlayers)
		{
			if (instance == null)
			{
				instance = AnimatorRegistry.createFromJson<RescueTeamProfileWindow>(Str.create("profile.window"), false);

				LevelUIBase.placeWindowAtCenter(instance);
			}

			// initialize runs on every call, including reuse, so the tabs and delegates match the
			// current hasPlayers value.
			instance.initialize(hasPlayers);

			GameContext.eventRouter.fireEvent<WindowSoundEvent>(new WindowSoundEvent());
			
			// add instance to windows and init it
			GameContext.windowManager.addWindow(instance, WindowType.SystemModal);
			instance.setActive(true);

			// hide screen
			GameContext.windowManager.createHideScreen(instance);

			return instance;
		}
	}
}
