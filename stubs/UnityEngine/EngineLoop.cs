// Stand-in only, no Unity counterpart (Unity can't be had here): the scene's objects and the frame
// loop that Unity's player loop runs. RunFrame advances Time by one frame, calls Start once before
// a behaviour's first Update, then Update, LateUpdate and OnGUI (once a frame) on every active and
// enabled behaviour, then carries out the frame's Destroy calls. The host (host/) drives it.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        public const float FrameSeconds = 1f / 60f;

        private static readonly List<GameObject> ourObjects = new List<GameObject>();
        private static readonly List<MonoBehaviour> ourBehaviours = new List<MonoBehaviour>();
        private static readonly List<Collider> ourColliders = new List<Collider>();
        private static readonly List<KeyValuePair<Object, float>> ourDestroyQueue = new List<KeyValuePair<Object, float>>();
        private static readonly Dictionary<string, MethodInfo> ourMessages = new Dictionary<string, MethodInfo>();

        internal static void register(GameObject go)
        {
            ourObjects.Add(go);
        }

        // Destroyed objects and behaviours leave the lists at the next look, all at once (one by one
        // is a search of the whole list each).
        private static bool ourObjectsDestroyed, ourBehavioursDestroyed;

        internal static void unregister(GameObject go)
        {
            ourObjectsDestroyed = true;
        }

        /// <summary>Every live object, in the order they were made.</summary>
        public static GameObject[] allGameObjects()
        {
            if (ourObjectsDestroyed) ourObjects.RemoveAll(go => go.myIsDestroyed);
            ourObjectsDestroyed = false;
            return ourObjects.ToArray();
        }

        /// <summary>Every collider, in the order of their objects (Physics' raycasts test only these).</summary>
        internal static List<Collider> colliders()
        {
            return ourColliders;
        }

        /// <summary>The objects at the top of the tree, as Unity's hierarchy shows them.</summary>
        public static GameObject[] rootObjects()
        {
            return Array.FindAll(allGameObjects(), go => go.transform.parent == null);
        }

        public static void RunFrame()
        {
            Time.advance(FrameSeconds);
            if (ourBehavioursDestroyed) ourBehaviours.RemoveAll(mb => mb.myIsDestroyed);
            ourBehavioursDestroyed = false;
            MonoBehaviour[] behaviours = ourBehaviours.ToArray();
            foreach (MonoBehaviour mb in behaviours)
            {
                if (mb.isActiveAndEnabled && !mb.myStarted)
                {
                    mb.myStarted = true;
                    send(mb, "Start");
                }
            }
            foreach (MonoBehaviour mb in behaviours)
            {
                if (mb.isActiveAndEnabled && mb.myStarted) send(mb, "Update");
            }
            foreach (MonoBehaviour mb in behaviours)
            {
                if (mb.isActiveAndEnabled && mb.myStarted) send(mb, "LateUpdate");
            }
            foreach (MonoBehaviour mb in behaviours)
            {
                if (mb.isActiveAndEnabled && mb.myStarted) send(mb, "OnGUI");
            }
            GUILayout.endFrame();
            foreach (KeyValuePair<Object, float> entry in ourDestroyQueue.ToArray())
            {
                if (entry.Value > Time.time) continue;
                ourDestroyQueue.Remove(entry);
                if (entry.Key) entry.Key.destroyNow();
            }
            Input.endFrame();
        }

        internal static void scheduleDestroy(Object obj, float delay)
        {
            ourDestroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        internal static void componentAdded(Component component)
        {
            if (component is Collider collider)
            {
                int at = ourColliders.Count;
                while (at > 0 && ourColliders[at - 1].gameObject.GetInstanceID() > collider.gameObject.GetInstanceID()) at--;
                ourColliders.Insert(at, collider);
            }
            MonoBehaviour mb = component as MonoBehaviour;
            if (mb == null) return;
            ourBehaviours.Add(mb);
            if (mb.gameObject.activeInHierarchy) wake(mb);
        }

        private static void wake(MonoBehaviour mb)
        {
            if (!mb.myAwoken)
            {
                mb.myAwoken = true;
                send(mb, "Awake");
            }
            if (mb.isActiveAndEnabled) send(mb, "OnEnable");
        }

        /// <summary>An object and the children that follow it became active or inactive.</summary>
        internal static void activeChanged(GameObject go, bool nowActive)
        {
            foreach (Component c in go.myComponents.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb.myIsDestroyed) continue;
                if (nowActive) wake(mb);
                else if (mb.enabled && mb.myAwoken) send(mb, "OnDisable");
            }
            Transform t = go.transform;
            for (int i = 0; i < t.childCount; i++)
            {
                GameObject child = t.GetChild(i).gameObject;
                if (child.activeSelf) activeChanged(child, nowActive);
            }
        }

        internal static void enabledChanged(Behaviour behaviour, bool nowRunning)
        {
            MonoBehaviour mb = behaviour as MonoBehaviour;
            if (mb == null) return;
            if (nowRunning) wake(mb);
            else send(mb, "OnDisable");
        }

        internal static void componentDestroyed(Component component)
        {
            if (component is Collider) ourColliders.Remove((Collider) component);
            MonoBehaviour mb = component as MonoBehaviour;
            if (mb == null) return;
            if (mb.isActiveAndEnabled) send(mb, "OnDisable");
            if (mb.myAwoken) send(mb, "OnDestroy");
            ourBehavioursDestroyed = true;
        }

        /// <summary>Calls the behaviour's own method of that name, as Unity does; an exception is logged, as Unity does.</summary>
        private static void send(MonoBehaviour mb, string message)
        {
            Type type = mb.GetType();
            string key = type.AssemblyQualifiedName + ":" + message;
            MethodInfo method;
            if (!ourMessages.TryGetValue(key, out method))
            {
                for (Type t = type; method == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                ourMessages[key] = method;
            }
            if (method == null) return;
            try
            {
                method.Invoke(mb, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }
    }
}
