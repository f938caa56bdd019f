/*
 * Checks whether a fixed key exists on the blackboard of an entity chosen through an AI variable.
 * It returns configurable results, by default Success when the key exists and Failure when it does
 * not.
 */
using ni.utils.str;
using Spots;
using ni.ai.b3;

namespace ni.ai.b3.nodes
{
    public class ExistsVariableInBB : Node
    {
        private readonly AIVar mySrcEntity;
        private readonly Str myKeyBB;

        private readonly NodeResult myExists;
        private readonly NodeResult myNotExist;
        public ExistsVariableInBB(AIVar srcEntity, Str keyInBB, NodeResult exists = NodeResult.Success, NodeResult notExist = NodeResult.Failure) : base("ExistsVariableInBB")
        {
            mySrcEntity = srcEntity;
            myKeyBB = keyInBB;

            myExists = exists;
            myNotExist = notExist;
        }

        public override NodeResult doJob(Core.Entity entity, Thought thought, BlackboardComponent blackboard, NodeResult childResult = NodeResult.Running)
        {
            // The blackboard belongs to the resolved entity, not to the blackboard passed in by
            // the thought, so this node can inspect other entities.
            BlackboardComponent bbc = mySrcEntity.getEntity(entity).GetComponent<BlackboardComponent>(BlackboardComponent.index);
            if(!bbc.HasValue(myKeyBB))
            {
                return myNotExist;
            }
            return myExists;
        }
    }
}
