namespace ni.algo.graph
{
    /// <summary>
    /// Base of the graphs whose nodes keep search state. Clearing the states of every node only
    /// moves the version on: a node whose version is older reads as untouched the next time it is
    /// used.
    /// </summary>
    public abstract class AGraph
    {
        private int myVersion = 1;

        public int Version
        {
            get { return myVersion; }
        }

        /// <summary>
        /// Forgets the search state (visited flag, state, path cost) of every node at once.
        /// </summary>
        public void clearNodeStates()
        {
            myVersion++;
        }
    }
}
