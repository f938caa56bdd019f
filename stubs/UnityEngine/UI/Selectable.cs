// Stand-in for Unity's UnityEngine.UI.Selectable (Unity can't be had here): the base of the UI's
// controls, with its interactable flag, target graphic and tints.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        private ColorBlock myColors = ColorBlock.defaultColorBlock;
        private bool myInteractable = true;
        private Graphic myTargetGraphic;

        public bool interactable
        {
            get { return myInteractable; }
            set { myInteractable = value; }
        }

        public Graphic targetGraphic
        {
            get { return myTargetGraphic; }
            set { myTargetGraphic = value; }
        }

        /// <summary>The target graphic when it is an image.</summary>
        public Image image
        {
            get { return myTargetGraphic as Image; }
            set { myTargetGraphic = value; }
        }

        public ColorBlock colors
        {
            get { return myColors; }
            set { myColors = value; }
        }
    }
}
