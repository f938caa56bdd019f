namespace ni.events
{
    /// <summary>
    /// A hook with no arguments, such as a destroy handler.
    /// </summary>
    public delegate void HookHandler();
}
