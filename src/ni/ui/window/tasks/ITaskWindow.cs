namespace ni.ui.window.tasks
{
    /// <summary>
    /// Marks a window that lists the level's tasks (TasksWindow).
    /// </summary>
    public interface ITaskWindow
    {
    }
}
