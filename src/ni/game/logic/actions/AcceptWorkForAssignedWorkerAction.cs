/*
 * Hands the target entity's assigned worker a work order for this action's feature. It writes the
 * order's guid onto the worker's blackboard and adds a check mark to the unit work queue.
 */
using App;
using App.Processing;
using Components;
using Core;
using Spots;
using ni.utils;
using Entity = Core.Entity;

namespace ni.game.logic.actions
{
	public class AcceptWorkForAssignedWorkerAction : ActionBase
	{
		public override ActionBase createInstance()
		{
			return new AcceptWorkForAssignedWorkerAction();
		}

		/// <summary>
		/// Always calls complete exactly once and returns true, whether or not an order was issued.
		/// </summary>
		protected override bool process(features.FeatureBase feature, Entity entityToWorkOn, ActionHandler complete)
		{
			GameContext.GetLogger(LogLevel.debug)?.Log("red", "Process AcceptWorkForAssignedWorkerAction, entity: " +  EntityUtils.getEntityNameForLog(entityToWorkOn, true) + ", feature:" + feature.getName().String);
			base.process(feature, entityToWorkOn, complete);
			// An invalid entity ends the action at once, with no condition check and no order.
			if (!EntityUtils.isEntityValid(entityToWorkOn))
			{
				GameContext.GetLogger(LogLevel.debug)?.Log("red", "AcceptWorkForAssignedWorkerAction error : entity is null or dead or marked as destroyed, entity : " + EntityUtils.getEntityNameForLog(entityToWorkOn, true));
				complete();
				return true;
			}

			// checkAllConditions evaluates the JSON-loaded conditions against the target entity.
			// The feature must also report that its actions can run.
			if (checkAllConditions(entityToWorkOn) && feature.canDoActions(null))
			{
				Entity assignee = entityToWorkOn.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index).GetWorkerEntity();
				if (assignee != null && assignee.isAlive())
				{
					BlackboardComponent blackboard = assignee.getComponent<BlackboardComponent>(BlackboardComponent.index);
					// The feature is cast to ActorWorkFeature, so any other feature type throws
					// InvalidCastException here.
					workqueue.WorkOrder order = workqueue.WorkOrder.getWorkOrder((features.ActorWorkFeature)feature, entityToWorkOn);
					// The guid is stored as text under the internal job-request key, where the
					// worker's own logic can find the order.
					blackboard.SetString(SystemStrings.str_internalJobRequest, order.getGuid().ToString());

					workqueue.UnitWorkQueue.addCheckMark(order);
				}
			}

			complete();

			return true;
		}
	}
}
