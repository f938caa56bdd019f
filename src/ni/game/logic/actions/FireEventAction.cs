/*
 * Turns a configured event name and up to two parameters into one event on the game's event
 * router. The fields come from JSON. Once the conditions hold, process schedules a zero-delay job
 * that builds and fires the event, then calls complete at once without waiting for that job. The
 * switch maps each known event name to its event type, and a name that matches no case fires
 * nothing.
 */
using ni.ui.windows.notification;

using ni.game.gameresources.events;
using ni.game.logic.features;
using ni.utils.math;
using ni.utils.str;

using ni.serialization;
using App;
using App.Processing;
using Entity = Core.Entity;

namespace ni.game.logic.actions
{
	public class FireEventAction : ActionBase
	{
		private string myEvent;
		private Str myParameter1;
		private string myParameter2;

		/// <summary>
		/// The copy takes only myEvent, so both parameters keep their defaults in the new instance
		/// until loadFromJson fills them.
		/// </summary>
		public override ActionBase createInstance()
		{
			return new FireEventAction()
				{ myEvent = this.myEvent };
		}

		protected override void saveToJson(JsonSerializer actionJson)
		{
			base.saveToJson(actionJson);
			actionJson.addNotEmpty("event", myEvent);
			actionJson.addNotEmpty("parameter1", myParameter1);
			actionJson.addNotEmpty("parameter2", myParameter2);
		}

		public override void loadFromJson(JsonSerializer actionJson)
		{
			base.loadFromJson(actionJson);
			myEvent = actionJson.getString("event", "");
			myParameter1 = actionJson.getStr("parameter1");
			// parameter1 is kept as a Str, while parameter2 stays a plain string because it is
			// only ever parsed into a bool or an int below.
			myParameter2 = actionJson.getString("parameter2", "");
		}

		protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
		{
			GameContext.GetLogger(LogLevel.debug)
				?.Log("red", "Process FireEventAction, event = " + myEvent + ", myParameter1 = " + myParameter1 + ", myParameter2 = " + myParameter2 + ", feature:" + feature.getName());
			if (checkAllConditions(entity))
			{
				// The local function reads the fields and the captured entity when the job runs,
				// not when it is scheduled.
				GameContext.jobProcessor.Schedule(0, RunEventRoute, "FireEventAction");

				void RunEventRoute()
				{
					switch (myEvent)
					{
						case "ActionEvent":
							GameContext.eventRouter.fireEvent(new ActionEvent(myParameter1.String));
							break;
						case "BoosterEvent":
							// A parameter2 that parses as a bool picks the constructor with the
							// active flag. Anything else falls back to the one-argument
							// constructor, so the event is still fired.
							if (NIMathUtils.TryParse(myParameter2, out bool isActive))
							{
								GameContext.eventRouter.fireEvent(new BoosterEvent(myParameter1, isActive));
							}
							else
							{
								GameContext.eventRouter.fireEvent(new BoosterEvent(myParameter1));
							}

							break;
						case "BoosterAddEvent":
							// Unlike the booster case, a parameter2 that does not parse as an int
							// suppresses the event and only logs a warning.
							if (NIMathUtils.TryParse(myParameter2, out int count))
							{
								GameContext.eventRouter.fireEvent(new BoosterAddEvent(myParameter1, count));
							}
							else
							{
								GameContext.GetLogger(null)?.Log(
									"FireEventAction warning: can't parse parameter2 as int, BoosterAddEvent was not fired");
							}

							break;
						case "TriggerCompletedEvent":
							GameContext.eventRouter.fireEvent(new TriggerCompletedEvent(myParameter1));
							break;
						case "ProducedItemRemovedEvent":
							// These two events carry the acting entity instead of a parameter.
							GameContext.eventRouter.fireEvent(new ProducedItemRemovedEvent(entity));
							break;
						case "RestartItemProductionEvent":
							GameContext.eventRouter.fireEvent(new RestartItemProductionEvent(entity));
							break;
						case "AddNotificationIndicatorEvent":
							AddNotificationIndicatorEvent.fire(myParameter1);
							break;
					}
				}
			}

			complete();
			return true;
		}
	}
}
