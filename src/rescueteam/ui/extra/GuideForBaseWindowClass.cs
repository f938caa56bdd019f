/*
 * Lazily creates the single GuideForBaseWindow from its JSON description on the first getInstance
 * call, parks it with the window manager, centers it and keeps it inactive until shown; later
 * calls return the same instance.
 */
using ni.animation;
using ni.events;
using ni.ui;
using ni.ui.controls;
using ni.ui.controls.scroll;
using ni.ui.levelui;
using ni.utils;
using ni.utils.str;

using rescueteam.ui.extra;
using rescueteam.utils;

using UnityEngine;

namespace rescueteam.ui.extra
{
	public abstract class GuideForBaseWindowClass
	{
		static GuideForBaseWindow windowInstance = null;

		public static GuideForBaseWindow getInstance ()
		{
			if (windowInstance == null) {
				windowInstance = build ();
				WindowManager.park (windowInstance);
				LevelUIBase.placeWindowAtCenter (windowInstance, 0f, 0f);
				windowInstance.setActive (false);
			}
			return windowInstance;
		}

		static GuideForBaseWindow build ()
		{
			return AnimatorRegistry.createFromJson<GuideForBaseWindow> (Str.create ("window.guide.for.base"));
		}
	}
}
