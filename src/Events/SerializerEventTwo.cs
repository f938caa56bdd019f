/*
 * Declares an empty event type that derives from AbstractEvent.
 */
namespace Events
{
    using ni.events;

    public class SerializerEventTwo : AbstractEvent
    { }
}
