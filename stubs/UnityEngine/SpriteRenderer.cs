// Stand-in for Unity's UnityEngine.SpriteRenderer (Unity can't be had here): holds its sprite; draws nothing.
namespace UnityEngine
{
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
    }
}
