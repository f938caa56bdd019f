/*
 * An event with no payload, so it carries only its type.
 */
using ni.events;

namespace Core
{
    public class EmptyEventC : AbstractEvent
    {
        public EmptyEventC()
        {
        }
    }
}
