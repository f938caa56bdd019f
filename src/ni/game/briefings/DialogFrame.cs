using ni.serialization;
using ni.utils.str;

namespace ni.game.briefings
{
    /// <summary>
    /// One frame of a dialog: the portraits on the left and the right, and the line each of them
    /// says. The dialog window shows the left line when there is one, else the right one; an empty
    /// portrait hides that side.
    /// </summary>
    public class DialogFrame
    {
        public Str myLeftRes;
        public Str myRightRes;
        public string myLeftText;
        public string myRightText;

        public void unSerialize(JsonSerializer serializer)
        {
            myLeftRes = serializer.getStr("leftRes");
            myRightRes = serializer.getStr("rightRes");
            myLeftText = serializer.getString("leftText", "");
            myRightText = serializer.getString("rightText", "");
        }
    }
}
