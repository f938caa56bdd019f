// Stand-in for Unity's UnityEngine.Rigidbody (Unity can't be had here): simulates nothing; its position is the object's.
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public Vector3 position
        {
            get { return transform.position; }
        }

        public Quaternion rotation
        {
            get { return transform.rotation; }
        }

        /// <summary>Nothing is simulated here, so the torque moves nothing.</summary>
        public void AddTorque(Vector3 torque)
        {
        }
    }
}
