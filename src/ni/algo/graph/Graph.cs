using System.Collections.Generic;

namespace ni.algo.graph
{
    /// <summary>
    /// A graph of values: each value has one node, kept in the order the values were added. Edges
    /// are linked on the nodes themselves.
    /// </summary>
    public class Graph<TValue> : AGraph
    {
        private readonly List<Node<TValue>> myNodes = new List<Node<TValue>>();
        private readonly Dictionary<TValue, Node<TValue>> myNodesByValue = new Dictionary<TValue, Node<TValue>>();

        /// <summary>
        /// The value's node; a value added before keeps its node, so adding it again returns that.
        /// </summary>
        public Node<TValue> addNode(TValue value)
        {
            Node<TValue> node;
            if (myNodesByValue.TryGetValue(value, out node))
            {
                return node;
            }
            node = new Node<TValue>(this, value);
            myNodesByValue.Add(value, node);
            myNodes.Add(node);
            return node;
        }

        /// <summary>
        /// The value's node, or null when the value is not in the graph (or is null).
        /// </summary>
        public Node<TValue> getNode(TValue value)
        {
            Node<TValue> node = null;
            if (value != null)
            {
                myNodesByValue.TryGetValue(value, out node);
            }
            return node;
        }

        /// <summary>
        /// The node added at that position.
        /// </summary>
        public Node<TValue> getNode(int index)
        {
            return myNodes[index];
        }

        public List<Node<TValue>> getNodes()
        {
            return myNodes;
        }

        public int getNodesCount()
        {
            return myNodes.Count;
        }

        public void clear()
        {
            myNodes.Clear();
            myNodesByValue.Clear();
        }
    }
}
