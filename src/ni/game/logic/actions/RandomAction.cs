/*
 * Runs one child action chosen at random from a list loaded under the actions key, passing along
 * the same feature, entity and complete handler. Because the child then owns completion, process
 * returns false on that path. When the conditions fail, it completes itself and returns true.
 */
using ni.game.logic.features;
using ni.utils.math;

using ni.serialization;
using App;
using App.Processing;
using Collections;
using Entity = Core.Entity;

namespace ni.game.logic.actions
{
	public class RandomAction : ActionBase
	{
		private readonly ItemList<ActionBase> myActions = new ItemList<ActionBase>(8);

		public override ActionBase createInstance()
		{
			// The copy starts with an empty child list until loadFromJson fills it.
			return new RandomAction();
		}

		protected override void saveToJson(JsonSerializer actionJson)
		{
			base.saveToJson(actionJson);
			saveActionsToJson(actionJson, "actions", myActions);
		}

		public override void loadFromJson(JsonSerializer actionJson)
		{
			base.loadFromJson(actionJson);
			loadActionsFromJson(actionJson, "actions", myActions);
		}

		protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
		{
			GameContext.GetLogger(LogLevel.debug)?.Log("red", "Process RandomAction, feature:" + feature.getName());
			base.process(feature, entity, complete);
			if (checkAllConditions(entity))
			{
				// The index comes from randomNormal between 0 and the list size.
				var i = NIMathUtils.randomNormal(0, myActions.size());
				myActions.get(i)._sys_process(feature, entity, complete);
				return false;
			}

			complete();
			return true;
		}
	}
}
