// Stand-in for Unity's UnityEngine.Transform (Unity can't be had here): the object tree's links
// (parent, ordered children) and local/world position, rotation and scale, real math.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        private Transform myParent;
        private readonly List<Transform> myChildren = new List<Transform>();
        private Vector3 myLocalPosition = Vector3.zero;
        private Quaternion myLocalRotation = Quaternion.identity;
        private Vector3 myLocalScale = Vector3.one;

        public Vector3 localPosition
        {
            get { return myLocalPosition; }
            set { myLocalPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return myLocalRotation; }
            set { myLocalRotation = value; }
        }

        public Vector3 localScale
        {
            get { return myLocalScale; }
            set { myLocalScale = value; }
        }

        public Vector3 localEulerAngles
        {
            get { return myLocalRotation.eulerAngles; }
            set { myLocalRotation = Quaternion.Euler(value); }
        }

        public Vector3 position
        {
            get { return myParent == null ? myLocalPosition : myParent.TransformPoint(myLocalPosition); }
            set { myLocalPosition = myParent == null ? value : myParent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return myParent == null ? myLocalRotation : myParent.rotation * myLocalRotation; }
            set { myLocalRotation = myParent == null ? value : Quaternion.Inverse(myParent.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 lossyScale
        {
            // The scales are multiplied axis by axis, and the parents' rotations are ignored. In
            // Unity, lossyScale comes from the full matrix, so a rotated, non-uniformly scaled
            // parent gives it a different value.
            get { return myParent == null ? myLocalScale : scale(myParent.lossyScale, myLocalScale); }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
        }

        public Matrix4x4 localToWorldMatrix
        {
            get { return Matrix4x4.TRS(position, rotation, lossyScale); }
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 worldPosition, worldScale;
            Quaternion worldRotation;
            world(out worldPosition, out worldRotation, out worldScale);
            return worldPosition + worldRotation * scale(worldScale, point);
        }

        /// <summary>position, rotation and lossyScale in one walk up the tree (each alone walks it again for every level).</summary>
        internal void world(out Vector3 worldPosition, out Quaternion worldRotation, out Vector3 worldScale)
        {
            if (myParent == null)
            {
                worldPosition = myLocalPosition;
                worldRotation = myLocalRotation;
                worldScale = myLocalScale;
                return;
            }
            Vector3 parentPosition, parentScale;
            Quaternion parentRotation;
            myParent.world(out parentPosition, out parentRotation, out parentScale);
            worldPosition = parentPosition + parentRotation * scale(parentScale, myLocalPosition);
            worldRotation = parentRotation * myLocalRotation;
            worldScale = scale(parentScale, myLocalScale);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 s = lossyScale;
            Vector3 p = Quaternion.Inverse(rotation) * (point - position);
            return new Vector3(divide(p.x, s.x), divide(p.y, s.y), divide(p.z, s.z));
        }

        internal static Vector3 scale(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        }

        private static float divide(float a, float b)
        {
            return b == 0f ? 0f : a / b;
        }

        public Transform parent
        {
            get { return myParent; }
            set { SetParent(value); }
        }

        public Transform root
        {
            get { return myParent == null ? this : myParent.root; }
        }

        public int childCount
        {
            get { return myChildren.Count; }
        }

        public Transform GetChild(int index)
        {
            return myChildren[index];
        }

        public void SetParent(Transform newParent)
        {
            SetParent(newParent, true);
        }

        /// <summary>With worldPositionStays the object keeps its world position, rotation and scale.</summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            // Nothing here stops a transform from becoming a parent of its own ancestor, which
            // Unity refuses.
            if (newParent == myParent) return;
            bool wasActive = myGameObject != null && myGameObject.activeInHierarchy;
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            // A rect keeps its anchored position in the new parent's rect, as in Unity.
            RectTransform rectTransform = this as RectTransform;
            Vector2 anchoredPosition = rectTransform == null ? Vector2.zero : rectTransform.anchoredPosition;
            myParent?.myChildren.RemoveAt(myParent.myChildren.LastIndexOf(this));
            myParent = newParent;
            myParent?.myChildren.Add(this);
            GameObject.treeChanged();
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                Vector3 parentScale = myParent == null ? Vector3.one : myParent.lossyScale;
                myLocalScale = new Vector3(divide(worldScale.x, parentScale.x), divide(worldScale.y, parentScale.y), divide(worldScale.z, parentScale.z));
            }
            else if (rectTransform != null)
            {
                rectTransform.anchoredPosition = anchoredPosition;
            }
            if (myGameObject != null && wasActive != myGameObject.activeInHierarchy) EngineLoop.activeChanged(myGameObject, !wasActive);
        }

        public void SetSiblingIndex(int index)
        {
            // A root transform keeps its place here. Unity instead reorders the root objects of
            // the scene.
            if (myParent == null) return;
            myParent.myChildren.Remove(this);
            myParent.myChildren.Insert(Mathf.Clamp(index, 0, myParent.myChildren.Count), this);
        }

        public IEnumerator GetEnumerator()
        {
            // This enumerates a copy of the child list taken now, so children moved during the
            // loop are still all visited. Unity's enumerator reads the live child list by index.
            return myChildren.ToArray().GetEnumerator();
        }

        /// <summary>Takes the place of another transform in the tree (a RectTransform replacing the plain one).</summary>
        internal void takeOver(Transform old)
        {
            myLocalPosition = old.myLocalPosition;
            myLocalRotation = old.myLocalRotation;
            myLocalScale = old.myLocalScale;
            myParent = old.myParent;
            if (myParent != null) myParent.myChildren[myParent.myChildren.IndexOf(old)] = this;
            myChildren.AddRange(old.myChildren);
            foreach (Transform child in myChildren) child.myParent = this;
            old.myChildren.Clear();
            old.myParent = null;
            GameObject.treeChanged();
        }
    }
}
