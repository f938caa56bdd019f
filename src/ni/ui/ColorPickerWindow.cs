/*
 * Opens a colour picker prefab on the UI canvas and connects it to a caller callback. The hex
 * input field reports each text change to onColorChanged as a parsed colour, and clicking the
 * title's colour image destroys the picker. The field starts with the given colour in serialized
 * text form.
 */
using App;
using App.Processing;
using Collections;
using ni.game.based;
using st=ni.ui.std;
using ni.utils.colorpicker;
using ni.utils.str;
using s=ni.serialization;
using u=UnityEngine;
using sui= UnityEngine.UI;

namespace ni.ui
{
    public static class ColorPickerWindow
    {
        public static PrefabObject create(u.Color color, ValueCallback<u.Color> onColorChanged)
        {
            // Builds the prefab, places it under the shared canvas, and centres it at the canvas
            // origin.
            var colorPicker = PrefabObjectClass.build(Str.create("Prefabs/ColorPicker"));
            colorPicker.transform.parent = st.UIHelper.getOrCreateCanvas().transform;
            colorPicker.transform.localPosition = new u.Vector3(0f, 0f, 0f);

            // Finds ColorImage inside TitleContainer; clicking it closes the picker.
            ClickAction clickBtn =
                PositionUtils.getComponent<ClickAction>(
                    PositionUtils.findChild(PositionUtils.findChild(colorPicker.transform, "TitleContainer").transform, "ColorImage"));
            clickBtn.addClickDelegate(new ActionHandler(() => { colorPicker.destroyPrefabInstance(); }));

            u.Transform colorFieldGO = PositionUtils.findChild(colorPicker.transform, "ColorField");
            sui.InputField inputField = colorFieldGO.GetComponent<sui.InputField>();
            // The callback gets whatever colour SerializerHelper parses from the current text, on
            // every keystroke and not only when editing ends.
            inputField.onValueChanged.AddListener((ev) =>
            {
                if (onColorChanged != null)
                {
                    u.Color newColor = s.SerializerHelper.colorFromString(inputField.text);
                    onColorChanged(newColor);
                }
            });
            HexColorField hexColorField = colorFieldGO.GetComponent<HexColorField>();
            string colorText = s.SerializerHelper.stringFromColor(color);
            // The listener is already attached here, so if this text differs from the field's
            // current text, onValueChanged fires and onColorChanged receives the starting colour.
            inputField.text = colorText;
            // Runs the hex field's end-of-edit handling once on the starting text.
            hexColorField.OnEndEdit(colorText);

            return colorPicker;
        }
    }
}
