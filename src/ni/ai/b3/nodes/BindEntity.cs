using App;
using ni.utils.str;
using Spots;
using ni.ai.b3;

namespace ni.ai.b3.nodes
{
    /// <summary>
    /// Hands an entity taken from an AI variable to the game object descriptor manager, together
    /// with an optional target signature, and succeeds at once.
    /// </summary>
    public class BindEntity : Node
    {
        private readonly AIVar mySrcEntity;
        private readonly Str myTargetSignature;
        public BindEntity(AIVar maEntity, Str targetSignature = null) : base("BindEntity")
        {
            mySrcEntity = maEntity;
            myTargetSignature = targetSignature;
        }

        public override NodeResult doJob(Core.Entity entity, Thought thought, BlackboardComponent blackboard, NodeResult childResult = NodeResult.Running)
        {
            Core.Entity res = mySrcEntity.getEntity(entity);
            // myTargetSignature is null when the constructor was given none, and it is passed
            // through unchanged.
            GameContext.gameObjectDescriptorManager.bindEntity(res, myTargetSignature);
            return NodeResult.Success;
        }
    }
}
