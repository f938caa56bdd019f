using System.Collections.Generic;
using App;
using ni.ai.b3;
using ni.serialization;
using ni.utils.str;
using Spots;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The behaviour trees that drive the units: a Thought runs one tree for its entity, one think
    /// per tick. A Sequence runs its children in order and fails on the first failure, a Selector
    /// tries them in order and succeeds on the first success; a child that answers Running stays on
    /// the thought's call stack, is resumed on the next think, and its result then goes back to the
    /// composite, which carries on from that child.
    /// </summary>
    [Collection("GameContext")]
    public class BehaviourTreeTests
    {
        /// <summary>
        /// A leaf that answers the results it is given, one per run (the last one again once they
        /// run out), and writes its name to a shared log each time it runs.
        /// </summary>
        private class ScriptedNode : Node
        {
            private readonly Queue<NodeResult> myResults;
            private readonly List<string> myLog;
            private NodeResult myLast;

            public ScriptedNode(string name, List<string> log, params NodeResult[] results) : base(name)
            {
                myLog = log;
                myResults = new Queue<NodeResult>(results);
                myLast = results[results.Length - 1];
            }

            public override NodeResult doJob(Core.Entity entity, Thought thought, BlackboardComponent blackboard, NodeResult childResult = NodeResult.Running)
            {
                myLog.Add(getName());
                if (myResults.Count > 0)
                {
                    myLast = myResults.Dequeue();
                }
                return myLast;
            }
        }

        private static Thought thoughtFor(Node root)
        {
            Thought thought = new Thought();
            thought.setup(GameContext.entityEngine.createEntity(), Str.create("tester"));
            thought.setRootTask(root);
            return thought;
        }

        [Fact]
        public void SequenceRunsChildrenInOrderAndResumesTheRunningOne()
        {
            List<string> log = new List<string>();
            Sequence sequence = new Sequence("seq",
                new ScriptedNode("a", log, NodeResult.Success),
                new ScriptedNode("b", log, NodeResult.Running, NodeResult.Running, NodeResult.Success),
                new ScriptedNode("c", log, NodeResult.Success));
            Thought thought = thoughtFor(sequence);

            Assert.Equal(NodeResult.Running, thought.think());
            Assert.Equal(new[] { "a", "b" }, log);
            // The sequence and its running child stay on the call stack.
            Assert.Equal(2, thought._sys_callStackCount());

            thought.think();
            Assert.Equal(new[] { "a", "b", "b" }, log);

            // b finishes, and the sequence goes on with c, not from the start.
            thought.think();
            Assert.Equal(new[] { "a", "b", "b", "b", "c" }, log);
            Assert.Equal(0, thought._sys_callStackCount());

            // With the stack empty, the next think starts the tree again.
            log.Clear();
            Assert.Equal(NodeResult.Success, thought.think());
            Assert.Equal(new[] { "a", "b", "c" }, log);
        }

        [Fact]
        public void SequenceFailsOnTheFirstFailureAndSucceedsWhenEmpty()
        {
            List<string> log = new List<string>();
            Thought thought = thoughtFor(new Sequence("seq",
                new ScriptedNode("a", log, NodeResult.Success),
                new ScriptedNode("b", log, NodeResult.Failure),
                new ScriptedNode("c", log, NodeResult.Success)));

            Assert.Equal(NodeResult.Failure, thought.think());
            Assert.Equal(new[] { "a", "b" }, log);
            Assert.Equal(0, thought._sys_callStackCount());

            Assert.Equal(NodeResult.Success, thoughtFor(new Sequence("empty")).think());
        }

        [Fact]
        public void ResumedChildThatFailsFailsTheSequence()
        {
            List<string> log = new List<string>();
            Thought thought = thoughtFor(new Sequence("seq",
                new ScriptedNode("a", log, NodeResult.Running, NodeResult.Failure),
                new ScriptedNode("b", log, NodeResult.Success)));

            thought.think();
            thought.think();
            Assert.Equal(new[] { "a", "a" }, log);
            Assert.Equal(0, thought._sys_callStackCount());
        }

        [Fact]
        public void SelectorSucceedsOnTheFirstSuccessAndFailsWhenAllFail()
        {
            List<string> log = new List<string>();
            Thought thought = thoughtFor(new Selector("sel",
                new ScriptedNode("a", log, NodeResult.Failure),
                new ScriptedNode("b", log, NodeResult.Success),
                new ScriptedNode("c", log, NodeResult.Success)));

            Assert.Equal(NodeResult.Success, thought.think());
            Assert.Equal(new[] { "a", "b" }, log);

            log.Clear();
            Thought allFail = thoughtFor(new Selector("sel",
                new ScriptedNode("a", log, NodeResult.Failure),
                new ScriptedNode("b", log, NodeResult.Failure)));
            Assert.Equal(NodeResult.Failure, allFail.think());
            Assert.Equal(new[] { "a", "b" }, log);

            Assert.Equal(NodeResult.Failure, thoughtFor(new Selector("empty")).think());
        }

        [Fact]
        public void SelectorMovesToTheNextChildWhenTheResumedOneFails()
        {
            List<string> log = new List<string>();
            Thought thought = thoughtFor(new Selector("sel",
                new ScriptedNode("a", log, NodeResult.Running, NodeResult.Failure),
                new ScriptedNode("b", log, NodeResult.Running, NodeResult.Success),
                new ScriptedNode("c", log, NodeResult.Success)));

            thought.think();
            Assert.Equal(new[] { "a" }, log);
            // a fails on resume, so b is tried, and b runs on.
            thought.think();
            Assert.Equal(new[] { "a", "a", "b" }, log);
            Assert.Equal(2, thought._sys_callStackCount());
            // b succeeds on resume, so c is never tried.
            thought.think();
            Assert.Equal(new[] { "a", "a", "b", "b" }, log);
            Assert.Equal(0, thought._sys_callStackCount());
        }

        [Fact]
        public void NestedCompositesPassTheResultOfARunningLeafUpward()
        {
            List<string> log = new List<string>();
            // The inner sequence fails after its leaf was resumed, so the outer selector falls back
            // to its second branch.
            Thought thought = thoughtFor(new Selector("outer",
                new Sequence("inner",
                    new ScriptedNode("wait", log, NodeResult.Running, NodeResult.Failure),
                    new ScriptedNode("never", log, NodeResult.Success)),
                new ScriptedNode("fallback", log, NodeResult.Success)));

            thought.think();
            Assert.Equal(3, thought._sys_callStackCount());
            thought.think();
            Assert.Equal(new[] { "wait", "wait", "fallback" }, log);
            Assert.Equal(0, thought._sys_callStackCount());
        }

        [Fact]
        public void SavedCallStackResumesTheRunningChildAfterLoading()
        {
            List<string> log = new List<string>();
            Str role = Str.create("behaviourTreeTests.saver");
            Str treeName = Str.create("behaviourTreeTests.saved");
            GameContext.aiEngine.addBTree(role, treeName, new Sequence("saved",
                new ScriptedNode("a", log, NodeResult.Success),
                new ScriptedNode("b", log, NodeResult.Running, NodeResult.Success),
                new ScriptedNode("c", log, NodeResult.Success)));

            Core.Entity entity = GameContext.entityEngine.createEntity();
            Thought thought = new Thought();
            thought.setup(entity, role);
            thought.setRootTaskByName(treeName);
            thought.think();
            Assert.Equal(new[] { "a", "b" }, log);

            JsonSerializer saved = new JsonSerializer();
            thought.serialize(saved);
            JsonSerializer loaded = JsonSerializer.createFromText(saved.serializeWithoutIndent());

            Thought restored = new Thought();
            restored.unSerialize(entity, loaded);
            Assert.Equal(2, restored._sys_callStackCount());

            // The restored sequence resumes b and then goes on with c; a does not run again.
            log.Clear();
            restored.think();
            Assert.Equal(new[] { "b", "c" }, log);
            Assert.Equal(0, restored._sys_callStackCount());
        }

        /// <summary>
        /// An endless repeater whose child finishes in the same think takes the child off the call
        /// stack again, so each think runs the child once and the stack holds the repeater alone.
        /// </summary>
        [Fact]
        public void EndlessRepeaterRunsAChildThatFinishesAtOnceOnceAThink()
        {
            List<string> log = new List<string>();
            Thought thought = thoughtFor(new Repeater(new ScriptedNode("a", log, NodeResult.Success), -1));

            Assert.Equal(NodeResult.Running, thought.think());
            Assert.Equal(1, thought._sys_callStackCount());

            thought.think();
            Assert.Equal(new[] { "a", "a" }, log);
            Assert.Equal(1, thought._sys_callStackCount());
        }

        /// <summary>
        /// A leaf that keeps 1.5 in its frame's Float on its first run and answers Running, then
        /// logs the Float it finds when resumed.
        /// </summary>
        private class FloatNode : Node
        {
            private readonly List<float> myLog;

            public FloatNode(List<float> log) : base("float")
            {
                myLog = log;
            }

            public override NodeResult doJob(Core.Entity entity, Thought thought, BlackboardComponent blackboard, NodeResult childResult = NodeResult.Running)
            {
                Thought.StackEntry current = thought.getCurrentNode();
                if (!current.Bool)
                {
                    current.Bool = true;
                    current.Float = 1.5f;
                    return NodeResult.Running;
                }
                myLog.Add(current.Float);
                return NodeResult.Success;
            }
        }

        /// <summary>
        /// A saved call stack's frame Float comes back with its fraction: the restored leaf finds
        /// 1.5, not 1.
        /// </summary>
        [Fact]
        public void SavedCallStackKeepsTheFractionOfAFramesFloat()
        {
            List<float> log = new List<float>();
            Str role = Str.create("behaviourTreeTests.floatSaver");
            Str treeName = Str.create("behaviourTreeTests.floatSaved");
            GameContext.aiEngine.addBTree(role, treeName, new FloatNode(log));

            Core.Entity entity = GameContext.entityEngine.createEntity();
            Thought thought = new Thought();
            thought.setup(entity, role);
            thought.setRootTaskByName(treeName);
            thought.think();

            JsonSerializer saved = new JsonSerializer();
            thought.serialize(saved);
            Thought restored = new Thought();
            restored.unSerialize(entity, JsonSerializer.createFromText(saved.serializeWithoutIndent()));
            restored.think();
            Assert.Equal(new[] { 1.5f }, log);
        }
    }
}
