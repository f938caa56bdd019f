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
	/// Deletes one key from the user profile when the conditions pass.
	/// </summary>
	public class RemoveTimedDataAction : ActionBase
	{
		private Str myKey;

		public override ActionBase createInstance()
		{
			// The key is not copied, so a new instance needs loadFromJson before use.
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
				// The key is removed without any entity check, so the entity matters only to the
				// conditions.
				GameContext.userProfile.remove(myKey);
			}

			complete();
			return true;
		}
	}
}
