// Stand-in for Unity's UnityEngine.BoxCollider (Unity can't be had here): a box in the object's local space.
namespace UnityEngine
{
    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        internal override Bounds worldBounds()
        {
            return toWorld(center, size);
        }
    }
}
