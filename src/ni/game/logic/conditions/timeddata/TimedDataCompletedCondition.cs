/*
 * Checks whether the user profile's timed data under a key has expired. With "revert" set, the
 * result is negated, so a missing entry then passes.
 */
using App;
using ni.utils.str;

namespace ni.game.logic.conditions.timeddata
{
	public class TimedDataCompletedCondition : FeatureCondition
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
					return myRevert ? !check() : check();
				}).type = ConditionType.timedDataCompleted;
		}

		private bool check()
		{
			// Passes only when the entry exists and CheckExpired(false) reports it as expired; a
			// missing entry fails.
			return GameContext.userProfile.GetTimedData(myKey) != null && GameContext.userProfile.GetTimedData(myKey).CheckExpired(false);
		}
	}
}
