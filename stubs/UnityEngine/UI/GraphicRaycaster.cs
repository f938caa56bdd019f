// Stand-in for Unity's UnityEngine.UI.GraphicRaycaster (Unity can't be had here): would find the
// canvas's graphics under the pointer; nothing raycasts the UI here.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : UIBehaviour
    {
    }
}
