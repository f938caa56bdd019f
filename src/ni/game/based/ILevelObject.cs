namespace ni.game.based
{
    /// <summary>
    /// Marks an object that is a level scene (SceneBaseObject). Nothing is called through it.
    /// </summary>
    public interface ILevelObject
    {
    }
}
