// Stand-in for Unity's UnityEngine.Texture (Unity can't be had here): a blank image of a size.
namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; } = 1;
        public virtual int height { get; set; } = 1;
    }
}
