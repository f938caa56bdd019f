/*
 * An event that carries one object type name, which is read-only after construction.
 */
using ni.events;
using ni.utils.str;

namespace Core
{
    public class ObjectTypeEvent : AbstractEvent
    {
        public readonly Str objectType;

        public ObjectTypeEvent(Str objectType)
        {
            this.objectType = objectType;
        }
    }
}
