/*
 * Behaviour-tree node that switches the worker's mesh animator on or off to match the flag fixed
 * at construction, and always succeeds; the worker needs a MeshAnimatorComponent.
 */
using ni.animation.mesh;
using ni.ai.b3;
using Components;
using Spots;

namespace Core {
public class HideWorkerNode : Node {
    private readonly bool isActive;

    public HideWorkerNode(bool isActive) : base("HideWorker") {
        this.isActive = isActive;
    }

    public override NodeResult doJob(Entity worker, Thought thought, BlackboardComponent blackboard, NodeResult result = NodeResult.Running) {
        MeshAnimatorComponent mac = worker.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index);
        MeshAnimator animator = mac.GetMeshAnimator();
        animator.setActive(isActive);
        return NodeResult.Success;
    }
}
}
