/*
 * Succeeds when the role on the entity's game object descriptor equals the configured role, and
 * fails otherwise.
 */
using Components;
using ni.utils.str;
using Spots;
using ni.ai.b3;

namespace ni.ai.b3.nodes
{
    public class CheckRole : Node
    {
        private readonly Str myRole;
        public CheckRole(Str role) : base("CheckRole")
        {
            myRole = role;
        }

        public override NodeResult doJob(Core.Entity entity, Thought thought, BlackboardComponent blackboard, NodeResult childResult = NodeResult.Running)
        {
            var target = entity.GetComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index).GetGameObjectDescriptor();
            // The descriptor's role is read on every call, so a role change shows up on the next
            // tick.
            if( target.getRole() == myRole )
            {
                return NodeResult.Success;
            }
            return NodeResult.Failure;
        }
    }
}
