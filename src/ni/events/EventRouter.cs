using System;
using System.Collections.Generic;

namespace ni.events
{
    /// <summary>
    /// Routes an event to the listeners registered for its type, in registration order. The type
    /// is the one fireEvent is called with, not a base type: a listener on AbstractEvent hears
    /// nothing. A fire calls the listeners registered when it starts, so one registered during the
    /// fire waits for the next one, while one removed during the fire is skipped if it has not run
    /// yet. A listener may fire events itself, the same type included. A listener that throws is
    /// reported to the error manager, and the rest still run.
    /// </summary>
    public class EventRouter
    {
        /// <summary>
        /// For each event type T, a List of IEventCallbackHolder of T.
        /// </summary>
        private readonly Dictionary<Type, object> myListeners = new Dictionary<Type, object>();
        private ulong myLastId;

        /// <summary>
        /// The callback is held strongly, so lambdas work, and whatever it captures stays alive
        /// until unlisten is called on the returned holder.
        /// </summary>
        public IListenerHolder registerListener<T>(EventCallback<T> callback) where T : AbstractEvent
        {
            myLastId++;
            ListenerHolder<T> holder = new ListenerHolder<T>(this, new StrongEventCallbackHolder<T>(callback, myLastId), myLastId);
            holder.listen();
            return holder;
        }

        public void fireEvent<T>(T evt) where T : AbstractEvent
        {
            List<IEventCallbackHolder<T>> listeners = getListeners<T>(false);
            if (listeners == null || listeners.Count == 0)
            {
                return;
            }

            IEventCallbackHolder<T>[] registered = listeners.ToArray();
            for (int index = 0; index < registered.Length; index++)
            {
                IEventCallbackHolder<T> listener = registered[index];
                // Taken off by an earlier listener of this fire.
                if (!listeners.Contains(listener))
                {
                    continue;
                }

                if (!listener.isAlive())
                {
                    listeners.Remove(listener);
                    continue;
                }

                try
                {
                    listener.invoke(evt);
                }
                catch (Exception exception)
                {
                    App.GameContext.errorManager.registerException(exception, "");
                }
            }
        }

        private void addListener<T>(IEventCallbackHolder<T> callback) where T : AbstractEvent
        {
            List<IEventCallbackHolder<T>> listeners = getListeners<T>(true);
            if (!listeners.Contains(callback))
            {
                listeners.Add(callback);
            }
        }

        private void removeListener<T>(ulong id) where T : AbstractEvent
        {
            List<IEventCallbackHolder<T>> listeners = getListeners<T>(false);
            if (listeners == null)
            {
                return;
            }

            for (int index = 0; index < listeners.Count; index++)
            {
                if (listeners[index].equals(id))
                {
                    listeners.RemoveAt(index);
                    return;
                }
            }
        }

        private List<IEventCallbackHolder<T>> getListeners<T>(bool create) where T : AbstractEvent
        {
            object listeners;
            if (!myListeners.TryGetValue(typeof(T), out listeners) && create)
            {
                listeners = new List<IEventCallbackHolder<T>>();
                myListeners.Add(typeof(T), listeners);
            }

            return (List<IEventCallbackHolder<T>>) listeners;
        }

        private class ListenerHolder<T> : IListenerHolder where T : AbstractEvent
        {
            private readonly EventRouter myRouter;
            private readonly IEventCallbackHolder<T> myCallback;
            private readonly ulong myId;

            public ListenerHolder(EventRouter router, IEventCallbackHolder<T> callback, ulong id)
            {
                myRouter = router;
                myCallback = callback;
                myId = id;
            }

            public void unlisten()
            {
                myRouter.removeListener<T>(myId);
            }

            public void listen()
            {
                myRouter.addListener(myCallback);
            }
        }
    }
}
