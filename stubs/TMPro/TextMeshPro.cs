// Stand-in for TextMesh Pro's TMPro.TextMeshPro (TextMesh Pro can't be had here): text in the scene,
// held and not drawn. As in TextMesh Pro, a font size unit is a tenth of a local unit.
namespace TMPro
{
    public class TextMeshPro : TMP_Text
    {
        internal override float unitScale
        {
            get { return 0.1f; }
        }
    }
}
