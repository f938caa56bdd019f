namespace ni.ai.b3
{
    /// <summary>
    /// Which entity a VariableProvider finds, starting from the entity whose tree runs: itself,
    /// the entity that created it or that it created last (both kept in its blackboard), its
    /// current base, the target of its work order, or an entity kept in its blackboard under a key.
    /// </summary>
    public enum ProviderType
    {
        This,
        Creator,
        NewEntity,
        CurrentBase,
        WorkOrderTarget,
        Blackboard
    }
}
