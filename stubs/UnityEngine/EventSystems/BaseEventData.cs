// Stand-in for Unity's UnityEngine.EventSystems.BaseEventData (Unity can't be had here): the data of
// a UI event, made for an event system.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }
}
