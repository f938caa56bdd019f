/*
 * Confirmation dialog with an extra text input field whose value the caller reads after the dialog
 * is accepted.
 */
using ni.animation.mesh;
using ni.events;
using ni.game.based.text;
using ni.game.based.ui;
using ni.ui.alignment;
using ni.ui.controls;
using UnityEngine;

namespace ni.ui
{
    public class EditBoxConfirmationWindow : ConfirmationWindowBase
    {
        private InputFieldObject myInputField;

        public override void onObjectCreated()
        {
            base.onObjectCreated();
            // Builds the field with width 150, height 14, font EditorFont2 and size 14. The pivot
            // is at its top-left corner, and a LeftTopLayout positions it relative to the window.
            myInputField =
                InputFieldObjectClass.build("myInputField", 150f, 14f, "EditorFont2", 14);
            myInputField.setPivot(new Vector2(0f, 1f));
            addChild(myInputField, Vector3.zero);
            addLayout(new LeftTopLayout(myInputField, this, Anchor.RIGHT_BOTTOM, 0, 0.12f));
            registerForUpdates();
            layout();
        }

        /// <summary>
        /// Returns an empty string when the field does not exist.
        /// </summary>
        public string getTextFieldValue()
        {
            if (myInputField != null)
            {
                return myInputField.getText();
            }

            return string.Empty;
        }
    }
}
