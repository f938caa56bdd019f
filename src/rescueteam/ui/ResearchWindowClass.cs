/*
 * Rebuilds the cached research window when the standard_completed_seen variable changes to 1 or
 * when the player changes. Any current instance is destroyed first, so getInstance then returns
 * the newly built window.
 */
using App;
using Events;
using ni.events;
using ni.ui;
using ni.ui.levelui;
using ni.utils.calc;
using ni.utils.math;
using ni.utils.str;

namespace  rescueteam.ui
{
	public abstract partial class ResearchWindowClass
	{
		public new static readonly Str str_varname = Str.create("standard_completed_seen");
		
		private static void setupSelfDestructListeners()
		{
			GameContext.logicManager.getVariable (str_varname).addValueListener((calcVar, oldValue, newValue) =>
			{
				// Changes to any value other than 1 leave the current window in place.
				if (TypeConvert.asInt(newValue) == 1)
				{
					if (myWindowInstance != null)
					{
						myWindowInstance.destroy ();
					}
					
					myWindowInstance = build ();
				}
			});
			
			GameContext.eventRouter.registerListener <PlayerChangedEvent>(evt =>
			{
				if (myWindowInstance != null)
				{
					myWindowInstance.destroy ();
				}
				
				myWindowInstance = build ();
			});
		}
	}
}
