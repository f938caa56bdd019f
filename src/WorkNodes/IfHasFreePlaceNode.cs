/*
 * Confirms that the worker can settle at its target base. It succeeds at once when the target is
 * the current base, moves the worker into the target base when that base has a free place for its
 * role, and fails otherwise.
 */
using ni.game.logic;
using ni.ai.b3;
using Components;
using Core;
using Spots;
using Entity = Core.Entity;

namespace WorkNodes {
    public class IfHasFreePlaceNode : Node {
        public IfHasFreePlaceNode() : base("IfHasFreePlace") {
        }

        public override NodeResult doJob(Entity worker, Thought thought, BlackboardComponent blackboard,
            NodeResult result = NodeResult.Running) {
            UnitWorkComponent unitWorkController = worker.getComponent<UnitWorkComponent>(UnitWorkComponent.index);
            // Both CurrentBase and TargetBase must be set here, because each is dereferenced
            // without a null check.
            if (unitWorkController.CurrentBase.Equals(unitWorkController.TargetBase)) {
                return NodeResult.Success;
            }
            
            WorkerBase targetWorkerBase = unitWorkController.TargetBase.getComponent<WorkerBaseComponent>(WorkerBaseComponent.index).FindWorkerBase(unitWorkController.myRole);
            if (targetWorkerBase.hasFreePlace()) {
                WorkerBase currentWorkerBase = unitWorkController.CurrentBase.getComponent<WorkerBaseComponent>(WorkerBaseComponent.index).FindWorkerBase(unitWorkController.myRole);
                
                WorkerBaseComponent.MoveWorkerBetweenBases(worker, targetWorkerBase, currentWorkerBase);
                // CurrentBase is updated after the move, so a repeat run takes the first branch.
                unitWorkController.CurrentBase = unitWorkController.TargetBase;

                return NodeResult.Success;
            }
            
            return NodeResult.Failure;
        }
    }
}
