using Events;

namespace ni.algo.graph
{
    /// <summary>
    /// Chooses which neighbours of a node a search goes on to (its children, or its parents to walk
    /// the edges backwards).
    /// </summary>
    public interface SubNodesGetter<TValue>
    {
        IIndexedCollection<Node<TValue>> getSubNodes(Node<TValue> node);
    }
}
