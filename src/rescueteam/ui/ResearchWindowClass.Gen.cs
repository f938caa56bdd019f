/*
 * getInstance builds the research window once and registers the rebuild listeners only on that
 * first build. build creates the window from the base layout, parks it, initializes it, places it
 * at the right side and hides it.
 */
using App;
using ni.ui;
using UnityEngine;

namespace rescueteam.ui
{
	public abstract partial class ResearchWindowClass:ResearchWindow
	{
		private static ResearchWindow myWindowInstance = null;
		
		public static new ResearchWindow getInstance()
		{
			if (myWindowInstance == null)
			{
				myWindowInstance = build();
				
				setupSelfDestructListeners ();
			}
			
			return myWindowInstance;
		}
		
		public static new ResearchWindow build()
		{
			var window = ni.animation.AnimatorRegistry.createFromJson <ResearchWindow>(ConfigConstants.BaseWindowName());
			
			ni.ui.WindowManager.park (window, Vector3.zero);
			
			window.initialize ();
			
			ni.ui.levelui.LevelUIBase.placeWindowAtRightSide (window);
			
			window.setActive (false);
			
			return window;
		}
	}
}
