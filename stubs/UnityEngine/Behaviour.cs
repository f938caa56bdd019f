// Stand-in for Unity's UnityEngine.Behaviour (Unity can't be had here): a component that can be
// enabled and disabled; OnEnable/OnDisable run as the flag changes on an active object.
namespace UnityEngine
{
    public class Behaviour : Component
    {
        private bool myEnabled = true;

        public bool enabled
        {
            get { return myEnabled; }
            set
            {
                if (value == myEnabled) return;
                bool wasRunning = isActiveAndEnabled;
                myEnabled = value;
                if (wasRunning != isActiveAndEnabled) EngineLoop.enabledChanged(this, !wasRunning);
            }
        }

        public bool isActiveAndEnabled
        {
            get { return myEnabled && !myIsDestroyed && myGameObject != null && myGameObject.activeInHierarchy; }
        }
    }
}
