/*
 * A handler that takes one event of type T, which must derive from AbstractEvent.
 */
namespace ni.events
{
    public delegate void EventCallback<T>(T evt) where T : AbstractEvent;
}
