namespace Collections
{
    /// <summary>
    /// The work of a job, run by the job and async processors.
    /// </summary>
    public delegate void JobCallback();
}
