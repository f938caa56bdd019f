/*
 * Keeps the thoughts of one entity, each a Thought registered under a name such as main or second.
 * SetupThought creates or reuses the named thought, binds it to the owner entity and the named
 * tree, and sets its root task; Think then advances every registered thought. The pause and
 * execution-aborted flags are stored here and copied to each existing thought when set. serialize
 * and unSerialize save and restore the thoughts by name.
 */
using Core;
using Events;
using ni.ai.b3;
using ni.utils.str;
using ComponentKey = Core.ComponentKey;

namespace Spots
{
    public class ThoughtComponent : ComponentKey
    {
        private bool myExecutionAborted;
        public static readonly int index = Animation2.TypeRegistry.getInfo(typeof(ThoughtComponent)).getIndex();
        public static readonly Str MAIN_THOUGHT = Str.create("main");
        public static readonly Str SECOND_THOUGHT = Str.create("second");
        /// <summary>
        /// Keyed by thought name, so a name maps to at most one Thought, which GetOrCreateThought
        /// creates on first use.
        /// </summary>
        private readonly KeyedRegistry<Str, Thought> myThoughts = new KeyedRegistry<Str, Thought>(false);
        private bool myPaused;
        private Str myName = Str.Empty;

        public bool ExecutionAborted() {
            return this.myExecutionAborted;
        }

        /// <summary>
        /// Only thoughts present now get the flag; a thought created later is not updated by this
        /// call.
        /// </summary>
        public void SetExecutionAborted(bool aborted) {
            this.myExecutionAborted = aborted;
            for (int index = this.myThoughts.GetCount() - 1; index >= 0; --index)
                this.myThoughts.GetItem(index)._sys_isExecutionAborted = aborted;
        }

        public void SetupMainThought(Str treeName, Str rootTaskName) {
            this.SetupThought(ThoughtComponent.MAIN_THOUGHT, treeName, rootTaskName);
        }

        /// <summary>
        /// Calling again with an existing name reuses that Thought and sets it up with the new tree
        /// and root task. The owner must exist.
        /// </summary>
        public void SetupThought(Str thoughtName, Str treeName, Str rootTaskName) {
            Thought thought = this.GetOrCreateThought(thoughtName);
            thought.setup(base.GetOwner().getEntity(), treeName);
            thought.setRootTaskByName(rootTaskName, null);
        }

        private Thought GetOrCreateThought(Str thoughtName) {
            Thought thought = this.myThoughts.Get(thoughtName);
            if (thought == null) {
                thought = new Thought();
                this.myThoughts.Put(thoughtName, thought);
            }
            return thought;
        }

        public Thought GetMainThought() {
            return this.GetThought(ThoughtComponent.MAIN_THOUGHT);
        }

        public Thought GetThought(Str thoughtName) {
            return this.myThoughts.Get(thoughtName);
        }

        public bool Paused() {
            return this.myPaused;
        }

        public void SetPaused(bool paused) {
            this.myPaused = paused;
            // As with the abort flag, a thought created after this call is not updated.
            for (int index = this.myThoughts.GetCount() - 1; index >= 0; --index)
                this.myThoughts.GetItem(index).Pause = paused;
        }

        /// <summary>
        /// Each thought's call stack is cleared before the registry drops them; the
        /// execution-aborted flag is left as is.
        /// </summary>
        public override void Reset() {
            for (int index = this.myThoughts.GetCount() - 1; index >= 0; --index)
                this.myThoughts.GetItem(index).clearCallStack();
            this.myThoughts.Clear();
            this.myName = Str.Empty;
            this.myPaused = false;
        }

        public Str Name() {
            return this.myName;
        }

        public void SetName(Str name) {
            this.myName = name;
        }

        public override void serialize(ni.serialization.JsonSerializer json) {
            base.serialize(json);
            // Writes only each thought under its name; myName and the pause and abort flags are
            // not saved.
            ni.serialization.JsonSerializer.Array array = json.addArray("thoughts", null);
            for (int index = 0; index < this.myThoughts.GetCount(); ++index) {
                ni.serialization.JsonSerializer itemNoArray = array.addItem();
                itemNoArray.add("thoughtName", this.myThoughts.GetKey(index));
                this.myThoughts.GetItem(index).serialize(itemNoArray);
            }
        }

        public override void unSerialize(ni.serialization.JsonSerializer json) {
            base.unSerialize(json);
            ni.serialization.JsonSerializer.Array jsonSerializerArray = json.getJsonSerializerArray("thoughts");
            if (jsonSerializerArray == null)
                return;
            for (int i = 0; i < jsonSerializerArray.size(); ++i) {
                ni.serialization.JsonSerializer jsonSerializer = jsonSerializerArray.getItem(i);
                Str name = jsonSerializer.getStr("thoughtName");
                // Loads into an existing thought of the same name or into a new one, so thoughts
                // missing from the data stay registered.
                this.GetOrCreateThought(name).unSerialize(base.GetOwner().getEntity(), jsonSerializer);
            }
        }

        /// <summary>
        /// Ticks thoughts from the highest index down. Think does not check myPaused itself;
        /// SetPaused passes the flag to each thought instead.
        /// </summary>
        public void Think() {
            for (int index = this.myThoughts.GetCount() - 1; index >= 0; --index)
                this.myThoughts.GetItem(index).think();
        }
    }
}
