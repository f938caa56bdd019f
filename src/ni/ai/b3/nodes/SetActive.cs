/*
 * Activates or deactivates the base object behind the entity's transform, according to the flag
 * given at construction, and succeeds on the same tick.
 */
using Components;
using Core;
using ni.game.logic;
using ni.utils.log;
using Spots;
namespace ni.ai.b3.nodes {
    public class SetActive : Node {
        private readonly bool myIsActive;

        public SetActive(bool isActive) : base("SetActive") {
            myIsActive = isActive;
        }

        public override NodeResult doJob(Entity entity, Thought thought, BlackboardComponent blackboard, NodeResult childResult = NodeResult.Running) {
            entity.getComponent<EntityTransform>(EntityTransform.index).GetBaseObject().setActive(myIsActive);
            return NodeResult.Success;
        }
    }
}
