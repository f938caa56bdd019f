namespace ni.ui.window.tasks
{
    /// <summary>
    /// The kind of a task, read by name from its "type" field; it decides the tab that shows it.
    /// </summary>
    public enum TaskType
    {
        quest,
        collect,
        hidden,
        Gameplay
    }
}
