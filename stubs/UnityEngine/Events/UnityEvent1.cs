// Stand-in for Unity's UnityEngine.Events.UnityEvent<T0> (Unity can't be had here): real; Invoke
// calls the listeners in the order they were added.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> myListeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            myListeners.Add(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            myListeners.Remove(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in myListeners.ToArray())
            {
                call(arg0);
            }
        }
    }
}
