namespace Core
{
    /// <summary>
    /// Work that the entity engine runs every frame, in the order the systems were added.
    /// </summary>
    public abstract class EntitySystem
    {
        protected EntityEngine myEngine;

        public virtual void addedToEngine(EntityEngine engine)
        {
            myEngine = engine;
        }

        public abstract void update(float deltaTime);
    }
}
