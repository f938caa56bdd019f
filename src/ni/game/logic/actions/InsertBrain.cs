/*
 * Gives a unit a starting brain task loaded from JSON. When the task name is set, pathfinding is
 * reset, autostart is enabled and the task is handed to UnitsManager; completion is reported
 * either way.
 */
using ni.game.logic.features;
using ni.game.units;
using ni.algo.graph;
using ni.utils.str;

using ni.serialization;
using App.Processing;
using Components;
using Entity = Core.Entity;

namespace ni.game.logic.actions
{
	public class InsertBrain : ActionBase
	{
		private Str myStartBrainTask;

		protected override void saveToJson(JsonSerializer json)
		{
			base.saveToJson(json);
			json.addNotEmpty("startBrainTask", myStartBrainTask);
		}

		public override void loadFromJson(JsonSerializer json)
		{
			base.loadFromJson(json);
			myStartBrainTask = json.getStr("startBrainTask");
		}

		public override ActionBase createInstance()
		{
			// The copy does not carry myStartBrainTask, so a created instance skips the task
			// unless loadFromJson fills it.
			return new InsertBrain();
		}
		protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
		{
			base.process(feature, entity, complete);

			if (!Str.isNullOrEmpty(myStartBrainTask))
			{
				var unitBrain = entity.getComponent<PathFollowerComponent>(PathFollowerComponent.index);
				// The reset and autostart happen before the task is set, so the task is assigned
				// to a brain already in that state.
				unitBrain.SetFindingProcess(PathFindingProcess.None);
				unitBrain.EnableAutostart();
				UnitsManager.setTaskToBrain(entity, myStartBrainTask);
			}

			complete();
			return true;
		}
	}
}
