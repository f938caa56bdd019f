/*
 * A decorator that runs an optional child to completion and then always reports Success. Without a
 * child it succeeds at once.
 */
using Spots;
using ni.ai.b3;

namespace ni.ai.b3.nodes
{
    public class AlwaysSuccess : Node
    {
        private readonly Node myContent;
        public AlwaysSuccess(Node node = null) : base("AlwaysSuccess")
        {
            myContent = node;
        }

        public override NodeResult doJob(Core.Entity entity, Thought thought, BlackboardComponent blackboard, NodeResult childResult = NodeResult.Running)
        {
            if (myContent != null)
            {
                // A Running child leaves its entry on the stack. Once think resumes it, the
                // child's result is passed up without being turned into Success.
                thought.pushStackEntry(myContent, 0);
                childResult = myContent.doJob(entity, thought, blackboard);
                if (childResult == NodeResult.Running)
                {
                    return NodeResult.Running;
                }
                thought.popStackEntry(myContent);
            }
            return NodeResult.Success;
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
