/*
 * Starts a worker on its current work order. It picks a run animation, points the path follower at
 * the order's target, and chooses whether to stop at the target or at a distance from it. Without
 * an order it returns the configured fail result, Running by default, so the tree keeps waiting
 * for an order.
 */
using ni.utils.math;
using ni.utils.str;
using ni.game.logic;
using ni.game.logic.features;
using ni.game.logic.workqueue;
using ni.animation.mesh;
using ni.ai.b3;
using Components;
using Core;
using Spots;
using Entity = Core.Entity;

namespace WorkNodes {
    public class GetWorkNode : Node {
        private readonly NodeResult _failResult;

        public GetWorkNode(NodeResult failResult = NodeResult.Running) : base("GetWork") {
            _failResult = failResult;
        }

        
        public override NodeResult doJob(Entity worker, Thought thought, BlackboardComponent blackboard, NodeResult result = NodeResult.Running) {
            UnitWorkComponent uwc = worker.getComponent<UnitWorkComponent>(UnitWorkComponent.index);
            WorkOrder workOrder = uwc.GetWorkOrder();
            Str myRole = uwc.myRole;
            if (workOrder != null) {
                var meshBuilder = worker.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index);
                MeshAnimator smc = meshBuilder.GetMeshAnimator();
                ActorWorkFeature awc = workOrder.ActorWorkFeature;
                // Uses the role's run sequence from the work feature when one is set, otherwise
                // the default run sequence.
                if (Str.isNullOrEmpty(awc.getActorData(myRole).myActorRunSequence)) {
                    smc.setSequence(SystemStrings.str_run0, SequenceSwitchType.Normal);
                }
                else {
                    smc.setSequence(awc.getActorData(myRole).myActorRunSequence, SequenceSwitchType.Normal);
                }

                PathFollowerComponent pfc = worker.getComponent<PathFollowerComponent>(PathFollowerComponent.index);
                // Set last target. You need always add it on Start
                Entity target = workOrder.TargetEntity;
                pfc.StartPathTo(target);

                // The stop mode follows this priority: a workAtDistance value on the blackboard,
                // then a workAtPlace flag, then the feature's do-at-distance setting, otherwise
                // the exact target. For example, a workAtDistance of 2 wins even when the feature
                // sets its own distance.
                object workAtDistance = blackboard.GetObject(Str.create("workAtDistance"));
                if (workAtDistance != null) {
                    pfc.SetTargetAtDistance(target, TypeConvert.asFloat(workAtDistance));
                }
                else if (blackboard.HasValue(Str.create("workAtPlace"))) {
                    pfc.SetTarget(target);
                }
                else if( awc.isDoActionsAtDistance()) {
                    pfc.SetTargetAtDistance(target, awc.getDistanceToWork());
                }
                else {
                    pfc.SetTarget(target);
                }
                // The exact-path hint is removed on every successful start.
                blackboard.RemoveValue(Str.create("pathFinding.useExactPath"));
                
                return NodeResult.Success;
            }

            return _failResult;
        }
    }
}
