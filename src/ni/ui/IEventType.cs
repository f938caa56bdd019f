namespace ni.ui
{
    /// <summary>
    /// Names a kind of UI event. Each kind is one shared event instance (see EventDispatcher), and
    /// BaseObject keys its capture and bubble listeners by it.
    /// </summary>
    public interface IEventType
    {
    }
}
