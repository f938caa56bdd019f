/*
 * Switches the current thought's root task to a named behaviour tree, optionally for a custom
 * role, and returns a fixed result, Running by default.
 */
using Core;
using ni.game.logic;
using ni.utils.log;
using ni.utils.str;
using Spots;
namespace ni.ai.b3.nodes {
    public class SetB3 : Node {
        private readonly Str myB3Name;
        private readonly Str myCustomRole;
        private readonly NodeResult myResult;

        /// <summary>
        /// result only sets what this node reports. The root task is replaced on every run either
        /// way.
        /// </summary>
        public SetB3(Str b3Name, Str customRole = null, NodeResult result = NodeResult.Running) : base("SetB3") {
            myB3Name = b3Name;
            myCustomRole = customRole;
            myResult = result;
        }

        public override NodeResult doJob(Entity entity, Thought thought, BlackboardComponent blackboard, NodeResult childResult = NodeResult.Running) {
            thought.setRootTaskByName(myB3Name, myCustomRole);
            return myResult;
        }
    }
}
