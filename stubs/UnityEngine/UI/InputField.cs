// Stand-in for Unity's UnityEngine.UI.InputField (Unity can't be had here): holds its text; setting
// a different text fires onValueChanged, as in Unity.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        public class SubmitEvent : UnityEvent<string>
        {
        }

        private OnChangeEvent myOnValueChanged = new OnChangeEvent();
        private SubmitEvent myOnEndEdit = new SubmitEvent();
        private string myText = "";

        public OnChangeEvent onValueChanged
        {
            get { return myOnValueChanged; }
            set { myOnValueChanged = value; }
        }

        /// <summary>Fired when the user ends editing; nobody edits here, so it only keeps its listeners.</summary>
        public SubmitEvent onEndEdit
        {
            get { return myOnEndEdit; }
            set { myOnEndEdit = value; }
        }

        public string text
        {
            get { return myText; }
            set
            {
                string newText = value ?? "";
                if (newText == myText) return;
                myText = newText;
                myOnValueChanged.Invoke(myText);
            }
        }
    }
}
