namespace Collections
{
    /// <summary>
    /// A step of a job chain: takes the previous result (or the error, for a catcher) and the
    /// chain's blackboard and returns the next result (a catcher returns whether it handled the
    /// error). The runner also hands one to a chain's functor as its resolve and reject callbacks.
    /// </summary>
    public delegate object ChainContinuation(object value, Blackboard blackboard);
}
