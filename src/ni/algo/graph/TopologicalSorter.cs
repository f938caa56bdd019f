/*
 * Collects nodes in the order a depth-first search hands them to processNode during its
 * topological sort, reusing one result list across calls.
 */
using System.Collections.Generic;

namespace ni.algo.graph {
  public class TopologicalSorter<TValue> : INodeProcessor<TValue> {
    public void processNode(Node<TValue> node) {
      myResult.Add(node);
    }

    public void visitNodeFromPrimArray(Node<TValue> node) {
    }

    /// <summary>
    /// Returns the shared internal list, which the next call clears; getSortedObjects returns a
    /// copy instead.
    /// </summary>
    public List<Node<TValue>> getSortedNodes(List<Node<TValue>> nodes) {
      myResult.Clear();
      mySearch.setNodeProcessor(this);
      mySearch.topologicalSort(nodes);
      return myResult;
    }

    public List<Node<TValue>> getSortedObjects(List<Node<TValue>> nodes) {
      getSortedNodes(nodes);
      return new List<Node<TValue>>(myResult);
    }

    public void setSubNodesGetter(SubNodesGetter<TValue> subNodesGetter) {
      mySearch.setSubNodesGetter(subNodesGetter);
    }

    readonly List<Node<TValue>> myResult = new List<Node<TValue>>();
    readonly DeepFirstSearch<TValue> mySearch = new DeepFirstSearch<TValue>(null);
  }
}
