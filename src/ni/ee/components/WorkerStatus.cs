namespace ni.ee.components
{
    /// <summary>
    /// Which of its role's worker lists a worker is in (UnitWorkComponent.ApplyWorkerStatus):
    /// parked at a base, busy out of base, free out of base, or locked (counted as busy). None is
    /// the default a saved component without a value loads as.
    /// </summary>
    public enum WorkerStatus
    {
        None,
        AtBase,
        OutOfBase,
        FreeOutOfBase,
        Locked
    }
}
