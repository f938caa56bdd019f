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
using App;
using App.Processing;
using Collections;
using Entity = Core.Entity;


namespace ni.game.logic.actions
{
	/// <summary>
	/// Runs one action chosen at random from the loaded list, passing the same completion handler
	/// along.
	/// </summary>
	public class RandomAction : ActionBase
	{
		private readonly ItemList<ActionBase> myActions = new ItemList<ActionBase>(8);

		public override ActionBase createInstance()
		{
			// The new instance has an empty action list until loadFromJson fills it.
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
				// An index is drawn from 0 to the list size. The list must not be empty when the
				// conditions pass.
				var i = NIMathUtils.randomNormal(0, myActions.size());
				myActions.get(i)._sys_process(feature, entity, complete);
				// Returns false because the chosen action calls complete.
				return false;
			}

			complete();
			return true;
		}
	}
}
