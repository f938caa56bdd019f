// Stand-in for Unity's UnityEngine.EventSystems.PointerEventData (Unity can't be had here): the data
// of a pointer event.
namespace UnityEngine.EventSystems
{
    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }
    }
}
