/*
 * Returns a node's parents as its sub-nodes, so a traversal walks edges backwards.
 */
using Events;

namespace ni.algo.graph
{
    public class ParentsGetter<TValue> : SubNodesGetter<TValue>
    {
        public IIndexedCollection<Node<TValue>> getSubNodes(Node<TValue> node)
        {
            return node.getParents();
        }
    }
}
