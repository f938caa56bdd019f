// Stand-in for Unity's UnityEngine.EventSystems.IPointerClickHandler (Unity can't be had here): a
// component that takes clicks.
namespace UnityEngine.EventSystems
{
    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}
