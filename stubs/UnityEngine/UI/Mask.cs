// Stand-in for Unity's UnityEngine.UI.Mask (Unity can't be had here): would clip its children to
// its graphic; nothing is drawn here.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Mask : UIBehaviour
    {
    }
}
