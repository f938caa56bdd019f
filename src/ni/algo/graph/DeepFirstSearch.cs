using System.Collections.Generic;
using Events;

namespace ni.algo.graph
{
    /// <summary>
    /// Depth-first search over the nodes' children (or the neighbours a SubNodesGetter gives). A
    /// node is DISCOVERED when the search enters it and PROCESSED when it leaves it; nodes already
    /// discovered are not entered again, so cycles end. The states belong to the graph's version:
    /// clear the graph's node states before searching again.
    /// </summary>
    public class DeepFirstSearch<TValue>
    {
        private INodeProcessor<TValue> myNodeProcessor;
        private SubNodesGetter<TValue> mySubNodesGetter;

        public DeepFirstSearch(INodeProcessor<TValue> nodeProcessor)
        {
            myNodeProcessor = nodeProcessor;
        }

        public void setNodeProcessor(INodeProcessor<TValue> nodeProcessor)
        {
            myNodeProcessor = nodeProcessor;
        }

        /// <summary>
        /// null walks the children.
        /// </summary>
        public void setSubNodesGetter(SubNodesGetter<TValue> subNodesGetter)
        {
            mySubNodesGetter = subNodesGetter;
        }

        /// <summary>
        /// Walks from each node of the list not reached yet, in list order. The processor is told
        /// of each node when it is finished, so along children a node comes after all the nodes
        /// below it.
        /// </summary>
        public void topologicalSort(List<Node<TValue>> nodes)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                Node<TValue> node = nodes[i];
                if (node.getState() == NodeState.BLANK)
                {
                    myNodeProcessor.visitNodeFromPrimArray(node);
                    visit(node);
                }
            }
        }

        private void visit(Node<TValue> node)
        {
            node.setState(NodeState.DISCOVERED);
            IIndexedCollection<Node<TValue>> subNodes = getSubNodes(node);
            for (int i = 0; i < subNodes.GetCount(); i++)
            {
                Node<TValue> subNode = subNodes.GetItem(i);
                if (subNode.getState() == NodeState.BLANK)
                {
                    visit(subNode);
                }
            }
            node.setState(NodeState.PROCESSED);
            myNodeProcessor.processNode(node);
        }

        private IIndexedCollection<Node<TValue>> getSubNodes(Node<TValue> node)
        {
            if (mySubNodesGetter == null)
            {
                return node.getChildren();
            }
            return mySubNodesGetter.getSubNodes(node);
        }
    }
}
