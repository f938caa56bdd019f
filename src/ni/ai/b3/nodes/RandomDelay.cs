/*
 * Waits a random time around a base delay, or ends early once an optional child node reports
 * Success. The deadline is kept in the stack entry's Float, where zero means it has not been set.
 */
using App;
using Core;
using ni.game.logic;
using ni.utils.log;
using ni.utils.math;
using Spots;
using Entity = Core.Entity;

namespace ni.ai.b3.nodes {
    public class RandomDelay : Node {
        private int myDelay;
        private int myDiff;
        private Node myNode;

        /// <summary>
        /// millisecs is the centre and diff the spread. For example, 1000 and 200 draw from
        /// randomNormal(800, 1200), and the result is converted to seconds.
        /// </summary>
        public RandomDelay(int millisecs,int diff,Node tillSuccess = null) : base("Delay") {
            myDelay = millisecs;
            myDiff = diff;
            myNode = tillSuccess;
        }

        public override NodeResult doJob(Entity entity, Thought thought, BlackboardComponent blackboard, NodeResult childResult = NodeResult.Running) {
            // The child is checked before the deadline on every tick, including the first one.
            if (myNode != null && myNode.doJob(entity, thought, blackboard, childResult) == NodeResult.Success) {
                return NodeResult.Success;
            }
            var stackEntry = thought.getCurrentNode();
            if (0 == stackEntry.Float) {
                var randomDelay = NIMathUtils.randomNormal(myDelay - myDiff,
                    myDelay + myDiff) / 1000.0f;
                
                stackEntry.Float = TimeManager.GetRealtimeSinceStartup(true) + randomDelay;
            }

            if (TimeManager.GetRealtimeSinceStartup(true) < stackEntry.Float){
                return NodeResult.Running;
            }
            return NodeResult.Success;
        }
    }
}
