namespace ni.ee.components
{
    /// <summary>
    /// Where a worker is in its unit of work (UnitWorkComponent.myWorkingProcess): the work
    /// actions, then the finishing animation, or being stopped. None is the default a saved
    /// component without a value loads as.
    /// </summary>
    public enum WorkingProcess
    {
        None,
        Idle,
        WaitStart,
        ActionsRunning,
        ActionsComplete,
        AnimationRunning,
        AnimationComplete,
        Stopping,
        Stopped
    }
}
