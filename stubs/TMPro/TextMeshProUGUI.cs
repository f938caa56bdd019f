// Stand-in for TextMesh Pro's TMPro.TextMeshProUGUI (TextMesh Pro can't be had here): text on a UI
// canvas, held and not drawn.
namespace TMPro
{
    public class TextMeshProUGUI : TMP_Text
    {
    }
}
