// Stand-in for Unity's UnityEngine.EventSystems.BaseInput (Unity can't be had here): the input
// modules' view of Input; here it does nothing.
namespace UnityEngine.EventSystems
{
    public class BaseInput : UIBehaviour
    {
    }
}
