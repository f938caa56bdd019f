// Stand-in for TextMesh Pro's TMPro.TMP_InputField (TextMesh Pro can't be had here): a text box.
// Setting a different text fires onValueChanged, as in TextMesh Pro. A click (OnPointerClick)
// focuses it and selects it in the event system; while it is focused and selected, each frame's
// typed text (Input.inputString) is added: a backspace removes the last character, Enter ends the
// edit. Losing the selection or Enter fires onEndEdit.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable, IPointerClickHandler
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
        private TMP_Text myTextComponent;
        private TMP_FontAsset myFontAsset;
        private float myPointSize = 14f;
        private bool myIsFocused;

        public OnChangeEvent onValueChanged
        {
            get { return myOnValueChanged; }
            set { myOnValueChanged = value; }
        }

        public SubmitEvent onEndEdit
        {
            get { return myOnEndEdit; }
            set { myOnEndEdit = value; }
        }

        public RectTransform textViewport { get; set; }

        /// <summary>The text component that shows the field's text.</summary>
        public TMP_Text textComponent
        {
            get { return myTextComponent; }
            set
            {
                myTextComponent = value;
                if (myTextComponent != null) myTextComponent.text = myText;
            }
        }

        /// <summary>The most characters the text may have; 0 for no limit.</summary>
        public int characterLimit { get; set; }

        /// <summary>The text, cut to the character limit.</summary>
        public string text
        {
            get { return myText; }
            set
            {
                string newText = value ?? "";
                if (characterLimit > 0 && newText.Length > characterLimit) newText = newText.Substring(0, characterLimit);
                if (newText == myText) return;
                myText = newText;
                if (myTextComponent != null) myTextComponent.text = myText;
                myOnValueChanged.Invoke(myText);
            }
        }

        public bool isFocused
        {
            get { return myIsFocused; }
        }

        /// <summary>The font of the field's text component.</summary>
        public TMP_FontAsset fontAsset
        {
            get { return myFontAsset; }
            set
            {
                myFontAsset = value;
                if (myTextComponent != null) myTextComponent.font = value;
            }
        }

        /// <summary>The font size of the field's text component.</summary>
        public float pointSize
        {
            get { return myPointSize; }
            set
            {
                myPointSize = Math.Max(0f, value);
                if (myTextComponent != null) myTextComponent.fontSize = myPointSize;
            }
        }

        /// <summary>A click focuses an interactable field and selects it.</summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (myTextComponent == null || !isActiveAndEnabled || !interactable) return;
            EventSystem system = EventSystem.current;
            if (system == null) return;
            if (system.currentSelectedGameObject != gameObject) system.SetSelectedGameObject(gameObject, null);
            myIsFocused = true;
        }

        private void Update()
        {
            if (!myIsFocused) return;
            EventSystem system = EventSystem.current;
            if (system == null || system.currentSelectedGameObject != gameObject)
            {
                endEdit();
                return;
            }
            string typed = Input.inputString;
            if (typed.Length == 0) return;
            string newText = myText;
            foreach (char c in typed)
            {
                if (c == '\b')
                {
                    if (newText.Length > 0) newText = newText.Substring(0, newText.Length - 1);
                }
                else if (c == '\n' || c == '\r')
                {
                    text = newText;
                    endEdit();
                    return;
                }
                else
                {
                    newText += c;
                }
            }
            text = newText;
        }

        private void endEdit()
        {
            myIsFocused = false;
            myOnEndEdit.Invoke(myText);
        }
    }
}
