/*
 * Binds UI widgets to a single colour parameter of a picker, chosen by ColorParamType. The label
 * only displays the parameter, while the slider displays it and also writes user changes back
 * through SetColorParam.
 */
using System;
using ni.utils.colorpicker.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace ni.utils.colorpicker
{
    #region Color Param Components

    [RequireComponent(typeof(UnityEngine.UI.Text))]
    [AddComponentMenu("HsvColorPicker/Color Label")]
    public class ColorLabel : ColorPickerComponent
    {
        public ColorParamType Type;
        public float MinValue;
        public float MaxValue = 255f;
        public string Prefix = string.Empty;
        
        private Text label;

        public override void OnInit()
        {
            label = GetComponent<Text>();
        }
        
        public override void OnColorChanged()
        {
            // The picker value is treated as normalized and mapped into the range from MinValue to
            // MaxValue. For example, 0.5 with the defaults 0 and 255 gives 127.5, which is floored
            // to 127.
            float value = MinValue + Picker.GetColorParam(Type)  * (MaxValue - MinValue);
            label.text = Prefix + Mathf.FloorToInt(value);
        }
    }

    [AddComponentMenu("HsvColorPicker/Color Slider")]
    [RequireComponent(typeof(Slider))]
    public class ColorSlider : ColorPickerComponent
    {
        public ColorParamType Type;
        
        private Slider slider;
        private bool listen = true;
            
        public override void OnInit()
        {
            slider = GetComponent<Slider>();
            // The listener added here is removed in OnDeinit.
            slider.onValueChanged.AddListener(OnValueChanged);
        }
        
        public override void OnDeinit()
        {
            slider.onValueChanged.RemoveListener(OnValueChanged);
        }
        
        public override void OnColorChanged()
        {
            // The slider is updated only when the value differs. listen is cleared first so the
            // change event that the update raises is not written back to the picker.
            if (slider.normalizedValue != Picker.GetColorParam(Type))
            {
                listen = false;
                slider.normalizedValue = Picker.GetColorParam(Type);
            }
        }
        
        private void OnValueChanged(float newValue)
        {
            if (listen)
            {
                Picker.SetColorParam(Type, newValue);
            }
            // The flag is reset after every event, so only the single event caused by
            // OnColorChanged is skipped.
            listen = true;
        }
    }

    #endregion
}
