using System.Collections.Generic;
using Events;

namespace ni.algo.graph
{
    /// <summary>
    /// Cheapest path search from one node to another along the nodes' children. The cost of a step
    /// comes from a delegate; a negative cost means the step cannot be taken. A priority delegate
    /// adds an estimate toward the goal to the order in which nodes are expanded (0 everywhere
    /// gives plain Dijkstra). Disabled nodes are not entered. Each node reached gets the cost of
    /// the path to it as its PathCost.
    /// </summary>
    public static class Dijkstra<TValue>
    {
        /// <summary>
        /// Cost of the step from parent to child; below zero the step is not allowed.
        /// </summary>
        public delegate float StepCost(TValue parent, TValue child, float costThreshold);

        /// <summary>
        /// Estimate from node to goal, added to the path cost to order the search.
        /// </summary>
        public delegate float Priority(Node<TValue> node, Node<TValue> goal, float costThreshold);

        /// <summary>
        /// Fills result with the values of the path from start to goal, both included, and returns
        /// true; returns false, leaving result as it was, when either node is missing or the goal
        /// cannot be reached.
        /// </summary>
        public static bool findPath(Graph<TValue> graph, Node<TValue> start, Node<TValue> goal, StepCost stepCost, Priority priority, float costThreshold, PooledList<TValue> result)
        {
            if (start == null || goal == null)
            {
                return false;
            }
            Dictionary<Node<TValue>, float> costs = new Dictionary<Node<TValue>, float>();
            Dictionary<Node<TValue>, Node<TValue>> previous = new Dictionary<Node<TValue>, Node<TValue>>();
            HashSet<Node<TValue>> done = new HashSet<Node<TValue>>();
            PriorityQueue<Node<TValue>, float> open = new PriorityQueue<Node<TValue>, float>();

            costs[start] = 0f;
            start.PathCost = 0f;
            open.Enqueue(start, priority(start, goal, costThreshold));
            while (open.Count > 0)
            {
                Node<TValue> node = open.Dequeue();
                if (!done.Add(node))
                {
                    continue;
                }
                if (node == goal)
                {
                    addPath(goal, previous, result);
                    return true;
                }
                float nodeCost = costs[node];
                IIndexedCollection<Node<TValue>> children = node.getChildren();
                for (int i = 0; i < children.GetCount(); i++)
                {
                    Node<TValue> child = children.GetItem(i);
                    if (!child.Enabled || done.Contains(child))
                    {
                        continue;
                    }
                    float step = stepCost(node.getValue(), child.getValue(), costThreshold);
                    if (step < 0f)
                    {
                        continue;
                    }
                    float childCost = nodeCost + step;
                    float knownCost;
                    if (costs.TryGetValue(child, out knownCost) && knownCost <= childCost)
                    {
                        continue;
                    }
                    costs[child] = childCost;
                    previous[child] = node;
                    child.PathCost = childCost;
                    open.Enqueue(child, childCost + priority(child, goal, costThreshold));
                }
            }
            return false;
        }

        private static void addPath(Node<TValue> goal, Dictionary<Node<TValue>, Node<TValue>> previous, PooledList<TValue> result)
        {
            List<TValue> path = new List<TValue>();
            Node<TValue> node = goal;
            while (node != null)
            {
                path.Add(node.getValue());
                previous.TryGetValue(node, out node);
            }
            for (int i = path.Count - 1; i >= 0; i--)
            {
                result.add(path[i]);
            }
        }
    }
}
