/*
 * Fires a TriggerCompletedEvent that carries an event name and a message, both loaded from JSON.
 * process runs the base step first. If the conditions hold, it schedules a zero-delay job that
 * fires the event, and it calls complete straight away, so completion does not wait for the event.
 */
using ni.game.logic.features;
using ni.utils.str;

using ni.serialization;
using App;
using App.Processing;
using Entity = Core.Entity;

namespace ni.game.logic.actions
{
	/// <summary>
	/// Фаерит событие TriggerCompletedEvent
	/// </summary>
	public class FireTriggerEventAction : ActionBase
	{
		private Str myEvent;
		private Str myMessage;

		public override ActionBase createInstance()
		{
			// Unlike FireEventAction, the copy keeps both the event name and the message.
			return new FireTriggerEventAction()
				{ myEvent = this.myEvent, myMessage = this.myMessage };
		}

		protected override void saveToJson(JsonSerializer actionJson)
		{
			base.saveToJson(actionJson);
			actionJson.addNotEmpty("event", myEvent);
			actionJson.addNotEmpty("message", myMessage);
		}

		public override void loadFromJson(JsonSerializer actionJson)
		{
			base.loadFromJson(actionJson);
			myEvent = actionJson.getStr("event");
			myMessage = actionJson.getStr("message");
		}

		protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
		{
			GameContext.GetLogger(LogLevel.debug)
				?.Log("red", "Process FireTriggerEventAction, event = " + myEvent + ", message = " + myMessage + ", feature:" + feature.getName());
			base.process(feature, entity, complete);
			if (checkAllConditions(entity))
			{
				GameContext.jobProcessor.Schedule(0, on_complete, "FireTriggerEventAction");

				void on_complete()
				{
					// The Str fields are read when the job runs.
					GameContext.eventRouter.fireEvent(new TriggerCompletedEvent(myEvent, myMessage));
				}
			}

			complete();
			return true;
		}
	}
}
