/*
 * Keeps each worker in Running until the order's count of workers at the workplace, raised by
 * WorkerArrivedToWork, equals the feature's total actors count. Then the worker moves on. A
 * missing order or a dead target ends the wait with Success, and a dead target is also logged as
 * an error.
 */
using UnityEngine;
using ni.ai.b3;
using ni.game.logic;
using ni.game.logic.features;
using ni.game.logic.workqueue;
using Components;
using Core;
using Spots;

namespace WorkNodes
{
    public class WorkerWaitAllWorkersToWork : Node
    {
        public WorkerWaitAllWorkersToWork() : base("WorkerWaitAllWorkersToWork")
        {
        }

        public override NodeResult doJob(Entity entity, Thought thought, BlackboardComponent blackboard, NodeResult previousResult = NodeResult.Running) 
        {
            UnitWorkComponent uwc = entity.getComponent<UnitWorkComponent>(UnitWorkComponent.index);
            WorkOrder workOrder = uwc.GetWorkOrder();
            if (workOrder == null)
            {
                return NodeResult.Success;
            }

            Entity targetEntity = workOrder.TargetEntity;
            if (!targetEntity.isAlive())
            {
                Debug.LogError((object)"itemWorkOn not alive");
                return NodeResult.Success;
            }

            ActorWorkFeature actorWorkFeature = workOrder.ActorWorkFeature;
            
            // Compared with !=, so only an exact match ends the wait.
            return workOrder.myWorkersAtWorkPlace != actorWorkFeature.getTotalActorsCount() ? 
                NodeResult.Running : NodeResult.Success;
        }
    }
}
