// Stand-in for Unity's UnityEngine.UI.ColorBlock (Unity can't be had here): the tints of a
// selectable's states.
namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color normalColor { get; set; }

        public Color highlightedColor { get; set; }

        public float colorMultiplier { get; set; }

        /// <summary>Unity's defaults for a new selectable.</summary>
        internal static ColorBlock defaultColorBlock
        {
            get
            {
                ColorBlock block = new ColorBlock();
                block.normalColor = Color.white;
                block.highlightedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f);
                block.colorMultiplier = 1f;
                return block;
            }
        }
    }
}
