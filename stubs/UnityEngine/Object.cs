// Stand-in for Unity's UnityEngine.Object (Unity can't be had here): a name, an id, Unity's "a
// destroyed object equals null", and Destroy, which the frame loop carries out at the frame's end.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        private static int ourNextInstanceId;
        private readonly int myInstanceId = ++ourNextInstanceId;
        private string myName = "";
        internal bool myIsDestroyed;

        public string name
        {
            get { return myName; }
            set { myName = value ?? ""; }
        }

        public int GetInstanceID()
        {
            return myInstanceId;
        }

        private static bool isNull(Object o)
        {
            return ReferenceEquals(o, null) || o.myIsDestroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = isNull(a), bNull = isNull(b);
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return !isNull(o);
        }

        public override bool Equals(object other)
        {
            Object o = other as Object;
            return o == this || (other == null && myIsDestroyed);
        }

        public override int GetHashCode()
        {
            return myInstanceId;
        }

        public override string ToString()
        {
            return myName + " (" + GetType().FullName + ")";
        }

        /// <summary>Carried out at the end of the current frame, or after t seconds.</summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (!isNull(obj)) EngineLoop.scheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false)
        {
            if (!isNull(obj)) obj.destroyNow();
        }

        /// <summary>There is one scene here and it is never unloaded, so every object survives.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        internal virtual void destroyNow()
        {
            myIsDestroyed = true;
            GameObject.treeChanged();
        }

        /// <summary>A copy of the object, made a child of parent.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject copy = ((original as Component)?.gameObject ?? (GameObject) (Object) original).cloneTree();
            copy.transform.SetParent(parent, false);
            return original is Component ? (T) (Object) copy.GetComponent(original.GetType()) : (T) (Object) copy;
        }

        /// <summary>The components of that type on active objects.</summary>
        public static Object[] FindObjectsOfType(System.Type type)
        {
            List<Object> found = new List<Object>();
            foreach (GameObject go in EngineLoop.allGameObjects())
            {
                if (!go.activeInHierarchy) continue;
                found.AddRange(go.GetComponents(type));
            }
            return found.ToArray();
        }
    }
}
