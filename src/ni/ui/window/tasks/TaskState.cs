namespace ni.ui.window.tasks
{
    /// <summary>
    /// Where a task is in its life; saved by name.
    /// </summary>
    public enum TaskState
    {
        WaitingForStart,
        WaitingForCompleting,
        Completed,
        TimeIsUp
    }
}
