namespace Collections
{
    /// <summary>
    /// What a chain job reports back to its runner: a step's result or error, a caught error, or
    /// the end of the job.
    /// </summary>
    public delegate void ChainAction(object value);
}
