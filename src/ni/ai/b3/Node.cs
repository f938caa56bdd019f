using Spots;

namespace ni.ai.b3
{
    /// <summary>
    /// A behaviour-tree node. A node keeps no per-entity state of its own: what it has to remember
    /// between ticks lives in the thought's current stack entry, so one tree serves every entity.
    /// </summary>
    public abstract class Node
    {
        private readonly string myName;

        protected Node(string name)
        {
            myName = name;
        }

        public string getName()
        {
            return myName;
        }

        /// <summary>
        /// Runs the node for the entity. childResult is Running on a fresh call; when the thought
        /// resumes this node after a child that stayed on the stack has finished, it carries that
        /// child's result.
        /// </summary>
        public abstract NodeResult doJob(Core.Entity entity, Thought thought, BlackboardComponent blackboard, NodeResult childResult = NodeResult.Running);

        /// <summary>
        /// Prepares a stack entry that is being restored for this node; a leaf has nothing to
        /// prepare.
        /// </summary>
        public virtual void setupNodes(Thought thought, Thought.StackEntry stackEntry)
        {
        }

        /// <summary>
        /// The child that was pushed with the given context id, used to walk down the tree when a
        /// saved call stack is restored; a leaf has none.
        /// </summary>
        public virtual Node getChildByContextId(Thought thought, int contextId)
        {
            return null;
        }
    }
}
