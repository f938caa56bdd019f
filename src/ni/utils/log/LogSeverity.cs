namespace ni.utils.log
{
    /// <summary>
    /// How serious a log entry is. Exception entries carry a System.Exception as their message.
    /// </summary>
    public enum LogSeverity
    {
        Message,
        Warning,
        Error,
        Exception
    }
}
