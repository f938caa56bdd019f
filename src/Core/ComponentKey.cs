using App;
using ni.serialization;

namespace Core
{
    /// <summary>
    /// Base of every entity component. An entity keeps its components by the index that
    /// Animation2.TypeRegistry gives their type; a component belongs to one entity at a time. The
    /// virtual methods below are hooks that components override: Reset runs when the component
    /// leaves its entity, serialize and unSerialize run with the entity's own, and
    /// PrepareForSerialization runs on every component before any of them is serialized.
    /// </summary>
    public abstract class ComponentKey
    {
        private Entity myOwner;

        internal void setOwner(Entity owner)
        {
            myOwner = owner;
        }
        public Entity GetOwner() { return myOwner; }
        public Entity getParent() { return myOwner; }

        /// <summary>Takes the component off its entity, which resets it.</summary>
        public void clear()
        {
            if (myOwner != null)
            {
                myOwner.removeComponent(this);
            }
        }

        /// <summary>Writes the component's type to the debug log, for BaseObject.report.</summary>
        public virtual void report()
        {
            GameContext.GetLogger(LogLevel.debug)?.Log("blue", GetType().Name);
        }

        public virtual void Reset() { }
        public virtual void serialize(JsonSerializer serializer) { }
        public virtual void unSerialize(JsonSerializer serializer) { }
        public virtual void PrepareForSerialization() { }

        // Hooks that single components declare as overrides and call themselves.
        public virtual void ClearTrip() { }
        public virtual void EnableAutostart() { }
        public virtual void ClearState() { }
        public virtual void ResetComponent() { }
        public virtual void ClearBases() { }
        public virtual void DestroyAllTweens() { }
        public virtual void ResetDots() { }
        public virtual void Cleanup() { }
    }
}
