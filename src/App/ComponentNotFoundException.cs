/*
 * Fades a mesh's vertex colours under the cursor. Start paints every vertex opaque black. Each
 * TintNearCursor call then lowers the alpha of the vertices near the point that the cursor's ray
 * hits. Start must run first, because it fills the vertex and colour arrays that TintNearCursor
 * reads and rewrites.
 */
using UnityEngine;

namespace App
{
    public class ComponentNotFoundException : MonoBehaviour
    {
        private Vector3[] vertices;
        private Color[] colors;

        private void Start()
        {
            vertices = GetComponent<MeshFilter>().mesh.vertices;
            colors = new Color[vertices.Length];
            for (int i = 0; i < vertices.Length; i++)
                colors[i] = Color.black;
            GetComponent<MeshFilter>().mesh.colors = colors;
        }

        public void TintNearCursor()
        {
            var radius = 1f;
            RaycastHit hit;
            var ray = GameContext.MainCamera.ScreenPointToRay(ni.ui.WindowManager.getMousePoint());
            // Any collider counts as a hit, not only this object's.
            if (Physics.Raycast(ray, out hit, float.PositiveInfinity))
            {
                for (var i = 0; i < vertices.Length; i++)
                {
                    // Squared world distances are compared with the squared radius. A vertex 0.5
                    // units from the hit gives 0.25, which is below 1, so its alpha becomes
                    // min(current, 0.25); alpha only ever falls.
                    var magnitude = Vector3.SqrMagnitude(transform.TransformPoint(vertices[i]) - hit.point);
                    if (magnitude < radius * radius)
                    {
                        var lerp = Mathf.Min(colors[i].a, magnitude / radius / radius);
                        colors[i].a = lerp;
                    }
                }

                GetComponent<MeshFilter>().mesh.colors = colors;
            }
        }
    }
}
