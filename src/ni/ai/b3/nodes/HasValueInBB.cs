using ni.utils.str;
using Spots;
using ni.ai.b3;

namespace ni.ai.b3.nodes
{
    /// <summary>
    /// Checks the thought's own blackboard for a key read at run time from an AI variable. It
    /// returns configurable results, by default Success if the key is found and Failure if not.
    /// </summary>
    public class HasValueInBB : Node
    {
        private readonly AIVar myVar;

        private readonly NodeResult myExists;
        private readonly NodeResult myNotExist;
        public HasValueInBB(AIVar variable, NodeResult exists = NodeResult.Success, NodeResult notExist = NodeResult.Failure) : base("HasValueInBB")
        {
            myVar = variable;

            myExists = exists;
            myNotExist = notExist;
        }

        public override NodeResult doJob(Core.Entity entity, Thought thought, BlackboardComponent blackboard, NodeResult childResult = NodeResult.Running)
        {
            // The variable must hold a Str key, because the value is cast directly. This lets the
            // key change between ticks.
            Str keyInBB = (Str)myVar.getValue(entity);
            if(blackboard.HasValue(keyInBB))
            {
                return myExists;
            }
            return myNotExist;
        }
    }
}
