/*
 * Lazily builds the single science window from the base window layout name on the first request,
 * parks it at the origin, initializes it, places it at the left side and hides it.
 */
using App;
using ni.game.based;
using ni.ui;
using UnityEngine;

namespace rescueteam.ui
{
	public abstract class RescueTeamScienceWindowClass
	{
		private static RescueTeamScienceWindow windowInstance = null;
		
		public static RescueTeamScienceWindow getInstance()
		{
			if (windowInstance == null)
			{
				windowInstance = ni.animation.AnimatorRegistry.createFromJson<RescueTeamScienceWindow>(ConfigConstants.BaseWindowName());
				
				ni.ui.WindowManager.park (windowInstance, Vector3.zero);
				
				windowInstance.initialize();
				
				ni.ui.levelui.LevelUIBase.placeWindowAtLeftSide (windowInstance);
				
				windowInstance.setActive(false);
			}
			return windowInstance;
		}
	}
}
