// Stand-in for Unity's UnityEngine.Component (Unity can't be had here): a part of a GameObject,
// reaching its object, transform and sibling components.

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject myGameObject;

        public GameObject gameObject
        {
            get { return myGameObject; }
        }

        public Transform transform
        {
            get { return myGameObject.transform; }
        }

        public new string name
        {
            get { return myGameObject.name; }
            set { myGameObject.name = value; }
        }

        public bool CompareTag(string value)
        {
            return myGameObject.CompareTag(value);
        }

        public T GetComponent<T>()
        {
            return myGameObject.GetComponent<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return myGameObject.GetComponentsInChildren<T>(includeInactive);
        }

        /// <summary>
        /// Only the first type of each attribute is added here; Unity also adds the second and
        /// third types that a RequireComponent may name.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            return myGameObject.GetComponentInParent<T>();
        }

        internal override void destroyNow()
        {
            if (myIsDestroyed) return;
            EngineLoop.componentDestroyed(this);
            base.destroyNow();
            myGameObject.myComponents.Remove(this);
        }

        internal virtual Component cloneComponent()
        {
            Component copy = (Component) MemberwiseClone();
            copy.myIsDestroyed = false;
            return copy;
        }
    }
}
