using UnityEngine;

namespace ni.utils.draw
{
    /// <summary>
    /// Debug drawing: lines and circles made of LineRenderers in the scene, and rectangles drawn
    /// on the screen from OnGUI.
    /// </summary>
    public static class DrawUtils
    {
        private const int CIRCLE_SEGMENTS = 64;

        /// <summary>
        /// A new object with a LineRenderer from start to end in world space, of the given widths
        /// at its two ends.
        /// </summary>
        public static LineRenderer createLine(Vector3 start, Vector3 end, float startWidth = 0.01f, float endWidth = 0.01f)
        {
            LineRenderer lineRenderer = new GameObject("line").AddComponent<LineRenderer>();
            lineRenderer.startWidth = startWidth;
            lineRenderer.endWidth = endWidth;
            lineRenderer.positionCount = 2;
            lineRenderer.SetPosition(0, start);
            lineRenderer.SetPosition(1, end);
            return lineRenderer;
        }

        /// <summary>
        /// A new object with a closed LineRenderer around its own origin in its X-Z plane (the
        /// ground plane: turn it -90 degrees about X to face a camera looking along Z), of the
        /// given radius and line width; it follows its transform, so it can be moved and parented.
        /// </summary>
        public static LineRenderer createCircle(float radius, float width)
        {
            LineRenderer lineRenderer = new GameObject("circle").AddComponent<LineRenderer>();
            lineRenderer.useWorldSpace = false;
            lineRenderer.loop = true;
            lineRenderer.startWidth = width;
            lineRenderer.endWidth = width;
            lineRenderer.positionCount = CIRCLE_SEGMENTS;
            for (int i = 0; i < CIRCLE_SEGMENTS; i++)
            {
                float angle = 2f * Mathf.PI * i / CIRCLE_SEGMENTS;
                lineRenderer.SetPosition(i, new Vector3(Mathf.Cos(angle) * radius, 0f, Mathf.Sin(angle) * radius));
            }
            return lineRenderer;
        }

        /// <summary>
        /// The GUI rectangle between two mouse positions, which count y from the bottom of the
        /// screen, where the GUI counts it from the top.
        /// </summary>
        public static Rect getScreenRect(Vector3 screenPosition1, Vector3 screenPosition2)
        {
            screenPosition1.y = Screen.height - screenPosition1.y;
            screenPosition2.y = Screen.height - screenPosition2.y;
            Vector3 topLeft = Vector3.Min(screenPosition1, screenPosition2);
            Vector3 bottomRight = Vector3.Max(screenPosition1, screenPosition2);
            return new Rect(topLeft.x, topLeft.y, bottomRight.x - topLeft.x, bottomRight.y - topLeft.y);
        }

        /// <summary>
        /// Fills the GUI rectangle with the colour; call it from OnGUI.
        /// </summary>
        public static void drawScreenRect(Rect rect, Color color)
        {
            Color previous = GUI.color;
            GUI.color = color;
            GUI.DrawTexture(rect, Texture2D.whiteTexture);
            GUI.color = previous;
        }

        /// <summary>
        /// Draws the edges of the GUI rectangle, thickness wide, inside it; call it from OnGUI.
        /// </summary>
        public static void drawScreenRectBorder(Rect rect, float thickness, Color color)
        {
            drawScreenRect(new Rect(rect.x, rect.y, rect.width, thickness), color);
            drawScreenRect(new Rect(rect.x, rect.y, thickness, rect.height), color);
            drawScreenRect(new Rect(rect.x + rect.width - thickness, rect.y, thickness, rect.height), color);
            drawScreenRect(new Rect(rect.x, rect.y + rect.height - thickness, rect.width, thickness), color);
        }
    }
}
