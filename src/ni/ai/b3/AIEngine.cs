using System.Collections.Generic;
using ni.events;
using ni.utils.str;

namespace ni.ai.b3
{
    /// <summary>
    /// The library of behaviour trees by name: trees common to every role, and trees that one role
    /// has under a name of its own, which win over a common tree of the same name.
    /// </summary>
    public class AIEngine
    {
        /// <summary>
        /// An event a tree fires (FireEvent): its type, the entity whose tree fired it and a value.
        /// </summary>
        public class AIEvent : AbstractEvent
        {
            public Str EVENT_TYPE;
            public Core.Entity myEntity;
            public object PARAMETER;
        }

        /// <summary>
        /// The one event object that FireEvent fills and fires.
        /// </summary>
        public static readonly AIEvent EVENT = new AIEvent();

        private readonly Dictionary<Str, Node> myCommonTrees = new Dictionary<Str, Node>();
        private readonly Dictionary<Str, Dictionary<Str, Node>> myRoleTrees = new Dictionary<Str, Dictionary<Str, Node>>();

        /// <summary>
        /// A later tree with the same name replaces the earlier one.
        /// </summary>
        public void addCommonBTree(Str name, Node tree)
        {
            myCommonTrees[name] = tree;
        }

        public void addBTree(Str role, Str name, Node tree)
        {
            Dictionary<Str, Node> trees;
            if (!myRoleTrees.TryGetValue(role, out trees))
            {
                trees = new Dictionary<Str, Node>();
                myRoleTrees.Add(role, trees);
            }
            trees[name] = tree;
        }

        /// <summary>
        /// The role's own tree of that name, else the common one, else null.
        /// </summary>
        public Node getBTree(Str role, Str name)
        {
            Dictionary<Str, Node> trees;
            Node tree;
            if (role != null && myRoleTrees.TryGetValue(role, out trees) && trees.TryGetValue(name, out tree))
            {
                return tree;
            }
            myCommonTrees.TryGetValue(name, out tree);
            return tree;
        }

        /// <summary>
        /// The name under which the tree is registered for the role (or in common), or null.
        /// </summary>
        public Str getBTreeName(Str role, Node tree)
        {
            Dictionary<Str, Node> trees;
            if (role != null && myRoleTrees.TryGetValue(role, out trees))
            {
                foreach (KeyValuePair<Str, Node> pair in trees)
                {
                    if (ReferenceEquals(pair.Value, tree))
                    {
                        return pair.Key;
                    }
                }
            }
            foreach (KeyValuePair<Str, Node> pair in myCommonTrees)
            {
                if (ReferenceEquals(pair.Value, tree))
                {
                    return pair.Key;
                }
            }
            return null;
        }
    }
}
