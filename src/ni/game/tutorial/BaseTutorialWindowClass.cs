/*
 * Lazily builds one shared tutorial window per type T from the "tutorial.window" JSON resource,
 * marks it isBlockDarken, parks it inactive at the origin and returns that same instance on later
 * calls.
 */
using ni.animation;
using ni.animation.mesh;
using ni.game.based;
using ni.ui;
using ni.utils.str;
using UnityEngine;

namespace ni.game.tutorial
{
	public abstract class BaseTutorialWindowClass<T> where T : BaseTutorialWindow
	{
		private static T windowInstance;

		public static T getInstance()
		{
			if (windowInstance == null)
			{
				windowInstance = build();
				windowInstance.isBlockDarken = true;
				WindowManager.park(windowInstance, Vector3.zero);
				windowInstance.setActive(false);
			}
			
			return windowInstance;
		}

		private static T build()
		{
			T instance = AnimatorRegistry.createFromJson<T>(Str.create("tutorial.window"));
			instance.name = "TutorialWindow";
			return instance;
		}
	}
}
