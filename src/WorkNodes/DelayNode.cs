/*
 * Rate-limits a step per worker role: across all workers of one role, at most one run succeeds per
 * quarter second of gameplay real time, and the other runs return Running.
 */
using ni.utils.str;
using ni.ai.b3;
using App;
using Collections;
using Components;
using Core;
using Spots;
using Entity = Core.Entity;

namespace WorkNodes {
public class DelayNode : Node {
    /// <summary>
    /// The map is static, so every DelayNode instance shares the last success time for each role.
    /// </summary>
    private static readonly HashMap<Str, float> myLastWorker = new HashMap<Str, float>(true, "DelayNode.myLastWorker");

    public DelayNode() : base(nameof(DelayNode)) {
    }
    
    public override NodeResult doJob(Entity worker, Thought thought, BlackboardComponent blackboard, NodeResult result = NodeResult.Running) {
        Str role = worker.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index).GetGameObjectDescriptor().getRole();
        float time = TimeManager.RealtimeSinceStartupForGameplay;

        float lastTime = myLastWorker[role];
        // The gap must be strictly greater than 0.25. With a last success at 10.0, a call at 10.2
        // returns Running, and a call at 10.3 succeeds and stores 10.3.
        if (time - lastTime > 0.25f) {
            myLastWorker.Put(role, time);
            return NodeResult.Success;
        }
        return NodeResult.Running;
    }
}
}
