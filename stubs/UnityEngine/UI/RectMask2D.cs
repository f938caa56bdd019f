// Stand-in for Unity's UnityEngine.UI.RectMask2D (Unity can't be had here): would clip its children
// to its rect; nothing is drawn here.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class RectMask2D : UIBehaviour
    {
    }
}
