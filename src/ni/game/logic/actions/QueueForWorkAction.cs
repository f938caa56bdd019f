/*
 * Toggles a work request on an entity. If a job for the entity is already queued, it is cancelled.
 * Otherwise a WorkOrder is built and the first actor role of the ActorWorkFeature decides what
 * happens. Roles whose descriptor ignores spots are queued whenever the feature can act. Other
 * roles are queued only when a path exists from their worker base; when it does not, or the base
 * is missing, a static PathFindingJob draws the impassable path instead. complete is always called
 * before returning true.
 */
using ni.ui;

using ni.game.based;
using ni.game.logic.features;
using ni.game.logic.workqueue;
using ni.utils;
using ni.algo.graph;
using ni.utils.str;

using UnityEngine;
using ni.serialization;
using App;
using App.Processing;
using Components;
using Spots;
using Entity = Core.Entity;

namespace ni.game.logic.actions
{
	public class QueueForWorkAction : ActionBase
	{
		/// <summary>
		/// Read only by setRBClickListener, where true stops the right-click cancel from being set.
		/// </summary>
		private bool myBlockCancel;

		public override ActionBase createInstance()
		{
			return new QueueForWorkAction();
		}

		protected override void saveToJson(JsonSerializer actionJson)
		{
			base.saveToJson(actionJson);
			actionJson.add("blockCancel", myBlockCancel);
		}

		public override void loadFromJson(JsonSerializer actionJson)
		{
			base.loadFromJson(actionJson);
			myBlockCancel = actionJson.getBool("blockCancel");
		}

		protected override bool process(FeatureBase feature, Entity entityToWorkOn, ActionHandler complete)
		{
			GameContext.GetLogger(LogLevel.debug)?.Log("red",
				"Process QueueForWorkAction, entity: " + EntityUtils.getEntityNameForLog(entityToWorkOn) + ", feature:" +
				feature.getName());
			base.process(feature, entityToWorkOn, complete);
			if (EntityUtils.isEntityValid(entityToWorkOn) == false)
			{
				GameContext.GetLogger(LogLevel.debug)?.Log("red", "QueueForWorkAction error : entity is null or dead or marked as destroyed, " +
					"entity : " + EntityUtils.getEntityNameForLog(entityToWorkOn));
				complete();
				return true;
			}

			// A second run on the same entity cancels the queued job instead of adding another.
			if (UnitWorkQueue.isJobAdded(entityToWorkOn))
			{
				UnitWorkQueue.tryCancelWorkOnItem(entityToWorkOn);
			}
			else
			{
				
				if (checkAllConditions(entityToWorkOn))
				{
					// The cast requires the feature to be an ActorWorkFeature.
					var actorWorkFeature = (ActorWorkFeature)feature;
					var workOrder = WorkOrder.getWorkOrder(actorWorkFeature, entityToWorkOn);
					var descriptor = entityToWorkOn.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index).GetGameObjectDescriptor();
					var actorRoles = actorWorkFeature.getActorRoles();
					// Only the first actor role is used for the descriptor, the threshold and the
					// worker base lookup.
					if (actorRoles.Count > 0)
					{
						var bindingKey = GameContext.gameObjectDescriptorManager.getDescriptor(actorRoles[0]);
						if (bindingKey != null && bindingKey.isIgnoreSpots())
						{
							// Such roles skip the path check entirely; only canDoActions decides.
							if (feature.canDoActions(null))
							{
								tryAddToQueue(workOrder, descriptor);
							}

							complete();
							return true;
						}

						var threshold = SpotManager.getUnitThreshold(actorRoles[0]);

						Vector2 actorDot = DotsComponent.GetDotPosition(entityToWorkOn, null);
						
						var workerEntity = WorkerBaseComponent.GetWorkerBaseEntity(actorRoles[0]);
						
						// With no worker base for the role, the generic worker base's spawn dot is
						// used only to draw the impassable path. Nothing is queued.
						if (workerEntity == null)
						{
							var workerSubjectEntity = WorkerBaseComponent.GetWorkerBaseEntity(SystemStrings.str_worker);
							if (workerSubjectEntity != null)
							{
								var workerSubjDot = (Vector2)DotsComponent.GetDotPosition(workerSubjectEntity, WorkerBaseFeature
									.getWorkerBaseFeature(SystemStrings.str_worker).getSpawnDotRaw());
								showimpassablePath.showImpassablePath(workerSubjectEntity, workOrder, workerSubjectEntity, entityToWorkOn, workerSubjDot, actorDot,
									threshold);
							}

							complete();
							return true;
						}

						var from = (Vector2)DotsComponent.GetDotPosition(workerEntity, WorkerBaseFeature.getWorkerBaseFeature(actorRoles[0])
							.getSpawnDotRaw());
						bool canAct = feature.canDoActions(null);
						// The path is checked from the worker base entity, while the drawn line
						// starts at its spawn dot in from.
						bool pathExists = PathFinderServer.isPathExist(workerEntity, entityToWorkOn, threshold);
						
						GameContext.GetLogger(LogLevel.debug)?.Log("red", 
							"QueueForWorkAction условия запуска: canDoActions=" + canAct + " ,hasFreePath=" + pathExists);
						
						// Both conditions are needed; failing either one draws the impassable path
						// instead.
						if (canAct && pathExists)
						{
							tryAddToQueue(workOrder, descriptor);
						}
						else
						{
							showimpassablePath.showImpassablePath(workerEntity, workOrder, workerEntity, entityToWorkOn, from, actorDot,
								threshold);
						}
					}
					else
					{
						GameContext.GetLogger(LogLevel.debug)?.Log("QueueForWorkAction, actorRoles.Count = 0");
					}
				}
			}

			complete();
			return true;
		}

		private void tryAddToQueue(WorkOrder workOrder, GameObjectDescriptor gameObjectDescriptor)
		{
			// A logic variable named after the binding key plus the queue postfix goes up by one
			// on each call. For example, key "lumber" increments the variable for "lumber"
			// followed by the postfix.
			UnitWorkQueue.tryAddToQueue(workOrder);
			var actorRole = Str.create(gameObjectDescriptor.getBindingKey().String + SystemStrings.str_QueueForWorkPostfix.String);
			GameContext.logicManager.getVariable(actorRole).inc(1);
		}

		private void setRBClickListener(Entity entityToWorkOn)
		{
			if (myBlockCancel == false)
			{
				var meshAnimator = entityToWorkOn.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator();
				// The listener cancels the work and then clears itself, so one right click cancels
				// only once.
				meshAnimator.setBubbleListener(EventDispatcher._rightClickEvent, evt =>
				{
					UnitWorkQueue.tryCancelWorkOnItem(entityToWorkOn);
					meshAnimator.clearBubbleListeners(EventDispatcher._rightClickEvent);
				});
			}
		}
		
		/// <summary>
		/// для отрисовки линии непроходимого пути
		/// </summary>
		private static readonly PathFindingJob showimpassablePath = new PathFindingJob();
	}
}
