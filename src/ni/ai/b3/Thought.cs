/*
 * Runs one entity's behaviour tree tick by tick, keeping an explicit stack of StackEntry frames
 * that record the active node and its per-run Int, Bool and Float state. think resumes the deepest
 * Running frame and unwinds finished frames by passing each result to the frame below. It starts
 * the root afresh only on a tick that began with an empty stack. Entries come from a static free
 * list shared by all Thought instances. Root changes are deferred to the next think, and serialize
 * and unSerialize save and rebuild the stack as a path of context ids from the root.
 */
using System;
using System.Collections.Generic;
using App;
using Collections;
using Events;
using ni.serialization;
using ni.utils.math;
using ni.utils.str;
using Spots;
using UnityEngine;
using ni.utils.debug;

namespace ni.ai.b3
{
    public sealed class Thought
    {
        private Core.Entity myEntity;
        private BlackboardComponent myBlackBoard;
        private Node myRootTask;
        private Str myRole = Str.Empty;
        private Node myNewRootTask;
        private SignalDelegate mySignalDelegate;
        private bool myPause = false;
        public delegate void SignalDelegate(String signal);
        /// <summary>
        /// Set during a node's run to stop execution. Composites return Failure when they see it,
        /// and think clears the stack and sets it back to false.
        /// </summary>
        public bool _sys_isExecutionAborted;
        /// <summary>
        /// One frame of the call stack. ContextId is the index the parent gave this child, Nodes
        /// holds a composite's child list, and Int, Bool and Float are scratch state that the node
        /// keeps across ticks.
        /// </summary>
        public class StackEntry
        {
            private Thought myThought;
            private int myInt;
            private bool myBool;
            private float myFloat;
            public StackEntry(Thought thought)
            {
                myThought = thought;
            }
            public int ContextId { get; set; }
            public IReadOnlyList<Node> Nodes { get; set; }
            /// <summary>
            /// The setter notifies the call-stack listeners only when the value really changes, and
            /// only while the entry is bound to a thought. Bool and Float behave the same way.
            /// </summary>
            public int Int
            {
                get => myInt;
                set
                {
                    bool changed = myInt != value;
                    myInt = value;
                    if (changed && myThought != null)
                    {
                        myThought.getCallStackListeners().InvokeAll();
                    }
                }
            }
            public bool Bool
            {
                get => myBool;
                set
                {
                    bool changed = myBool != value;
                    myBool = value;
                    if (changed && myThought != null)
                    {
                        myThought.getCallStackListeners().InvokeAll();
                    }
                }
            }
            public float Float
            {
                get => myFloat;
                set
                {
                    bool changed = NIMathUtils.notEqual(myFloat, value);
                    myFloat = value;
                    if (changed && myThought != null)
                    {
                        myThought.getCallStackListeners().InvokeAll();
                    }
                }
            }

            public Node Node { get; set; }
            /// <summary>
            /// The thought link is cleared first, so resetting the fields to defaults fires no
            /// listeners on either thought. The link to the new owner is restored last.
            /// </summary>
            public void _sys_reset(Thought thought)
            {
                myThought = null;
                ContextId = 0;
                Nodes = null;
                Int = 0;
                Bool = false;
                Float = 0.0f;
                Node = null;
                myThought = thought;
            }

        }
        /// <summary>
        /// The live call stack. Index 0 is the root frame, and get() with no index returns the top
        /// frame.
        /// </summary>
        private readonly ObjectPool<StackEntry> myCallStack = new ObjectPool<StackEntry>(8);
        /// <summary>
        /// This pool is static, so entries freed by one Thought can be reused by another. Ownership
        /// passes through _sys_reset when an entry is taken.
        /// </summary>
        private static readonly Stack<StackEntry> myFreeStackEntries = new Stack<StackEntry>();

        public BlackboardComponent getBlackboardComponent()
        {
            return myBlackBoard;
        }

        public void setup(Core.Entity entity, Str role)
        {
            Guard.NullArgument(entity, "entity");
            myEntity = entity;
            myBlackBoard = myEntity.GetComponent<BlackboardComponent>(BlackboardComponent.index);
            myRole = role;
        }

        public Str getRole()
        {
            return myRole;
        }

        readonly ListenerSet myListeners = new ListenerSet();
        readonly ListenerSet myCallStackListeners = new ListenerSet();

        /// <summary>
        /// Listeners in myListeners are invoked only when the paused state actually flips. While
        /// paused, think returns Running without touching the stack.
        /// </summary>
        public bool Pause
        {
            get => myPause;
            set
            {
                var res = !(myPause == value);
                myPause = value;
                if (res)
                {
                    myListeners.InvokeAll();
                }
            }
        }

        public void setSignalDelegate(SignalDelegate signalDelegate)
        {
            mySignalDelegate = signalDelegate;

        }

        public void fireSignal(String signal)
        {
            mySignalDelegate?.Invoke(signal);

        }

        public Node getRootTask()
        {
            return myRootTask;
        }

        /// <summary>
        /// The tree is looked up by role and name in the AI engine, using the thought's own role
        /// unless customRole is given. A failed lookup is reported through Guard.
        /// </summary>
        public void setRootTaskByName(Str nodeName, Str customRole = null)
        {
            Str role = myRole;
            if (customRole != null)
                role = customRole;
            Node theNode = GameContext.aiEngine.getBTree(role, nodeName);
            Guard.NullLocalVariable(theNode, "Cannot find B3: " + nodeName);
            setRootTask(theNode);
        }

        /// <summary>
        /// The new root is only staged here. think swaps it in and clears the stack at the start of
        /// its next call, so a tree is never replaced in the middle of a traversal.
        /// </summary>
        public void setRootTask(Node rootTask)
        {
            Guard.NullArgument(rootTask, "rootTask");
            myWillReset = true;
            myNewRootTask = rootTask;
        }


        /// <summary>
        /// Callers must push a node's entry before calling its doJob, because nodes read their
        /// state through getCurrentNode. The new entry becomes the current one.
        /// </summary>
        public StackEntry pushStackEntry(Node node, int contextId)
        {

            if (GameContext.DebugMode)
                GameContext.GetLogger(LogLevel.debug)?.Log(myEntity, "AI push: " + node.getName());

            StackEntry entry;
            if (myFreeStackEntries.Count == 0)
            {
                entry = new StackEntry(this);
            }
            else
            {
                entry = myFreeStackEntries.Pop();
                entry._sys_reset(this);
            }
            entry.ContextId = contextId;
            entry.Node = node;

            myCallStack.add(entry);
            myCurrentStackEntry = entry;

            myCallStackListeners.InvokeAll();
            return entry;
        }


        /// <summary>
        /// The top entry goes back to the free pool at once, so the caller must not keep using it.
        /// Current then falls back to the new top, or to null on an empty stack.
        /// </summary>
        public StackEntry popStackEntry(Node node)
        {
            if (GameContext.DebugMode)
                GameContext.GetLogger(LogLevel.debug)?.Log(myEntity, "AI pop: " + node.getName());

            StackEntry entry = myCallStack.retrieve();
            myFreeStackEntries.Push(entry);
            if (entry.Node != node)
            {
                GameContext.GetErrorLogger(LogLevel.error)?.Log("There is bug");
            }

            if (myCallStack.count() > 0)
            {
                myCurrentStackEntry = myCallStack.get();
            }
            else
            {
                myCurrentStackEntry = null;
            }
            myCallStackListeners.InvokeAll();
            return entry;
        }

        public StackEntry getCurrentNode()
        {
            return myCurrentStackEntry;
        }


        private bool myWillReset = false;
        private StackEntry myCurrentStackEntry;
        /// <summary>
        /// Each tick either resumes the saved stack or starts the root. The loop takes the top
        /// frame and calls it with the last result as childResult. The first call gets Running, and
        /// later calls get the result of the frame that just finished. A Running result ends the
        /// tick. Otherwise the frame is removed and the loop moves to the frame below.
        /// </summary>
        public NodeResult think()
        {
            if (Pause || TimeManager.IsPaused)
                return NodeResult.Running;

            // A pending root change or reset is applied here, before anything runs. The whole
            // stack is dropped, so the new root starts with fresh entries.
            if (myWillReset)
            {
                clearCallStack();
                myWillReset = false;
                myRootTask = myNewRootTask;

                if (GameContext.DebugMode)
                {
                    Str treeName = GameContext.aiEngine.getBTreeName(myRole, myRootTask);
                    if (treeName != null)
                        GameContext.GetLogger(LogLevel.debug)?.Log(myEntity, "AI root: " + treeName);
                    else
                        GameContext.GetLogger(LogLevel.debug)?.Log(myEntity, "AI root: NO ROOT");
                }
                myCallStackListeners.InvokeAll();
            }

            var result = NodeResult.Running;
            // This records whether the tick began by resuming. If so, the tick returns Running
            // even when the stack fully unwinds, and the root restarts on the next tick.
            bool res = myCallStack.count() > 0;
            while (myCallStack.count() > 0)
            {
                myCurrentStackEntry = myCallStack.get();
                try
                {
                    result = myCurrentStackEntry.Node.doJob(myEntity, this, myBlackBoard, result);
                }
                catch (Exception e)
                {
                    // A throwing node is treated as Failure, so the unwind continues into its
                    // parents. The current stack is logged as JSON first.
                    JsonSerializer test = new JsonSerializer();
                    serialize(test);
                    Debug.LogError("callstack = " + test.serialize());
                    result = NodeResult.Failure;
                    GameContext.errorManager.registerException(e, "AI node");
                }
                if (_sys_isExecutionAborted)
                {
                    clearCallStack();
                    myCurrentStackEntry = null;
                    break;
                }
                if (result == NodeResult.Running)
                {
                    return NodeResult.Running;
                }
                // The finished frame is removed without going through popStackEntry. The next
                // iteration hands its result to the frame below.
                myCallStack.retrieve();
                if (myCallStack.count() > 0)
                {
                    myCurrentStackEntry = myCallStack.get();
                }
                else
                {
                    myCurrentStackEntry = null;
                }
            }
            _sys_isExecutionAborted = false;
            if (res)
            {
                return NodeResult.Running;
            }

            // This runs only when the stack was empty at the start of the tick. A root that
            // finishes is popped, and a Running root stays for the next tick to resume.
            pushStackEntry(myRootTask, 0);
            var rootResult = myRootTask.doJob(myEntity, this, myBlackBoard);
            if (rootResult != NodeResult.Running)
            {
                popStackEntry(myRootTask);
            }
            return rootResult;
        }

        /// <summary>
        /// Entries are returned to the shared free pool from top to bottom, and then the stack is
        /// emptied.
        /// </summary>
        public void clearCallStack()
        {
            for (int i = myCallStack.count() - 1; i >= 0; i--)
                myFreeStackEntries.Push(myCallStack.get(i));
            myCallStack.clear();
        }

        public int _sys_callStackCount()
        {
            return myCallStack.count();
        }

        public Core.Entity getEntity()
        {
            return myEntity;
        }

        /// <summary>
        /// This re-stages myNewRootTask, the root most recently passed to setRootTask. The next
        /// think clears the stack and restarts from it.
        /// </summary>
        public void reset()
        {
            myWillReset = true;
        }


        public ListenerSet getListeners()
        {
            return myListeners;
        }

        public ListenerSet getCallStackListeners()
        {
            return myCallStackListeners;
        }

        public StackStorage<StackEntry> getStackInfo()
        {
            return myCallStack;
        }


        /// <summary>
        /// Frames are written from the bottom of the stack to the top, so the array order is the
        /// path from the root down to the deepest running node.
        /// </summary>
        public void serialize(JsonSerializer serializer)
        {
            // Before its first think a thought has only the root that setRootTask left pending.
            Str treeName = GameContext.aiEngine.getBTreeName(myRole, myRootTask ?? myNewRootTask);
            serializer.add("root", treeName);
            serializer.add("role", myRole);

            JsonSerializer.Array array = serializer.addArray("callstack");
            for (int i = 0; i < myCallStack.count(); i++)
            {
                StackEntry stackEntry = myCallStack.get(i);
                JsonSerializer item = array.addItem();
                item.add("name", stackEntry.Node.getName());
                item.add("contextId", stackEntry.ContextId);
                item.add("int", stackEntry.Int);
                item.add("float", stackEntry.Float);
                item.add("bool", stackEntry.Bool);
            }
        }

        /// <summary>
        /// Returns the context id of the frame after the given index, or 0 when there is none.
        /// </summary>
        private int getNextContextId(JsonSerializer.Array addArray, int index)
        {
            if (index < addArray.size())
            {
                return addArray.getItem(index).getInt("contextId", 0);
            }
            return 0;
        }


        /// <summary>
        /// Rebuilds the stack by walking down from the root. For each saved frame, it pushes the
        /// current node with the saved context id, sets up its child nodes and restores its scratch
        /// values. It then moves to the child chosen by the next frame's context id. For example,
        /// if the second frame's context id is 2, the root's child with context id 2 becomes the
        /// second node pushed.
        /// </summary>
        public void unSerialize(Core.Entity entity, JsonSerializer serializer)
        {
            // Clearing a pending reset keeps the next think from throwing away the restored stack.
            myWillReset = false;
            myRole = serializer.getStr("role", myRole);
            Str root = serializer.getStr("root");
            Node rootTask = GameContext.aiEngine.getBTree(myRole, root);
            this.myRootTask = rootTask;

            // setup runs after the role is read, so the blackboard and role match the restored
            // state.
            this.setup(entity, myRole);

            JsonSerializer.Array array = serializer.getJsonSerializerArray("callstack");
            for (int i = 0; i < array.size(); i++)
            {
                JsonSerializer item = array.getItem(i);
                int contextId = item.getInt("contextId", 0);
                Thought.StackEntry entry = this.pushStackEntry(rootTask, contextId);
                rootTask.setupNodes(this, entry);
                entry.Int = item.getInt("int", 0);
                entry.Bool = item.getBool("bool", false);
                // The float is read back as a float, so any fractional part saved by serialize is
                // kept.
                entry.Float = item.getFloat("float", 0.0f);
                rootTask = rootTask.getChildByContextId(this, getNextContextId(array, i + 1));
            }
        }
    }
}
