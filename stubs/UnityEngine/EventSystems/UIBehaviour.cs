// Stand-in for Unity's UnityEngine.EventSystems.UIBehaviour (Unity can't be had here): the base of
// the UI's components.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
    }
}
