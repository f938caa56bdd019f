/*
 * Fixed set of three search states compared by reference; the private constructor stops other
 * instances, and the name serves only ToString.
 */
namespace ni.algo.graph
{
    public class NodeState
    {
        public static readonly NodeState BLANK = new NodeState("BLANK");
        public static readonly NodeState DISCOVERED = new NodeState("DISCOVERED");
        public static readonly NodeState PROCESSED = new NodeState("PROCESSED");
        private readonly string myName;

        private NodeState(string name)
        {
            myName = name;
        }

        public override string ToString()
        {
            return myName;
        }
    }
}
