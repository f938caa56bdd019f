/*
 * Stores an event callback as its method plus a weak reference to its target object, so the holder
 * does not keep the listener alive by itself. isAlive reports whether that target is still
 * reachable, and invoke rebuilds a delegate bound to the current target on every call. equals
 * matches the id given at construction.
 */
using ni.utils.debug;
using System;
using System.Reflection;

namespace ni.events
{
    internal class WeakEventCallbackHolder<T> : IEventCallbackHolder<T> where T : AbstractEvent
    {
        private readonly WeakReference myReference;
        private readonly MethodInfo myMethod;
        private readonly ulong __id;

        public WeakEventCallbackHolder(EventCallback<T> target, ulong id )
        {
            __id = id;
            Guard.NullLocalVariable(target.Method, "target.Method");
            Guard.NullLocalVariable(target.Target, "target.Target: Probably lambda is used for listening. Please, use member method");
            myMethod = target.Method;
            myReference = new WeakReference(target.Target);
        }

        public bool isAlive()
        {
            return myReference.IsAlive;
        }
        
        public void invoke(T evt)
        {
            var callback =
                (EventCallback<T>)Delegate.CreateDelegate(typeof(EventCallback<T>), myReference.Target, myMethod, true);

            callback?.Invoke(evt);
        }
        
        public bool equals(ulong id)
        {
            return __id == id;
        }
    }
}
