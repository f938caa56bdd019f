/*
 * Hands work to a behaviour tree looked up by name for the thought's role, forwarding doJob,
 * setupNodes and getChildByContextId unchanged. The lookup goes through GameContext.aiEngine on
 * every call, so whichever tree is registered for the role at that moment handles the call.
 */
using App;
using Core;
using ni.game.logic;
using ni.utils.log;
using ni.utils.str;
using Spots;
using Entity = Core.Entity;

namespace ni.ai.b3.nodes {
    public class UseB3Node : Node {
        private readonly Str myB3Name;

        public UseB3Node(Str b3Name) : base("UseB3Node") {
            myB3Name = b3Name;
        }

        public override NodeResult doJob(Entity entity, Thought thought, BlackboardComponent blackboard, NodeResult childResult = NodeResult.Running) {
            return GameContext.aiEngine.getBTree(thought.getRole(), myB3Name).doJob(entity, thought, blackboard, childResult);
        }

        public override void setupNodes(Thought thought, Thought.StackEntry stackEntry) {
            GameContext.aiEngine.getBTree(thought.getRole(), myB3Name).setupNodes(thought, stackEntry);
        }

        public override Node getChildByContextId(Thought thought,int contextId) {
            return GameContext.aiEngine.getBTree(thought.getRole(), myB3Name).getChildByContextId(thought, contextId);
        }
    }
}
