using ni.debug;

using ni.ui;

using ni.ui.windows.notification;

using ni.game;
using ni.game.console;
using ni.game.based;
using ni.game.components;
using ni.game.flow;
using ni.game.gameresources;
using ni.game.gameresources.events;
using ni.game.logic.features;
using ni.game.logic.workqueue;
using ni.game.units;
using ni.utils;
using ni.utils.math;
using ni.utils.attr;
using ni.math;
using ni.algo.graph;
using ni.utils.str;
using ni.utils.func;

using Entitas;
using UnityEngine;
using ni.game.locations;
using ni.game.system.achievements;
using ni.serialization;
using ni.algo;
using ni.algo.enums;
using ni.animation;
using ni.animation.mesh;
using ni.events;
using ni.utils.cls;
using ni.utils.pool;
using ni.utils.update;
using ni.line;
using NodeCanvas.BehaviourTrees;
using ni.game.logic.actions.pathFinding;
using ni.tween;
using ni.utils.color;
using ni.utils.gizmos;
using ni.utils.res;
using NodeState = ni.utils.func.NodeState;
using App.Processing;
using Components;
using Entity = Core.Entity;


namespace ni.game.logic.actions
{
	/// <summary>
	/// Starts a named brain task on a unit, or does nothing if no task name is configured.
	/// </summary>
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
			// The new instance has no start task until loadFromJson sets one.
			return new InsertBrain();
		}
		protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
		{
			base.process(feature, entity, complete);

			if (!Str.isNullOrEmpty(myStartBrainTask))
			{
				var unitBrain = entity.getComponent<PathFollowerComponent>(PathFollowerComponent.index);
				// The current pathfinding process is reset before the brain is re-enabled, so the
				// new task does not resume an old search.
				unitBrain.SetFindingProcess(PathFindingProcess.None);
				unitBrain.enableAutostartBrain();
				// The task is set only after autostart is enabled, and the entity must have
				// PathFollowerComponent.
				UnitsManager.setTaskToBrain(entity, myStartBrainTask);
			}

			complete();
			return true;
		}
	}
}
