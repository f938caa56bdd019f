/*
 * A property panel that edits the text of a selected TextObjectTMP through an input field.
 * onObjectCreated finds the field and must run before BindTextObject. Binding a text object shows
 * the panel, and each edit writes the text back and lays out the root while keeping its position.
 * Any other target hides the panel.
 */
using Animation2;
using ni.animation.mesh;
using ni.events;
using ni.game.based;
using ni.game.based.text;
using ni.game.based.ui;
using ni.ui;
using ni.ui.alignment;
using ni.ui.controls;
using ni.utils.str;
using UnityEngine;

namespace App.Coloring
{
    public class TextPropertyWindow : MeshAnimator, IPropertyWindow
    {
        private InputFieldObject myInputField;

        public override void onObjectCreated()
        {
            base.onObjectCreated();
            name = "TextPropertyWindow";

            myInputField = findChildByNameAndTypeDeep<InputFieldObject>("inputField");
            myInputField.setPivot(new Vector2(0.0F, 0.5F));
        }

        /// <summary>
        /// A target that is not a TextObjectTMP hides the panel, and no handler is attached to the
        /// field.
        /// </summary>
        public void BindTextObject(BaseObject target, BaseObject rootParent)
        {
            TextObjectTMP textObjectTmp = target as TextObjectTMP;
            if (!(textObjectTmp is null))
            {
                myInputField.setText(textObjectTmp.myText);
                myInputField.setOnValueChangedDelegate(delegate
                {
                    textObjectTmp.setText(myInputField.getText(), "");
                    // After each change, rootParent is laid out again with its position kept.
                    rootParent.layoutPreservingPosition();
                });
                setActive(true);
                return;
            }

            setActive(false);
        }

        /// <summary>
        /// The IPropertyWindow entry point passes the call on to BindTextObject.
        /// </summary>
        void IPropertyWindow.BindObject(BaseObject target, BaseObject rootParent)
        {
            BindTextObject(target, rootParent);
        }
    }
}
