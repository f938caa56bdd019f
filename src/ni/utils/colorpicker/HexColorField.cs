using ni.utils.str;
using UnityEngine;
using UnityEngine.UI;

namespace ni.utils.colorpicker
{
	/// <summary>
	/// The picker's colour as hex text "RRGGBBAA" in an input field; the text the user ends
	/// editing with becomes the picker's colour.
	/// </summary>
	[RequireComponent(typeof(InputField))]
	[AddComponentMenu("HsvColorPicker/Hex Color Field")]
	public class HexColorField : ColorPickerComponent
	{
		private InputField inputField;

		public override void OnInit()
		{
			inputField = GetComponent<InputField>();
			inputField.onEndEdit.AddListener(OnEndEdit);
		}

		public override void OnDeinit()
		{
			inputField.onEndEdit.RemoveListener(OnEndEdit);
		}

		public override void OnColorChanged()
		{
			inputField.text = Picker.CurrentColor.toHex();
		}

		/// <summary>
		/// Reads the text as hex "RRGGBB" or "RRGGBBAA" (with or without '#') and makes it the
		/// picker's colour.
		/// </summary>
		public void OnEndEdit(string text)
		{
			Picker.CurrentColor = text.fromHex();
		}
	}
}
