/*
 * Runs an optional child node and maps its Success, Failure and Running results to configured
 * results. The stack entry's Bool separates the first tick from later ones. On later ticks the
 * incoming childResult is mapped first and returned if the mapped value is not Running. Otherwise
 * the child is pushed onto the thought's stack and run inline.
 */
using Core;
using ni.game.logic;
using ni.utils.log;
using Spots;
namespace ni.ai.b3.nodes {
    public class ResultModificator : Node {
        private readonly Node myContent;
        private readonly NodeResult mySuccess;
        private readonly NodeResult myFailure;
        private readonly NodeResult myRunning;

        /// <summary>
        /// By default each result maps to itself, so a bare instance passes results through. For
        /// example, passing failure: NodeResult.Success turns a failing child into a success.
        /// </summary>
        public ResultModificator(
            Node node = null,
            NodeResult success = NodeResult.Success,
            NodeResult failure = NodeResult.Failure,
            NodeResult running = NodeResult.Running) : base("ResultModificator") {

            myContent = node;
            mySuccess = success;
            myFailure = failure;
            myRunning = running;
        }

        public override NodeResult doJob(Entity entity, Thought thought, BlackboardComponent blackboard, NodeResult childResult = NodeResult.Running) {
            var stackEntry = thought.getCurrentNode();
            if (!stackEntry.Bool) {
                stackEntry.Bool = true;
            }
            else {
                var result = myRunning;
                switch (childResult)
                {
                    case NodeResult.Success:
                        result = mySuccess;
                        break;
                    case NodeResult.Failure:
                        result = myFailure;
                        break;
                    case NodeResult.Running:
                        result = myRunning;
                        break;
                }

                // A mapped Running means carry on, so the child is run again below.
                if (result != NodeResult.Running) {
                    return result;
                }
            }

            if (myContent != null) {
               
                // The child is pushed before its doJob so that its getCurrentNode refers to its
                // own entry. It is popped only when the mapped result is final, and stays on the
                // stack while Running.
                thought.pushStackEntry(myContent, 0);
                childResult = myContent.doJob(entity,thought,blackboard);
                switch (childResult)
                {
                    case NodeResult.Success:
                        childResult = mySuccess;
                        break;
                    case NodeResult.Failure:
                        childResult = myFailure;
                        break;
                    case NodeResult.Running:
                        childResult = myRunning;
                        break;
                }

                if (childResult != NodeResult.Running) {
                    thought.popStackEntry(myContent);
                }
            }
            // With no child, the childResult received is returned unchanged.
            return childResult;
        }

        /// <summary>
        /// Every context id resolves to the single child.
        /// </summary>
        public override Node getChildByContextId(Thought thought,int contextId) {
            return myContent;
        }

    }
}
