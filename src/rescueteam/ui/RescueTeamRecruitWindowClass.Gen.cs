/*
 * Lazily creates the single recruit window from its layout entry on the first request, then parks
 * it at the origin, initializes it, places it at the left side and hides it; later calls return
 * that same instance.
 */
using ni.animation;
using ni.ui;
using ni.ui.levelui;
using ni.utils.str;
using UnityEngine;

namespace rescueteam.ui
{
	public abstract class RescueTeamRecruitWindowClass
	{
		private static readonly Str str_windowName = Str.create("levelui.window.trainingcenter");

		private static RescueTeamRecruitWindow windowInstance = null;
		
		public static RescueTeamRecruitWindow getInstance()
		{
			if (windowInstance == null)
			{
				windowInstance = AnimatorRegistry.createFromJson<RescueTeamRecruitWindow>(str_windowName);
				
				WindowManager.park(windowInstance, Vector3.zero);
				
				windowInstance.initialize();
				
				LevelUIBase.placeWindowAtLeftSide(windowInstance);
				
				windowInstance.setActive(false);
			}
			return windowInstance;
		}
	}
}
