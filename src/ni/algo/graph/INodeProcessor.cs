namespace ni.algo.graph
{
    /// <summary>
    /// Told by a depth-first search about the nodes it walks.
    /// </summary>
    public interface INodeProcessor<TValue>
    {
        /// <summary>
        /// A node is finished: every node reachable from it has been finished before.
        /// </summary>
        void processNode(Node<TValue> node);

        /// <summary>
        /// The search starts a new walk from this node of the list it was given.
        /// </summary>
        void visitNodeFromPrimArray(Node<TValue> node);
    }
}
