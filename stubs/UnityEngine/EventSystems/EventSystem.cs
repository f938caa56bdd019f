// Stand-in for Unity's UnityEngine.EventSystems.EventSystem (Unity can't be had here): the current
// event system and the selected UI object (StandaloneInputModule selects what a click hits).
// IsPointerOverGameObject answers from the module's UI hit test: a graphic under the pointer.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> ourSystems = new List<EventSystem>();
        private GameObject mySelected;

        /// <summary>The first enabled event system, as in Unity.</summary>
        public static EventSystem current
        {
            get { return ourSystems.Count > 0 ? ourSystems[0] : null; }
        }

        public GameObject currentSelectedGameObject
        {
            get { return mySelected; }
        }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            mySelected = selected;
        }

        public bool IsPointerOverGameObject()
        {
            return StandaloneInputModule.raycast<Graphic>(Input.mousePosition) != null;
        }

        private void OnEnable()
        {
            ourSystems.Add(this);
        }

        private void OnDisable()
        {
            ourSystems.Remove(this);
        }
    }
}
