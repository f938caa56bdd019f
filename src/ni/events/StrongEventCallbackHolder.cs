/*
 * Keeps an event callback delegate by a strong reference, so its target stays reachable while the
 * holder exists and isAlive always reports true. equals matches the numeric id given at
 * construction, and getTarget exposes the stored delegate.
 */
using ni.utils.debug;

namespace ni.events
{
    internal class StrongEventCallbackHolder<T> : IEventCallbackHolder<T> where T : AbstractEvent
    {
        private readonly EventCallback<T> myTarget;
        private readonly ulong __id;

        public StrongEventCallbackHolder(EventCallback<T> target, ulong id )
        {
            myTarget = target;
            __id = id;
        }

        public bool isAlive()
        {
            return true;
        }
        
        public void invoke(T evt)
        {
            myTarget.Invoke(evt);
        }
        
        public bool equals(ulong id)
        {
            return __id == id;
        }
        
        public EventCallback<T> getTarget()
        {
            return myTarget;
        }
    }
}
