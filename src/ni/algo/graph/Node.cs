/*
 * Graph vertex that wraps a value and keeps child and parent lists plus a per-search state. Each
 * linking method updates both sides, so a child entry on one node is matched by a parent entry on
 * the other. The state counts only while the node's version matches the graph's; otherwise it
 * reads as BLANK.
 */
using System.Collections.Generic;
using Events;
using ni.game.spots;

namespace ni.algo.graph
{
    public class Node<TValue> : ANode
    {
        private readonly TValue myValue;
        private readonly SearchableList<Node<TValue>> myChildren = new SearchableList<Node<TValue>>(4, false, "");
        private readonly SearchableList<Node<TValue>> myParents = new SearchableList<Node<TValue>>(4, false, "");
        private NodeState myState;

        public Node(AGraph graph, TValue value) : base(graph)
        {
            myValue = value;
            myState = NodeState.BLANK;
        }

        /// <summary>
        /// Besides storing the cost in the base, copies it onto the wrapped value when that is a
        /// SpotNode and refreshes its debug text.
        /// </summary>
        public override float PathCost
        {
            set
            {
                base.PathCost = value;
                if (getValue() is SpotNode node)
                {
                    node.myPathCost = value;
                    node._debug_updateTextInfo();
                }
            }
        }

        public void setState(NodeState state)
        {
            validate();
            myState = state;
        }

        public NodeState getState()
        {
            // A version that differs from the graph's means the state was set in an earlier pass,
            // so BLANK is reported without touching the stored field.
            if (myVersion != myGraph.Version)
            {
                return NodeState.BLANK;
            }
            return myState;
        }

        public IIndexedCollection<Node<TValue>> getChildren()
        {
            return myChildren;
        }

        public IIndexedCollection<Node<TValue>> getSortedChildren(IComparer<Node<TValue>> comparer)
        {
            // Sorts in place, so later getChildren calls see the same reordered list.
            myChildren.sort(comparer);
            return myChildren;
        }

        /// <summary>
        /// Adds two directed edges, so each node becomes both child and parent of the other.
        /// </summary>
        public void linkBiDirection(Node<TValue> node)
        {
            linkAsChild(node);
            node.linkAsChild(this);
        }

        public void linkAsChild(Node<TValue> node)
        {
            linkAsChildImpl(node);
            node.linkAsParentImpl(this);
        }

        private void linkAsChildImpl(Node<TValue> node)
        {
            myChildren.insertLast(node);
        }

        private void linkAsParentImpl(Node<TValue> node)
        {
            myParents.insertLast(node);
        }

        public IIndexedCollection<Node<TValue>> getParents()
        {
            return myParents;
        }

        /// <summary>
        /// Mirror of linkAsChild: this node gains node as a parent and node gains this as a child.
        /// </summary>
        public void linkAsParent(Node<TValue> node)
        {
            linkAsParentImpl(node);
            node.linkAsChildImpl(this);
        }

        public TValue getValue()
        {
            return myValue;
        }

        protected override void clearState()
        {
            myState = NodeState.BLANK;
            base.clearState();
        }
    }
}
