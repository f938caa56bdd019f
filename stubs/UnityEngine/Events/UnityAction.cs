// Stand-in for Unity's UnityEngine.Events.UnityAction (Unity can't be had here): a listener with no argument.
namespace UnityEngine.Events
{
    public delegate void UnityAction();
}
