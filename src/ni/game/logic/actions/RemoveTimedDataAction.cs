/*
 * Removes an entry of the user profile's timed data by the key loaded from JSON, once the
 * conditions hold. The entity is used only for the condition check and logging, and there is no
 * validity check on it here.
 */
using ni.game.logic.features;
using ni.utils;
using ni.utils.str;

using ni.serialization;
using App;
using App.Processing;
using Entity = Core.Entity;

namespace ni.game.logic.actions
{
	public class RemoveTimedDataAction : ActionBase
	{
		private Str myKey;

		public override ActionBase createInstance()
		{
			return new RemoveTimedDataAction();
		}

		protected override void saveToJson(JsonSerializer actionJson)
		{
			base.saveToJson(actionJson);
			actionJson.addNotEmpty("key", myKey);
		}

		public override void loadFromJson(JsonSerializer actionJson)
		{
			base.loadFromJson(actionJson);
			myKey = actionJson.getStr("key");
		}

		protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
		{
			GameContext.GetLogger(LogLevel.debug)?.Log("red",
				"Process RemoveTimedDataAction, entity: " + EntityUtils.getEntityNameForLog(entity) + ", key=" + myKey + ", feature:" + feature.getName());
			base.process(feature, entity, complete);
			if (checkAllConditions(entity))
			{
				// The removal is profile-wide and does not depend on which entity ran the action.
				GameContext.userProfile.RemoveTimedData(myKey);
			}

			complete();
			return true;
		}
	}
}
