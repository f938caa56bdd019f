// Stand-in for Unity's UnityEngine.Camera (Unity can't be had here): an orthographic camera's
// conversions between screen, viewport and world points, real math; it renders nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        private static readonly List<Camera> ourCameras = new List<Camera>();

        public float orthographicSize = 5f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public Color backgroundColor;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public int cullingMask = -1;
        public RenderTexture targetTexture;
        /// <summary>
        /// Starts as identity here, and ResetProjectionMatrix restores identity, while Unity
        /// computes this matrix from the camera's settings.
        /// </summary>
        public Matrix4x4 projectionMatrix = Matrix4x4.identity;

        public Camera()
        {
            ourCameras.Add(this);
        }

        /// <summary>The first enabled camera tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                ourCameras.RemoveAll(c => c.myIsDestroyed);
                return ourCameras.Find(c => c.isActiveAndEnabled && c.CompareTag("MainCamera"));
            }
        }

        public float aspect
        {
            get { return (float) Screen.width / Screen.height; }
        }

        /// <summary>z is the distance in front of the camera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(ScreenToViewportPoint(position));
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            return new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            // Always uses orthographic math, while a Unity camera projects in perspective unless
            // orthographic is set, which it is not by default.
            Vector3 local = new Vector3((position.x * 2f - 1f) * orthographicSize * aspect, (position.y * 2f - 1f) * orthographicSize, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            return new Vector3((local.x / (orthographicSize * aspect) + 1f) * 0.5f * Screen.width, (local.y / orthographicSize + 1f) * 0.5f * Screen.height, local.z);
        }

        /// <summary>From the near plane along the camera's view.</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            position.z = nearClipPlane;
            return new Ray(ScreenToWorldPoint(position), transform.forward);
        }

        public void ResetProjectionMatrix()
        {
            projectionMatrix = Matrix4x4.identity;
        }

        public void Render()
        {
        }
    }
}
