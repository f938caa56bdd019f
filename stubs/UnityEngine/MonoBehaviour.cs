// Stand-in for Unity's UnityEngine.MonoBehaviour (Unity can't be had here): a script component
// whose Awake, OnEnable, Start, Update, LateUpdate, OnDisable and OnDestroy the frame loop
// (EngineLoop) calls as Unity's player loop does.
namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool myAwoken;
        internal bool myStarted;
    }
}
