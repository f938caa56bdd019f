/*
 * Lazily builds one task window from the JSON template named by ConfigConstants.BaseWindowName()
 * and caches it in a static field. Every later getInstance call returns that same window.
 */
using App;
using UnityEngine;
using ni.animation;
using ni.animation.mesh;
using ni.serialization;
using ni.ui;
using ni.ui.controls;
using ni.ui.levelui;
using ni.utils.json;
using ni.utils.str;
using ni.utils.ui;

namespace rescueteam.ui
{
	public abstract class RescueTeamTaskWindowClass
	{
		private static RescueTeamTaskWindow windowInstance;

		public static RescueTeamTaskWindow getInstance()
		{
			if (windowInstance == null)
			{
				windowInstance = build();
			}
			return windowInstance;
		}

		private static RescueTeamTaskWindow build()
		{
			return AnimatorRegistry.createFromJson<RescueTeamTaskWindow>(ConfigConstants.BaseWindowName());
		}
    }
}
