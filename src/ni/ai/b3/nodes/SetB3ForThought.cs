/*
 * Works like SetB3, but replaces the root task of another thought on the same entity, found by
 * name in its ThoughtComponent, instead of the one that is running. The running tree receives the
 * fixed result, Running by default.
 */
using Core;
using ni.game.logic;
using ni.utils.log;
using ni.utils.str;
using Spots;
namespace ni.ai.b3.nodes {
    public class SetB3ForThought : Node {
        private readonly Str myThought;
        private readonly Str myB3Name;
        private readonly Str myCustomRole;
        private readonly NodeResult myResult;

        public SetB3ForThought(Str thought, Str b3Name, Str customRole = null, NodeResult result = NodeResult.Running) : base("SetB3ForThought") {
            myThought = thought;
            myB3Name = b3Name;
            myCustomRole = customRole;
            myResult = result;
        }

        public override NodeResult doJob(Entity entity, Thought thought, BlackboardComponent blackboard, NodeResult childResult = NodeResult.Running) {
            // The other thought is looked up by name, and its root is set again every time this
            // node runs.
            entity.getComponent<ThoughtComponent>(ThoughtComponent.index).GetThought(myThought).setRootTaskByName(myB3Name, myCustomRole);
            return myResult;
        }
    }
}
