// Stand-in for Unity's UnityEngine.UI.Text (Unity can't be had here): holds its text, font, size and
// alignment, draws nothing.
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        private string myText = "";

        public virtual string text
        {
            get { return myText; }
            set { myText = value ?? ""; }
        }

        public Font font { get; set; }

        public int fontSize { get; set; } = 14;

        public TextAnchor alignment { get; set; } = TextAnchor.UpperLeft;
    }
}
