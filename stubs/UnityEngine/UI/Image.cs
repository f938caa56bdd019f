// Stand-in for Unity's UnityEngine.UI.Image (Unity can't be had here): holds its sprite and colour,
// draws nothing.
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
    }
}
