using ni.serialization;
using ni.utils.str;

namespace ni.game.briefings
{
    /// <summary>
    /// One frame of a comic: the picture behind it and its caption.
    /// </summary>
    public class ComicsFrame
    {
        public Str myBackgroundRes;
        public string myText;

        public void unSerialize(JsonSerializer serializer)
        {
            myBackgroundRes = serializer.getStr("backgroundRes");
            myText = serializer.getString("text", "");
        }
    }
}
