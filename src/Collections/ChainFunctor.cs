namespace Collections
{
    /// <summary>
    /// The body of a chain job: it calls resolve with its result or reject with its error.
    /// </summary>
    public delegate void ChainFunctor(ChainContinuation resolve, ChainContinuation reject);
}
