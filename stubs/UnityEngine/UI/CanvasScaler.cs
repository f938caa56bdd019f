// Stand-in for Unity's UnityEngine.UI.CanvasScaler (Unity can't be had here): at Unity's default
// (constant pixel size, factor 1) a canvas is not scaled, so this does nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
    }
}
