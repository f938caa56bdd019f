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
using Entity = Core.Entity;


namespace ni.game.logic.actions
{
	/// <summary>
	/// Sets or clears the pause that level logic holds on gameplay. The flag is fixed at
	/// construction and has no JSON fields.
	/// </summary>
	public class PauseGameplayAction : ActionBase
	{
		private readonly bool pauseGameplay;

		public PauseGameplayAction(bool pauseGameplay)
		{
			this.pauseGameplay = pauseGameplay;
		}

		public override ActionBase createInstance()
		{
			return new PauseGameplayAction(pauseGameplay);
		}

		protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
		{
			GameContext.GetLogger(LogLevel.debug)?.Log("red",
				"Process PauseGameplayAction action, pauseGameplay = " + pauseGameplay + ", feature:" + feature.getName());
			// Only the level-logic pause is changed here; other pause sources are left alone.
			TimeManager.SetPauseByLevelLogic(pauseGameplay);
			complete();
			return true;
		}
	}
}
