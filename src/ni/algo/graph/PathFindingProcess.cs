namespace ni.algo.graph
{
    /// <summary>
    /// Where a path search of a PathFindingJob stands: none asked for, running, or done with a
    /// path found.
    /// </summary>
    public enum PathFindingProcess
    {
        None,
        Finding,
        Found
    }
}
