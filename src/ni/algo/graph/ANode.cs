namespace ni.algo.graph
{
    /// <summary>
    /// Base of a graph node: the search state that a graph search keeps on it (visited flag, path
    /// cost), valid for the graph's current version, and whether searches may pass through it.
    /// </summary>
    public abstract class ANode
    {
        protected readonly AGraph myGraph;
        /// <summary>
        /// The graph version that the node's state belongs to; 0 before the first use.
        /// </summary>
        protected int myVersion;
        private bool myVisited;
        private float myPathCost;

        protected ANode(AGraph graph)
        {
            myGraph = graph;
            Enabled = true;
        }

        /// <summary>
        /// A disabled node is left out of path searches.
        /// </summary>
        public bool Enabled { get; set; }

        public bool Visited
        {
            get
            {
                validate();
                return myVisited;
            }
            set
            {
                validate();
                myVisited = value;
            }
        }

        /// <summary>
        /// The cost of the cheapest path found to this node by the last search.
        /// </summary>
        public virtual float PathCost
        {
            get
            {
                validate();
                return myPathCost;
            }
            set
            {
                validate();
                myPathCost = value;
            }
        }

        /// <summary>
        /// Brings the node to the graph's version, clearing a state left from an earlier one.
        /// </summary>
        protected void validate()
        {
            if (myVersion != myGraph.Version)
            {
                clearState();
                myVersion = myGraph.Version;
            }
        }

        protected virtual void clearState()
        {
            myVisited = false;
            myPathCost = 0f;
        }
    }
}
