namespace Core
{
    /// <summary>
    /// The game's entity engine, sized for a level's entities and their components.
    /// </summary>
    public class GameWorld : EntityEngine
    {
        public GameWorld(int entityCapacity, int componentCapacity) : base(entityCapacity)
        {
        }
    }
}
