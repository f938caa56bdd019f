/*
 * Checks whether the user profile holds timed data under a key. With "revert" set, the condition
 * instead passes when no entry exists.
 */
using App;
using ni.utils.str;


namespace ni.game.logic.conditions.timeddata
{
	public class TimedDataExistsCondition : FeatureCondition
	{
		private Str myKey;
		private bool myRevert;

		public override void loadFromJson(serialization.JsonSerializer conditionJson)
		{
			base.loadFromJson(conditionJson);

			myKey = conditionJson.getStr("key");
			myRevert = conditionJson.getBool("revert", false);
		}

		public override void createCondition(Core.Entity entity, ConditionBlock conditionBlock, features.FeatureBase feature)
		{
			new Condition(conditionBlock,
				() =>
				{
					// Only presence is tested here; whether the entry has expired plays no part.
					return myRevert ? GameContext.userProfile.GetTimedData(myKey) == null : GameContext.userProfile.GetTimedData(myKey) != null;
				}).type = ConditionType.timedDataExists;
		}
	}
}
