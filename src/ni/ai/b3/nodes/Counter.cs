/*
 * Stays Running for myCount calls and then succeeds. The running count is kept in the node's stack
 * entry, which survives between ticks while the node is Running.
 */
using Spots;
using ni.ai.b3;

namespace ni.ai.b3.nodes
{
    public class Counter : Node
    {
        private readonly int myCount;
        public Counter(int count) : base("Counter")
        {
            myCount = count;
        }

        public override NodeResult doJob(Core.Entity entity, Thought thought, BlackboardComponent blackboard, NodeResult childResult = NodeResult.Running)
        {
            Thought.StackEntry current = thought.getCurrentNode();
            // For example, with myCount 3 the calls see Int 0, 1 and 2 and return Running, and the
            // fourth call sees 3 and returns Success.
            if(current.Int < myCount)
            {
                current.Int += 1;
                return NodeResult.Running;
            }
            return NodeResult.Success;
        }
    }
}
