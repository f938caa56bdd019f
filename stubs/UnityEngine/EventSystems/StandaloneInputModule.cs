// Stand-in for Unity's UnityEngine.EventSystems.StandaloneInputModule (Unity can't be had here):
// turns a left click into a UI click as Unity's module does: the topmost active click handler on a
// screen-space canvas whose rect holds the pointer is selected and gets OnPointerClick; a click on
// no such handler clears the selection. Its UI hit test also tells EventSystem whether the pointer
// is over a UI graphic.
namespace UnityEngine.EventSystems
{
    public class StandaloneInputModule : UIBehaviour
    {
        private void Update()
        {
            EventSystem system = EventSystem.current;
            if (system == null || !Input.GetMouseButtonDown(0)) return;
            IPointerClickHandler hit = raycast<IPointerClickHandler>(Input.mousePosition);
            if (hit == null)
            {
                system.SetSelectedGameObject(null, null);
                return;
            }
            system.SetSelectedGameObject(((Component)hit).gameObject, null);
            hit.OnPointerClick(new PointerEventData(system));
        }

        /// <summary>
        /// The UI hit test: the topmost active and enabled T on an active object of a screen-space
        /// canvas whose rect holds the pointer, or null.
        /// </summary>
        internal static T raycast<T>(Vector2 pointer) where T : class
        {
            T hit = null;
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
                foreach (T component in go.GetComponents<T>())
                {
                    Behaviour behaviour = component as Behaviour;
                    if (behaviour != null && !behaviour.isActiveAndEnabled) continue;
                    hit = component;
                }
            }
            return hit;
        }
    }
}
