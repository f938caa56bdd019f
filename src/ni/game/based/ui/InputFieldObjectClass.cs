/*
 * Static helpers that create and set up an InputFieldObject from code instead of from serialized
 * data.
 */
namespace ni.game.based.ui
{
    using ni.serialization;
    using UnityEngine;

    public abstract class InputFieldObjectClass : InputFieldObject
    {
        public static InputFieldObject build(string objectName, float width, float height, string fontStyle, int fontSize, bool isActive = true)
        {
            var result = BaseObject.startObjectCreation<InputFieldObject>();
            construct(result, objectName, width, height, fontStyle, fontSize, isActive);
            return result;
        }

        /// <summary>
        /// onObjectCreated must run before setSize and setFontStyle, which use the children it
        /// creates. The later setFontStyle call replaces the style onObjectCreated applied, with an
        /// optional size.
        /// </summary>
        public static void construct(InputFieldObject control, string objectName, float width, float height, string fontStyle, int fontSize, bool isActive = true)
        {
            control.name = objectName;
            control.setActive(isActive);
            control.onObjectCreated();
            control.setSize(width, height);
            control.setFontStyle(fontStyle, fontSize);
        }
    }
}
