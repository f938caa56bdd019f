namespace Animation2
{
    /// <summary>
    /// Holds the level editor's entity groups: the entities that were grouped together, by group
    /// id, so that selecting one of them selects the whole group.
    /// </summary>
    public static class EntityGroups
    {
        public static readonly GroupRegistry myGroups = new GroupRegistry();
    }
}
