// Stand-in for Unity's UnityEngine.EventSystems.StandaloneInputModule (Unity can't be had here):
// the module that would turn mouse and keys into UI events; here it does nothing.
namespace UnityEngine.EventSystems
{
    public class StandaloneInputModule : UIBehaviour
    {
    }
}
