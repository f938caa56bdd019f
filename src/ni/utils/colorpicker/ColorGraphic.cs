/*
 * Keeps a sibling Graphic tinted with the picker's current color, or its inverse when Inverted is
 * set; the Graphic is cached in OnInit, which must run before OnColorChanged.
 */
using UnityEngine;
using UnityEngine.UI;
using ni.utils.colorpicker.Utilities;

namespace ni.utils.colorpicker
{
	[RequireComponent(typeof(Graphic))]
	[AddComponentMenu("HsvColorPicker/Color Graphic")]
	public class ColorGraphic : ColorPickerComponent
	{
		public bool Inverted;

		private Graphic graphic;

		public override void OnInit()
		{
			graphic = GetComponent<Graphic>();
		}

		public override void OnColorChanged()
		{
			graphic.color = Inverted ? Picker.CurrentColor.InvertColor() : Picker.CurrentColor;
		}
	}
}
