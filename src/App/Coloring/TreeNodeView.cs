/*
 * One row of the hierarchy view, made of a labelled button, a checkbox and a container for child
 * rows. Child rows are added through the container, and the first one reveals the checkbox.
 * SetChildrenVisible collapses or expands the container, and the checkbox handler bound in
 * TreeControl calls it.
 */
using ni.animation.mesh;
using ni.ui.controls;
using ni.game.based.text;
using ni.ui;
using UnityEngine;

namespace App.Coloring
{
    public class TreeNodeView : MeshAnimator
    {
        private ButtonControl myButton;
        [System.Runtime.CompilerServices.SpecialName]
        public ButtonControl GetButton() => myButton;

        private CheckboxControl myCheckBox;
        [System.Runtime.CompilerServices.SpecialName]
        public CheckboxControl GetCheckBox() => myCheckBox;

        private TextObjectTMP myText;
        private NodeViewItemContainer mySubNodeViewContainer;

        public override void onObjectCreated()
        {
            base.onObjectCreated();

            // All child lookups go by name, so the prefab must contain "checkboxAndButton",
            // "button", "text", "checkBox" and "subNodeViewContainer".
            MeshAnimator mainContainer = findChildByNameAndTypeDeep<MeshAnimator>("checkboxAndButton");

            myButton = mainContainer.findChildByNameAndTypeDeep<ButtonControl>("button");
            myText = myButton.findChildByNameAndTypeDeep<TextObjectTMP>("text");

            myCheckBox = mainContainer.findChildByNameAndTypeDeep<CheckboxControl>("checkBox");
            // The checkbox stays hidden until this row gets its first child.
            myCheckBox.setActive(false);
            mySubNodeViewContainer = findChildByNameAndTypeDeep<NodeViewItemContainer>("subNodeViewContainer");
        }

        public void SetText(string text)
        {
            myText.setText(text, "");
        }

        public TreeNodeView AddChildNode(string text)
        {
            // The container creates the child row, which is labelled before it is returned.
            TreeNodeView childNode = mySubNodeViewContainer.addItem();
            
            myCheckBox.setActive(true);
            
            childNode.SetText(text);
            return childNode;
        }

        public void SetChildrenVisible(bool visible)
        {
            // A hidden container is also left out of resizing and set to zero width and height, so
            // the parent layout can shrink around it.
            mySubNodeViewContainer.setActive(visible);
            mySubNodeViewContainer.IgnoredChildForResize = !visible;
            if (!visible)
            {
                mySubNodeViewContainer.setWindowWidth(0.0F);
                mySubNodeViewContainer.setWindowHeight(0.0F);
            }
        }
    }
}
