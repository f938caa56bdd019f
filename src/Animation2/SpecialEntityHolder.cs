namespace Animation2
{
    /// <summary>
    /// Keeps its own record of some of a level's entities, and is told when an entity is added to
    /// or removed from the level.
    /// </summary>
    public interface SpecialEntityHolder
    {
        void entityAdded(Core.Entity entity);

        void entityRemoved(Core.Entity entity);
    }
}
