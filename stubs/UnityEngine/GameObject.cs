// Stand-in for Unity's UnityEngine.GameObject (Unity can't be had here): the object tree's node,
// with its active flag, tag, layer and components; Awake/OnEnable/OnDisable run as in Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> myComponents = new List<Component>();
        private bool myActiveSelf = true;
        private Transform myTransform;
        // activeInHierarchy as of the tree's last change (a frame asks it of every behaviour many times).
        private static int ourTreeVersion;
        private int myActiveVersion = -1;
        private bool myActiveInHierarchy;

        /// <summary>
        /// A plain field with no range check, so any int is kept here, while Unity rejects a layer
        /// outside 0 to 31 with an error.
        /// </summary>
        public int layer;
        public string tag = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            myTransform = new Transform();
            attach(myTransform);
            EngineLoop.register(this);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        public Transform transform
        {
            get { return myTransform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return myActiveSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (myActiveVersion != ourTreeVersion)
                {
                    myActiveInHierarchy = myActiveSelf && !myIsDestroyed && (myTransform.parent == null || myTransform.parent.gameObject.activeInHierarchy);
                    myActiveVersion = ourTreeVersion;
                }
                return myActiveInHierarchy;
            }
        }

        /// <summary>An active flag, a parent or a destroy changed: activeInHierarchy is worked out anew.</summary>
        internal static void treeChanged()
        {
            ourTreeVersion++;
        }

        public void SetActive(bool value)
        {
            if (value == myActiveSelf) return;
            bool wasActive = activeInHierarchy;
            myActiveSelf = value;
            treeChanged();
            if (wasActive != activeInHierarchy) EngineLoop.activeChanged(this, !wasActive);
        }

        public bool CompareTag(string value)
        {
            return tag == value;
        }

        private void attach(Component component)
        {
            component.myGameObject = this;
            myComponents.Add(component);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T) AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            // As in Unity, the components that the type requires come first.
            foreach (RequireComponent required in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                // Only the first type of each attribute is added here; Unity also adds the second
                // and third types that a RequireComponent may name.
                if (GetComponent(required.m_Type0) == null) AddComponent(required.m_Type0);
            }
            Component component = (Component) Activator.CreateInstance(componentType, true);
            // Any Transform type takes over here, a plain Transform too; Unity refuses a second
            // plain Transform and returns null.
            if (component is Transform newTransform)
            {
                // A RectTransform takes the place of the plain Transform, keeping its place in the tree.
                myComponents.Remove(myTransform);
                newTransform.takeOver(myTransform);
                myTransform = newTransform;
            }
            attach(component);
            // What Unity does on adding these: the particle system brings its renderer, the
            // mesh collider takes the object's mesh.
            (component as MeshCollider)?.onAdded();
            (component as ParticleSystem)?.onAdded();
            EngineLoop.componentAdded(component);
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in myComponents)
            {
                if (c is T found && !c.myIsDestroyed) return found;
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in myComponents)
            {
                if (type.IsInstanceOfType(c) && !c.myIsDestroyed) return c;
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            foreach (Component c in myComponents)
            {
                if (c is T t && !c.myIsDestroyed) found.Add(t);
            }
            return found.ToArray();
        }

        public Component[] GetComponents(Type type)
        {
            return Array.FindAll(myComponents.ToArray(), c => type.IsInstanceOfType(c) && !c.myIsDestroyed);
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        /// <summary>This object first, then its children depth first.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            collect(found, includeInactive);
            return found.ToArray();
        }

        private void collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            found.AddRange(GetComponents<T>());
            for (int i = 0; i < myTransform.childCount; i++)
            {
                myTransform.GetChild(i).gameObject.collect(found, includeInactive);
            }
        }

        /// <summary>
        /// Parents are searched whether active or not here, and Component's GetComponentInParent
        /// comes here too; Unity's default returns only components on active GameObjects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = myTransform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        /// <summary>An active object by name, or by a path such as "a/b" from a root.</summary>
        public static GameObject Find(string name)
        {
            string[] path = name.Trim('/').Split('/');
            foreach (GameObject go in EngineLoop.allGameObjects())
            {
                if (!go.activeInHierarchy || go.name != path[path.Length - 1]) continue;
                Transform t = go.transform;
                int i = path.Length - 2;
                for (; i >= 0 && t.parent != null && t.parent.name == path[i]; i--) t = t.parent;
                if (i < 0 && (!name.StartsWith("/") || t.parent == null)) return go;
            }
            return null;
        }

        internal override void destroyNow()
        {
            if (myIsDestroyed) return;
            for (int i = myTransform.childCount - 1; i >= 0; i--)
            {
                myTransform.GetChild(i).gameObject.destroyNow();
            }
            foreach (Component c in myComponents.ToArray())
            {
                c.destroyNow();
            }
            myTransform.SetParent(null);
            base.destroyNow();
            EngineLoop.unregister(this);
        }

        /// <summary>A copy of this object with copies of its components and children.</summary>
        internal GameObject cloneTree()
        {
            GameObject copy = new GameObject(name + "(Clone)");
            copy.myActiveSelf = myActiveSelf;
            copy.layer = layer;
            copy.tag = tag;
            copy.myTransform.localPosition = myTransform.localPosition;
            copy.myTransform.localRotation = myTransform.localRotation;
            copy.myTransform.localScale = myTransform.localScale;
            foreach (Component c in myComponents)
            {
                if (c is Transform) continue;
                Component clone = c.cloneComponent();
                copy.attach(clone);
                EngineLoop.componentAdded(clone);
            }
            for (int i = 0; i < myTransform.childCount; i++)
            {
                // Each child copy also gets "(Clone)" added to its name through cloneTree; Unity's
                // Instantiate adds it only to the root copy.
                myTransform.GetChild(i).gameObject.cloneTree().transform.SetParent(copy.myTransform, false);
            }
            return copy;
        }
    }
}
