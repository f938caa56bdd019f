// Stand-in for Unity's UnityEngine.RectTransform (Unity can't be had here): a transform with a
// rectangle. Anchors, pivot, sizeDelta and anchoredPosition follow Unity's math against the parent's
// rect; the transform's localPosition holds the result, so a position set either way reads back.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1
        }

        private Vector2 myAnchorMin = new Vector2(0.5f, 0.5f);
        private Vector2 myAnchorMax = new Vector2(0.5f, 0.5f);
        private Vector2 myPivot = new Vector2(0.5f, 0.5f);
        private Vector2 mySizeDelta = new Vector2(100f, 100f);

        public Vector2 anchorMin
        {
            get { return myAnchorMin; }
            set { Vector2 v = value; keepLayout(() => myAnchorMin = v); }
        }

        public Vector2 anchorMax
        {
            get { return myAnchorMax; }
            set { Vector2 v = value; keepLayout(() => myAnchorMax = v); }
        }

        public Vector2 pivot
        {
            get { return myPivot; }
            set { Vector2 v = value; keepLayout(() => myPivot = v); }
        }

        /// <summary>The root canvas's rect is the screen, as Unity drives it.</summary>
        public Vector2 sizeDelta
        {
            get
            {
                Canvas canvas = gameObject == null ? null : gameObject.GetComponent<Canvas>();
                if (canvas != null && canvas.isRootCanvas && canvas.renderMode != RenderMode.WorldSpace)
                {
                    return new Vector2(Screen.width, Screen.height);
                }
                return mySizeDelta;
            }
            set { Vector2 v = value; keepLayout(() => mySizeDelta = v); }
        }

        /// <summary>The pivot's place relative to the anchors' reference point in the parent's rect.</summary>
        public Vector2 anchoredPosition
        {
            get { return (Vector2) localPosition - anchorReference(); }
            set
            {
                Vector2 p = value + anchorReference();
                localPosition = new Vector3(p.x, p.y, localPosition.z);
            }
        }

        /// <summary>The rectangle in the transform's own space, the pivot at the origin.</summary>
        public Rect rect
        {
            get
            {
                Vector2 size = sizeDelta + parentRect().size * (myAnchorMax - myAnchorMin);
                return new Rect(-myPivot.x * size.x, -myPivot.y * size.y, size.x, size.y);
            }
        }

        /// <summary>The lower left corner relative to the lower left anchor.</summary>
        public Vector2 offsetMin
        {
            get { return anchoredPosition - sizeDelta * myPivot; }
            set
            {
                Vector2 offset = value - offsetMin;
                Vector2 position = anchoredPosition;
                sizeDelta -= offset;
                anchoredPosition = position + offset * (Vector2.one - myPivot);
            }
        }

        /// <summary>The upper right corner relative to the upper right anchor.</summary>
        public Vector2 offsetMax
        {
            get { return anchoredPosition + sizeDelta * (Vector2.one - myPivot); }
            set
            {
                Vector2 offset = value - offsetMax;
                Vector2 position = anchoredPosition;
                sizeDelta += offset;
                anchoredPosition = position + offset * myPivot;
            }
        }

        /// <summary>Gives the rect that size along the axis, keeping the anchors.</summary>
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int) axis;
            Vector2 delta = sizeDelta;
            float parentSize = i == 0 ? parentRect().width : parentRect().height;
            float anchorSpan = i == 0 ? myAnchorMax.x - myAnchorMin.x : myAnchorMax.y - myAnchorMin.y;
            if (i == 0) delta.x = size - parentSize * anchorSpan;
            else delta.y = size - parentSize * anchorSpan;
            sizeDelta = delta;
        }

        private Rect parentRect()
        {
            RectTransform p = parent as RectTransform;
            return p == null ? new Rect(0f, 0f, 0f, 0f) : p.rect;
        }

        /// <summary>Where in the parent's space the anchors put the pivot when anchoredPosition is zero.</summary>
        private Vector2 anchorReference()
        {
            Rect r = parentRect();
            Vector2 anchor = myAnchorMin + (myAnchorMax - myAnchorMin) * myPivot;
            return new Vector2(r.x + r.width * anchor.x, r.y + r.height * anchor.y);
        }

        /// <summary>
        /// Makes a change to this rect's anchors, pivot or size while this object and every rect below
        /// it keep their anchoredPosition, as in Unity, where positions follow the parents' rects.
        /// </summary>
        private void keepLayout(System.Action change)
        {
            List<KeyValuePair<RectTransform, Vector2>> kept = new List<KeyValuePair<RectTransform, Vector2>>();
            collect(this, kept);
            change();
            foreach (KeyValuePair<RectTransform, Vector2> entry in kept)
            {
                entry.Key.anchoredPosition = entry.Value;
            }
        }

        private static void collect(Transform t, List<KeyValuePair<RectTransform, Vector2>> kept)
        {
            RectTransform rt = t as RectTransform;
            if (rt != null) kept.Add(new KeyValuePair<RectTransform, Vector2>(rt, rt.anchoredPosition));
            for (int i = 0; i < t.childCount; i++)
            {
                collect(t.GetChild(i), kept);
            }
        }
    }
}
