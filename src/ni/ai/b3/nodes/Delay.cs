using App;
using ni.utils.math;
using Spots;
using ni.ai.b3;

namespace ni.ai.b3.nodes
{
    /// <summary>
    /// Waits a number of milliseconds from an AI variable, measured in real time since startup, and
    /// returns Running until the deadline passes. An optional node is checked first on each call,
    /// and its success ends the wait early.
    /// </summary>
    public class Delay : Node
    {
        private readonly AIVar myDelay;
        private readonly Node myNode;
        public Delay(AIVar millisecs, Node tillSuccess = null) : base("Delay")
        {
            myDelay = millisecs;
            myNode = tillSuccess;
        }

        public override NodeResult doJob(Core.Entity entity, Thought thought, BlackboardComponent blackboard, NodeResult childResult = NodeResult.Running)
        {
            if(myNode != null)
            {
                // The optional node runs without its own stack entry and gets the incoming
                // childResult. Any result other than Success lets the timer continue.
                var tillSuccess = myNode.doJob(entity, thought, blackboard, childResult);
                if(tillSuccess == NodeResult.Success)
                {
                    return NodeResult.Success;
                }
            }

            Thought.StackEntry current = thought.getCurrentNode();
            // A Float of 0 in the node's entry marks the first call. The deadline is then computed
            // once and kept there. For example, a delay of 1500 gives 1.5 seconds, and the
            // deadline is the current time plus 1.5.
            if( current.Float == 0 )
            {
                float delay = TypeConvert.asFloat(myDelay.getValue(entity));
                delay /= 1000;
                current.Float = TimeManager.GetRealtimeSinceStartup(true) + delay;
            }
            if( TimeManager.GetRealtimeSinceStartup(true) < current.Float )
            {
                return NodeResult.Running;
            }
            return NodeResult.Success;
        }
    }
}
