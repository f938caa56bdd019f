/*
 * Composite behaviour-tree nodes that keep their progress in the Thought's call stack, so a run
 * can pause on a Running child and resume on a later tick. A parent pushes an entry for a child
 * before calling its doJob and pops it when the child finishes. A Running child leaves both
 * entries on the stack, and the parent returns Running. Thought.think later resumes the top entry
 * and passes its finished result to the parent as childResult. Selector and Sequence keep their
 * child list and the index of the active child in their own entry, so a resume continues from that
 * index.
 */
using System.Collections.Generic;
using ni.utils.debug;
using ni.utils.str;
using Spots;

namespace ni.ai.b3
{
    /// <summary>
    /// Runs its single child again and again. The entry's Int counts finished runs, and the node
    /// succeeds once that count reaches myCount; a count of -1 keeps it Running for good.
    /// </summary>
    public class Repeater : Node
    {
        private readonly Node myContent;
        private readonly int myCount;

        public Repeater(Node content, int count) : base("Repeater")
        {
            this.myContent = content;
            this.myCount = count;
        }

        public override NodeResult doJob(Core.Entity entity, Thought thought, BlackboardComponent blackboard, NodeResult childResult = NodeResult.Running)
        {
            // This reads the repeater's own entry before the child is pushed, because
            // pushStackEntry makes the child's entry the current one.
            Thought.StackEntry current = thought.getCurrentNode();

            // Context id 0 is used because there is only one child, and getChildByContextId
            // ignores the id anyway.
            thought.pushStackEntry(myContent, 0);
            NodeResult isoData = myContent.doJob(entity, thought, blackboard);

            // With -1 a finished child's entry is popped at once; a Running child's entry stays on
            // the stack and is resumed by think as its own frame.
            if (myCount == -1) //infinite repeater
            {
                if (isoData != NodeResult.Running)
                    thought.popStackEntry(myContent);
                return NodeResult.Running;
            }

            // Only a finished run is counted and popped. A Running child keeps its entry so think
            // can resume it as the top frame.
            if (isoData != NodeResult.Running)
            {
                current.Int += 1;
                thought.popStackEntry(myContent);
            }

            // For example, with myCount 3 the first two finished runs leave Int at 1 and then 2
            // and return Running, and the third sets Int to 3 and returns Success.
            if (current.Int == myCount)
                return NodeResult.Success;
            return NodeResult.Running;
        }

        /// <summary>
        /// There is a single child, so every context id maps to it. Thought.unSerialize relies on
        /// this to rebuild the stack below a repeater.
        /// </summary>
        public override Node getChildByContextId(Thought thought, int contextId)
        {
            return myContent;
        }
    }

    /// <summary>
    /// Tries its children in order and succeeds on the first child that succeeds. It fails only
    /// when every child from the stored index onward has failed.
    /// </summary>
    public class Selector : NodeCollection
    {
        public Selector(string name) : base(name)
        {
        }

        public Selector(string name, params Node[] nodes) : base(name, nodes)
        {
        }

        public Selector(string name, List<Node> nodes) : base(name, nodes)
        {
        }

        public override NodeResult doJob(Core.Entity entity, Thought thought, BlackboardComponent blackboard, NodeResult childResult = NodeResult.Running)
        {
            var current = thought.getCurrentNode();

            // A null Nodes marks the first call for this entry. The child list is taken once and
            // kept in the entry so later resumes walk the same list.
            if (current.Nodes == null)
            {
                current.Nodes = getNodes();
                current.Int = 0;
            }

            // recall from a previous call
            if (childResult == NodeResult.Success)
            {
                return NodeResult.Success;
            }

            // When think resumes this node after a child failed, the search moves past that child.
            // For example, if child 1 failed, Int becomes 2 and the loop starts at child 2.
            if (childResult == NodeResult.Failure)
            {
                current.Int += 1;
            }

            IReadOnlyList<Node> nodes = current.Nodes;
            // Int is written before each child runs, so on a Running return it already names the
            // child to resume or skip.
            for (int j = current.Int; j < nodes.Count; j++)
            {
                current.Int = j;
                Node node = nodes[j];
                thought.pushStackEntry(node, j);
                var result = node.doJob(entity, thought, blackboard);
                // An abort set during the child's run stops the search at once. think then clears
                // the whole stack, so no entry is popped here.
                if (thought._sys_isExecutionAborted)
                {
                    return NodeResult.Failure;
                }
                // Both entries stay on the stack. The child is resumed directly by think, not
                // through this loop.
                if (result == NodeResult.Running)
                {
                    return NodeResult.Running;
                }

                if (result == NodeResult.Success)
                {
                    thought.popStackEntry(node);
                    return NodeResult.Success;
                }
                thought.popStackEntry(node);
            }

            return NodeResult.Failure;
        }
    }

    /// <summary>
    /// Runs its children in order and fails on the first child that fails. It succeeds once every
    /// child from the stored index onward has succeeded.
    /// </summary>
    public class Sequence : NodeCollection
    {
        public Sequence(string name) : base(name)
        {
        }

        public Sequence(string name, params Node[] nodes) : base(name, nodes)
        {
        }

        public Sequence(string name, List<Node> nodes) : base(name, nodes)
        {
        }

        public override NodeResult doJob(Core.Entity entity, Thought thought, BlackboardComponent blackboard, NodeResult childResult = NodeResult.Running)
        {
            var current = thought.getCurrentNode();
            if (current.Nodes == null)
            {
                current.Nodes = getNodes();
                current.Int = 0;
            }

            // When think resumes this node with a child's failure, the whole sequence fails. Think
            // then pops this entry and passes Failure up to the parent.
            if (childResult == NodeResult.Failure)
            {
                return NodeResult.Failure;
            }

            // A child that succeeded while resumed by think is done, so the loop continues with
            // the next index.
            if (childResult == NodeResult.Success)
            {
                current.Int += 1;
            }

            IReadOnlyList<Node> nodes = current.Nodes;
            // The loop starts at the stored index and writes Int before each child, matching
            // Selector. The value of Int at a Running return is what serialize saves.
            for (int j = current.Int; j < nodes.Count; j++)
            {
                current.Int = j;
                Node node = nodes[j];
                thought.pushStackEntry(node, j);
                var result = node.doJob(entity, thought, blackboard);
                if (thought._sys_isExecutionAborted)
                {
                    return NodeResult.Failure;
                }
                if (result == NodeResult.Running)
                {
                    return NodeResult.Running;
                }
                if (result == NodeResult.Failure)
                {
                    thought.popStackEntry(node);
                    return NodeResult.Failure;
                }
                thought.popStackEntry(node);
            }

            // Reached when the loop ends without a failure, which includes a resume whose Int is
            // already past the last child.
            return NodeResult.Success;
        }
    }
}
