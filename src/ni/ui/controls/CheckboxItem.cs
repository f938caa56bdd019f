/*
 * Builds a labeled checkbox as a container with a "rcheck1" CheckboxControl at its top left and
 * text to its right. construct sets the initial checked value, wraps the listener, sizes the item
 * and runs onObjectCreated itself. Width changes refit the text into the space left of the box.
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
    public abstract class CheckboxItemClass : CheckboxItem
    {
        public static CheckboxItem build(Str fontStyle, string text, float width, float height, bool isChecked, ButtonBaseControl.onButtonPressed listener, out CheckboxControl checkboxControl)
        {
            CheckboxItem checkboxItem = startObjectCreation<CheckboxItem>();
            construct(checkboxItem, fontStyle, text, width, height, isChecked, listener, out checkboxControl);
            // construct already runs onObjectCreated, so build does not call it again.
            return checkboxItem;
        }

        public static void construct(CheckboxItem checkboxItem, Str fontStyle, string text, float width, float height, bool isChecked, ButtonBaseControl.onButtonPressed listener, out CheckboxControl checkboxControl)
        {
            checkboxItem.construct(fontStyle, text, width, height, isChecked, listener, out checkboxControl);
        }
    }
    
    public class CheckboxItem : NIContainer
    {
        private CheckboxControl myCheckboxControl;
        private TextObjectTMP myTextObject;
        
        private const float textOffset = 0.1f;
        public void construct(Str fontStyle, string text, float width, float height, bool isChecked, ButtonBaseControl.onButtonPressed listener, out CheckboxControl checkboxControl)
        {
            // Built outside gameplay time, then initialized so it starts on its first frame before
            // setChecked picks the frame.
            myCheckboxControl = CheckboxControlClass.build(Str.create("rcheck1"), false);
            myCheckboxControl.initialize();
            myCheckboxControl.setChecked(isChecked);

            NeedRepack = false;
            setWindowHeight(height);
            addChild(myCheckboxControl);
            addLayout(new LeftTopLayout(myCheckboxControl, this));
            setColliderEnabled(false);
          
            myTextObject = TextObjectTMPClass.build("text", text, fontStyle);
            addChild(myTextObject);
            // The text is placed to the right of the checkbox, offset by textOffset, not to the
            // right of the container.
            addLayout(new RightCenterLayout(myTextObject, myCheckboxControl, offsetX: textOffset));
           if (listener != null)
           {
               ButtonBaseControl.onButtonPressed handler = (b =>
               { 
                   listener(b);});
               myCheckboxControl.addListener(handler);
           }

           checkboxControl = myCheckboxControl;
           // Must follow creation of both children, because onSetWindowWidth reads the checkbox
           // width and the text object.
           setWindowWidth(width);
           onObjectCreated();
        }
        
        public override float getPreferredWidth()
        {
            // Text, box and the offset counted twice; text 1.5 beside a 0.4 box gives 2.1.
            return (myTextObject.getPreferredWidth() + myCheckboxControl.getWindowWidth() + textOffset + textOffset);
        }
        
        protected override void onSetWindowWidth(float width)
        {
            base.onSetWindowWidth(width);
            float textTargetWidth = width - myCheckboxControl.getWindowWidth() - textOffset;
            // Text gets the width left after the box and the offset, scaled by 100; width 3 with a
            // 0.4 box gives 250.
            myTextObject.myFitToWidth = (int)(textTargetWidth*100);
        }
    }
    
}
