// Stand-in for Unity's UnityEngine.UI.Slider (Unity can't be had here): a value from 0 to 1 (Unity's
// default range); a change fires onValueChanged, as in Unity.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        private SliderEvent myOnValueChanged = new SliderEvent();
        private float myValue;

        public SliderEvent onValueChanged
        {
            get { return myOnValueChanged; }
            set { myOnValueChanged = value; }
        }

        /// <summary>The value within the range 0..1, which here is the value itself.</summary>
        public float normalizedValue
        {
            get { return myValue; }
            set
            {
                float newValue = Mathf.Clamp01(value);
                if (newValue == myValue) return;
                myValue = newValue;
                myOnValueChanged.Invoke(newValue);
            }
        }
    }
}
