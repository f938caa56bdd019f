/*
 * Succeeds when the worker's current work order records, for the worker's role, the result this
 * node was built with. It fails when there is no order or the result differs.
 */
using ni.utils.str;
using ni.ai.b3;
using ni.game.logic.workqueue;
using Components;
using Core;
using Spots;

namespace WorkNodes {
public class IsWorkResultNode : Node {
    private readonly Str myWorkResult;

    public IsWorkResultNode(Str workResult) : base("IsWorkResult") {
        this.myWorkResult = workResult;
    }

    public override NodeResult doJob(Entity worker, Thought thought, BlackboardComponent blackboard, NodeResult result = NodeResult.Running) {
        UnitWorkComponent uwc =
            worker.getComponent<UnitWorkComponent>(UnitWorkComponent.index);
        // The role comes from the worker's descriptor, not from the work component's myRole.
        Str myRole = worker.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index).GetGameObjectDescriptor().getRole();
        WorkOrder workOrder = uwc.GetWorkOrder();
        if (workOrder != null) {
            if (workOrder.ActorWorkFeature.getActorData(myRole).myResult == myWorkResult) {
                return NodeResult.Success;
            }
        }

        return NodeResult.Failure;
    }
}
}
