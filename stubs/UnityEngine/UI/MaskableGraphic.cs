// Stand-in for Unity's UnityEngine.UI.MaskableGraphic (Unity can't be had here): a graphic that a
// mask can clip; nothing is drawn, so nothing is clipped.
namespace UnityEngine.UI
{
    public abstract class MaskableGraphic : Graphic
    {
    }
}
