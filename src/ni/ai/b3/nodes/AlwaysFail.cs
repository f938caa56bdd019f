/*
 * A decorator that runs an optional child to completion and then always reports Failure. Without a
 * child it fails at once.
 */
using Spots;
using ni.ai.b3;

namespace ni.ai.b3.nodes
{
    public class AlwaysFail : Node
    {
        private readonly Node myContent;
        public AlwaysFail(Node node = null) : base("AlwaysFail")
        {
            myContent = node;
        }

        public override NodeResult doJob(Core.Entity entity, Thought thought, BlackboardComponent blackboard, NodeResult childResult = NodeResult.Running)
        {
            if (myContent != null)
            {
                // The child gets its own stack entry. If it returns Running, that entry stays for
                // think to resume, and think then pops this decorator with the child's real
                // result.
                thought.pushStackEntry(myContent, 0);
                childResult = myContent.doJob(entity, thought, blackboard);
                if (childResult == NodeResult.Running)
                {
                    return NodeResult.Running;
                }
                thought.popStackEntry(myContent);
            }
            return NodeResult.Failure;
        }

        /// <summary>
        /// Gives unSerialize the single child for any context id.
        /// </summary>
        public override Node getChildByContextId(Thought thought, int contextId)
        {
            return myContent;
        }
    }
}
