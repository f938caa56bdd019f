using System.Collections.Generic;

namespace ni.ai.b3
{
    /// <summary>
    /// A node with an ordered list of children, the base of the composites. A child is pushed on
    /// the call stack with its index in the list as context id.
    /// </summary>
    public abstract class NodeCollection : Node
    {
        private readonly IReadOnlyList<Node> myNodes;

        protected NodeCollection(string name) : base(name)
        {
            myNodes = new Node[0];
        }

        protected NodeCollection(string name, Node[] nodes) : base(name)
        {
            myNodes = nodes;
        }

        protected NodeCollection(string name, List<Node> nodes) : base(name)
        {
            myNodes = nodes;
        }

        public IReadOnlyList<Node> getNodes()
        {
            return myNodes;
        }

        /// <summary>
        /// A restored entry gets the child list at once, so the composite keeps the restored
        /// cursor instead of starting over from the first child.
        /// </summary>
        public override void setupNodes(Thought thought, Thought.StackEntry stackEntry)
        {
            stackEntry.Nodes = getNodes();
        }

        public override Node getChildByContextId(Thought thought, int contextId)
        {
            if (contextId < 0 || contextId >= myNodes.Count)
            {
                return null;
            }
            return myNodes[contextId];
        }
    }
}
