/*
 * Destroys the entity held in a configured variable, resolved against the worker, with no destroy
 * animation, and always reports Success.
 */
using ni.utils;
using ni.ai.b3;
using ni.game.logic.actions;
using Core;
using Spots;

namespace WorkNodes {
public class DestroyEntityNode : Node {
    private readonly AIVar myEntity;

    public DestroyEntityNode(AIVar entity) : base("DestroyEntity") {
        this.myEntity = entity;
    }

    public override NodeResult doJob(Entity worker, Thought thought, BlackboardComponent blackboard, NodeResult result = NodeResult.Running) {
        EntityUtils.destroyGameplayEntity(myEntity.getEntity(worker), DestroyAnimation.none);
        return NodeResult.Success;
    }
}
}
