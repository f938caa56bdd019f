// Stand-in for Unity's UnityEngine.Events.UnityEvent (Unity can't be had here): real; Invoke calls
// the listeners in the order they were added.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        private readonly List<UnityAction> myListeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            myListeners.Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            myListeners.Remove(call);
        }

        public void Invoke()
        {
            foreach (UnityAction call in myListeners.ToArray())
            {
                call();
            }
        }
    }
}
