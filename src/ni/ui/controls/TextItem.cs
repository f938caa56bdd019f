/*
 * Builds a sized container with one centred text object, whose fit width follows the container
 * width and whose preferred width drives the container's. TextItemClass.build creates the item and
 * runs TextItem.construct, which returns the text object to the caller.
 */
using ni.game.based;
using ni.game.based.text;
using ni.ui.alignment;
using ni.utils.str;
using UnityEngine;

namespace ni.ui.controls
{

    public abstract class TextItemClass : TextItem
    {

        public static TextItem build(Str fontStyle, string text, float width, float height, out TextObjectTMP textObject)
        {
            TextItem buttonItem = BaseObject.startObjectCreation<TextItem>();
            construct(buttonItem, fontStyle, text, width, height, out textObject);
            return buttonItem;
        }

        public static void construct(TextItem buttonItem, Str fontStyle, string text, float width, float height, out TextObjectTMP textObject)
        {
            buttonItem.construct(fontStyle, text, width, height, out textObject);
        }

    }

    public class TextItem : NIContainer
    {

        TextObjectTMP myTextObject;

        /// <summary>
        /// Sets up the text child and its layout, then finishes creation. The width is set only
        /// after myTextObject is assigned, since onSetWindowWidth writes to it.
        /// </summary>
        public void construct(Str fontStyle, string text, float width, float height, out TextObjectTMP textObject)
        {
            setWindowHeight(height);
            setColliderEnabled(false);
            NeedRepack = false;
            myTextObject = TextObjectTMPClass.build("text", text, fontStyle);
            addChild(myTextObject, new Vector3(0f, 0f, -0.001f), false);
            addLayout(new CenterLayout(myTextObject, this));
            textObject = myTextObject;
            setWindowWidth(width);
            onObjectCreated();
        }

        public override float getPreferredWidth()
        {
            // Adds 0.1 as a margin around the text.
            return myTextObject.getPreferredWidth() + 0.1f;
        }

        protected override void onSetWindowWidth(float width)
        {
            base.onSetWindowWidth(width);
            // Stored in hundredths: width 2.2 gives 220, truncated toward zero.
            myTextObject.myFitToWidth = (int)(width * 100);
        }

    }
}
