namespace ni.ai.b3
{
    /// <summary>
    /// What a behaviour-tree node reports for one tick: done well, done badly, or not done yet
    /// (the node stays on the thought's call stack and is resumed next tick).
    /// </summary>
    public enum NodeResult
    {
        Success,
        Failure,
        Running
    }
}
