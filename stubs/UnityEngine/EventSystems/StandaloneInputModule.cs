// Stand-in for Unity's UnityEngine.EventSystems.StandaloneInputModule (Unity can't be had here):
// turns a left click into a UI click as Unity's module does: the topmost active click handler on a
// screen-space canvas whose rect holds the pointer is selected and gets OnPointerClick; a click on
// no such handler clears the selection.
namespace UnityEngine.EventSystems
{
    public class StandaloneInputModule : UIBehaviour
    {
        private void Update()
        {
            EventSystem system = EventSystem.current;
            if (system == null || !Input.GetMouseButtonDown(0)) return;
            Vector2 pointer = Input.mousePosition;
            IPointerClickHandler hit = null;
            GameObject hitObject = null;
            // Objects made later are drawn over earlier ones, so the last hit is the topmost.
            foreach (GameObject go in EngineLoop.allGameObjects())
            {
                RectTransform rectTransform = go.transform as RectTransform;
                if (rectTransform == null || !go.activeInHierarchy) continue;
                Canvas canvas = go.GetComponentInParent<Canvas>();
                if (canvas == null || canvas.renderMode == RenderMode.WorldSpace) continue;
                Rect rect = rectTransform.rect;
                Vector3 position = rectTransform.position;
                float left = position.x + rect.x, bottom = position.y + rect.y;
                if (pointer.x < left || pointer.x > left + rect.width || pointer.y < bottom || pointer.y > bottom + rect.height) continue;
                foreach (IPointerClickHandler handler in go.GetComponents<IPointerClickHandler>())
                {
                    Behaviour behaviour = handler as Behaviour;
                    if (behaviour != null && !behaviour.isActiveAndEnabled) continue;
                    hit = handler;
                    hitObject = go;
                }
            }
            if (hit == null)
            {
                system.SetSelectedGameObject(null, null);
                return;
            }
            system.SetSelectedGameObject(hitObject, null);
            hit.OnPointerClick(new PointerEventData(system));
        }
    }
}
