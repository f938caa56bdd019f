// Stand-in for Unity's UnityEngine.Sprite (Unity can't be had here): a rectangle of a texture with a pivot, 100 pixels a unit; draws nothing.
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        private const float PixelsPerUnit = 100f;

        private Texture2D myTexture;
        private Rect myRect;
        private Vector2 myPivot;

        private Sprite()
        {
        }

        /// <summary>pivot is in fractions of the rectangle, (0.5, 0.5) its middle.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            Sprite sprite = new Sprite();
            sprite.myTexture = texture;
            sprite.myRect = rect;
            sprite.myPivot = pivot;
            return sprite;
        }

        public Texture2D texture
        {
            get { return myTexture; }
        }

        /// <summary>The sprite's box in its own space, in world units, around the pivot.</summary>
        public Bounds bounds
        {
            get
            {
                Vector3 size = new Vector3(myRect.width / PixelsPerUnit, myRect.height / PixelsPerUnit, 0f);
                Vector3 center = new Vector3((0.5f - myPivot.x) * size.x, (0.5f - myPivot.y) * size.y, 0f);
                return new Bounds(center, size);
            }
        }
    }
}
