namespace ni.game.based
{
    /// <summary>
    /// Called for each child of type T while BaseObject.forEachChildren walks the children;
    /// returning false stops the walk.
    /// </summary>
    public delegate bool ChildVisitor<T>(T child);
}
