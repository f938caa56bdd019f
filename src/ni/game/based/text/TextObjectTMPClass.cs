/*
 * Static factory helpers that create a TextObjectTMP and set it up before it goes live. Each build
 * overload gets a fresh object from startObjectCreation and passes it to the matching construct.
 * construct sets the name, width, optional alignment, font style and text, attaches a
 * TextAlignmentApplier, and calls onObjectCreated last so creation logic sees the finished setup.
 */
using Animation2;
using ni.utils.str;
using TMPro;
using UnityEngine;

namespace ni.game.based.text
{
    public abstract class TextObjectTMPClass : TextObjectTMP
    {
        public static TextObjectTMP build() 
        {
            TextObjectTMP textObjectTmp = startObjectCreation<TextObjectTMP>();
            construct(textObjectTmp);
            return textObjectTmp;
        }
        
        /// <summary>
        /// The alignment is a name string. A null alignment means "Center".
        /// </summary>
        public static TextObjectTMP build(string objectName, string text, Str fontStyle, string alignment = null, float rectTransformWidth = 1f) 
        {
            TextObjectTMP textObjectTmp = startObjectCreation<TextObjectTMP>();
            construct(textObjectTmp, objectName, text, fontStyle, alignment, rectTransformWidth);
            return textObjectTmp;
        }
        
        public static void construct(TextObjectTMP textObjectTmp, string objectName, string text, Str fontStyle, string alignment = null, float rectTransformWidth = 1f) 
        {
            textObjectTmp.name = objectName;
            textObjectTmp.setRectTransformWidth(rectTransformWidth);
            
            // The default is applied explicitly, so every object built here gets an alignment set.
            if (alignment != null)
            {
                textObjectTmp.setAlignment(alignment);
            }
            else
            {
                textObjectTmp.setAlignment("Center");
            }
            
            textObjectTmp.setFontStyle(fontStyle);
            textObjectTmp.setText(text);
            // The applier is attached after alignment and text are set, and onObjectCreated must
            // stay last.
            textObjectTmp.AlignmentApplier = new TextAlignmentApplier(textObjectTmp);
            textObjectTmp.onObjectCreated();
        }

        /// <summary>
        /// The minimal setup sets no text, font style or alignment, only a fixed name and a width
        /// of 1.
        /// </summary>
        public static void construct(TextObjectTMP textObjectTmp) 
        {
            textObjectTmp.name = "TextObjectTMP";
            textObjectTmp.setRectTransformWidth(1f);
            textObjectTmp.AlignmentApplier = new TextAlignmentApplier(textObjectTmp);
            textObjectTmp.onObjectCreated();
        }
    }
}
