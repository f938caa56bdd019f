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

        private OnChangeEvent myOnValueChanged = new OnChangeEvent();
        private string myText = "";

        public OnChangeEvent onValueChanged
        {
            get { return myOnValueChanged; }
            set { myOnValueChanged = value; }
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
