/*
 * Builds a labeled button as a container holding a ButtonControl from "rbtn2" with a centered text
 * object on top. Construction wires the listener, children and layouts, then sets the size. Width
 * changes resize the button and refit the text.
 */
using ni.animation;
using ni.game.based;
using ni.game.based.text;
using ni.ui.alignment;
using ni.ui.controls;
using ni.utils.str;
using UnityEngine;

namespace ni.ui.controls
{
    public abstract class ButtonItemClass : ButtonItem
    {
        public static ButtonItem build(Str buttonFont, string text, float controlWidth, float controlHeight, ButtonBaseControl.onButtonPressed listener, out ButtonControl buttonControl)
        {
            ButtonItem buttonItem = startObjectCreation<ButtonItem>();
            construct(buttonItem, buttonFont, text, controlWidth, controlHeight, listener, out buttonControl);
            // construct does not call onObjectCreated, so build runs it once construction is
            // complete.
            buttonItem.onObjectCreated();
            return buttonItem;
        }

        public static void construct(ButtonItem buttonItem, Str buttonFont, string text, float controlWidth, float controlHeight, ButtonBaseControl.onButtonPressed listener, out ButtonControl buttonControl)
        {
            buttonItem.construct(buttonFont, text, controlWidth, controlHeight, listener, out buttonControl);
        }
    }
    
    public class ButtonItem : NIContainer
    {
        private ButtonControl myButton;
        private TextObjectTMP myTextObject;
        public TextObjectTMP getTextObject()
        {
            return myTextObject;
        }
        
        public void construct(Str buttonFont,
            string text,
            float controlWidth,
            float controlHeight,
            ButtonBaseControl.onButtonPressed listener,
            out ButtonControl buttonControl)
        {
            myButton = AnimatorRegistry.createFromJson<ButtonControl>(Str.create("rbtn2"));
            myButton.name = "button";
            if (listener != null)
            {
                myButton.addListener(listener);
            }

            myButton.initialize();
            // The small negative z places the button just in front of the container, and the text
            // at -0.001 sits in front of the button.
            addChild(myButton, new Vector3(0.0F, 0.0F, -0.00001F));
            addLayout(new CenterLayout(myButton, this));
            // The container's own collider is turned off, leaving the child button's registered
            // collider for input.
            setColliderEnabled(false);
            
          
            myTextObject = TextObjectTMPClass.build("text", text, buttonFont);
            addChild(myTextObject, new Vector3(0.0F, 0.0F, -0.001F));
            addLayout(new CenterLayout(myTextObject, myButton));

            buttonControl = myButton;
            // Runs after both children exist, because onSetWindowWidth resizes the button and sets
            // the text fit width.
            setWindowWidth(controlWidth);
            setWindowHeight(controlHeight);
            NeedRepack = false;
        }
        
        public override float getPreferredWidth()
        {
            // Text width plus ten percent plus 0.1; a text width of 1.0 gives 1.2.
            return (myTextObject.getPreferredWidth() * 1.1f + 0.1f);
        }
        protected override void onSetWindowWidth(float width)
        {
            base.onSetWindowWidth(width);
            myButton.setWindowWidth(width);
            // The fit width is the width scaled by 90; a width of 2.0 gives 180.
            myTextObject.myFitToWidth = (int)(width*90);
        }
    }
}
