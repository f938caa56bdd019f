/*
 * Resets the entity's PathFollowerComponent and reports Success on the same tick, keeping no state
 * of its own.
 */
using Components;
using Core;
using ni.game.logic;
using ni.utils.log;
using Spots;
namespace ni.ai.b3.nodes {
    public class ResetPathFollowComponent : Node {
        public ResetPathFollowComponent() : base("ResetPathFollowComponent") {
        }

        public override NodeResult doJob(Entity entity, Thought thought, BlackboardComponent blackboard, NodeResult childResult = NodeResult.Running) {
            entity.getComponent<PathFollowerComponent>(PathFollowerComponent.index).Reset();
            return NodeResult.Success;
        }
    }
}
