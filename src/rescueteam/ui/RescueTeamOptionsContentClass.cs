/*
 * Lazily builds the settings content from its JSON definition and caches it, so getInstance
 * returns the same object every time.
 */
using ni.animation;
using ni.utils.str;

namespace rescueteam.ui
{
	public abstract class RescueTeamOptionsContentClass : RescueTeamOptionsContent
	{
		private static readonly Str str_contentName = Str.create("pausewindow.settings.content");

		private static RescueTeamOptionsContent windowInstance;

		public static RescueTeamOptionsContent getInstance()
		{
			if (windowInstance == null)
			{
				windowInstance = build();
			}
			return windowInstance;
		}

		private static RescueTeamOptionsContent build()
		{
			return AnimatorRegistry.createFromJson<RescueTeamOptionsContent>(str_contentName);
		}
	}
}
