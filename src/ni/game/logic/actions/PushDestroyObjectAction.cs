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
using Components;
using Spots;
using Entity = Core.Entity;


namespace ni.game.logic.actions
{
	/// <summary>
	/// Returns an entity created by PopCreateObjectAction to the mesh animator pool, after
	/// unbinding its descriptor and removing its name data.
	/// </summary>
	public class PushDestroyObjectAction : ActionBase
	{
		public override ActionBase createInstance()
		{
			return new PushDestroyObjectAction();
		}

		protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
		{
			GameContext.GetLogger(LogLevel.debug)
				?.Log("red", "Process PushDestroyObjectAction, entity: " + EntityUtils.getEntityNameForLog(entity));
			base.process(feature, entity, complete);
			if (EntityUtils.isEntityValid(entity) == false)
			{
				GameContext.GetLogger(LogLevel.debug)?.Log("red",
					"PushDestroyObjectAction error : entity is null or dead or marked as destroyed, " +
					"entity : " + EntityUtils.getEntityNameForLog(entity));
				complete();
				return true;
			}

			if (checkAllConditions(entity))
			{
				var gameObjDescr = entity.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
				if (gameObjDescr != null && gameObjDescr.GetGameObjectDescriptor() != null)
				{
					// The entity is unbound before its components are removed, while the
					// descriptor is still reachable.
					gameObjDescr.GetGameObjectDescriptor().unbind(entity);
				}

				// The animator reference is captured before components are removed; the pool later
				// needs its name as a key.
				var skinParts = entity.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index);
				entity.removeComponent(typeof(BlackboardComponent));
				entity.removeComponent(typeof(GameObjectDescriptorComponent));
				entity.getComponent<BlackboardComponent>(BlackboardComponent.index).Destroy();
				MeshAnimatorPool.pushMeshAnimator(skinParts.GetMeshAnimator().getName(), skinParts.GetMeshAnimator());
			}

			complete();
			return true;
		}
	}
}
