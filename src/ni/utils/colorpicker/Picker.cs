using UnityEngine;

namespace ni.utils.colorpicker
{
	/// <summary>
	/// The colour a colour picker edits, on the picker's root object. It is kept both as red,
	/// green, blue and alpha and as hue, saturation and value, all from 0 to 1, so that a hue
	/// survives while saturation or value is 0. Every change is passed to the
	/// ColorPickerComponents below it.
	/// </summary>
	[AddComponentMenu("HsvColorPicker/Picker")]
	public class Picker : MonoBehaviour
	{
		private float red = 1f;
		private float green = 1f;
		private float blue = 1f;
		private float alpha = 1f;
		private float hue;
		private float saturation;
		private float brightness = 1f;

		public Color CurrentColor
		{
			get { return new Color(red, green, blue, alpha); }
			set
			{
				if (value == CurrentColor)
				{
					return;
				}
				red = value.r;
				green = value.g;
				blue = value.b;
				alpha = value.a;
				updateHsv();
				sendColorChanged();
			}
		}

		public float GetColorParam(ColorParamType type)
		{
			switch (type)
			{
				case ColorParamType.R:
					return red;
				case ColorParamType.G:
					return green;
				case ColorParamType.B:
					return blue;
				case ColorParamType.A:
					return alpha;
				case ColorParamType.Hue:
					return hue;
				case ColorParamType.Saturation:
					return saturation;
				default:
					return brightness;
			}
		}

		/// <summary>
		/// Sets one parameter (0..1); the red, green and blue follow a change of hue, saturation or
		/// value, and the reverse.
		/// </summary>
		public void SetColorParam(ColorParamType type, float newValue)
		{
			if (GetColorParam(type) == newValue)
			{
				return;
			}
			switch (type)
			{
				case ColorParamType.R:
					red = newValue;
					updateHsv();
					break;
				case ColorParamType.G:
					green = newValue;
					updateHsv();
					break;
				case ColorParamType.B:
					blue = newValue;
					updateHsv();
					break;
				case ColorParamType.A:
					alpha = newValue;
					break;
				case ColorParamType.Hue:
					hue = newValue;
					updateRgb();
					break;
				case ColorParamType.Saturation:
					saturation = newValue;
					updateRgb();
					break;
				default:
					brightness = newValue;
					updateRgb();
					break;
			}
			sendColorChanged();
		}

		/// <summary>
		/// Hue, saturation and value from red, green and blue; the hue is kept where the colour is
		/// grey, and the saturation where it is black, as neither defines them.
		/// </summary>
		private void updateHsv()
		{
			float max = Mathf.Max(red, Mathf.Max(green, blue));
			float min = Mathf.Min(red, Mathf.Min(green, blue));
			float delta = max - min;
			brightness = max;
			if (max <= 0f)
			{
				return;
			}
			saturation = delta / max;
			if (delta <= 0f)
			{
				return;
			}
			float sector;
			if (max == red)
			{
				sector = (green - blue) / delta;
			}
			else if (max == green)
			{
				sector = 2f + (blue - red) / delta;
			}
			else
			{
				sector = 4f + (red - green) / delta;
			}
			hue = sector / 6f;
			if (hue < 0f)
			{
				hue += 1f;
			}
		}

		private void updateRgb()
		{
			float h = (hue >= 1f ? 0f : hue) * 6f;
			int sector = Mathf.FloorToInt(h);
			float fraction = h - sector;
			float p = brightness * (1f - saturation);
			float q = brightness * (1f - saturation * fraction);
			float t = brightness * (1f - saturation * (1f - fraction));
			switch (sector)
			{
				case 0:
					red = brightness; green = t; blue = p;
					break;
				case 1:
					red = q; green = brightness; blue = p;
					break;
				case 2:
					red = p; green = brightness; blue = t;
					break;
				case 3:
					red = p; green = q; blue = brightness;
					break;
				case 4:
					red = t; green = p; blue = brightness;
					break;
				default:
					red = brightness; green = p; blue = q;
					break;
			}
		}

		private void sendColorChanged()
		{
			ColorPickerComponent[] components = GetComponentsInChildren<ColorPickerComponent>();
			for (int i = 0; i < components.Length; i++)
			{
				components[i].OnColorChanged();
			}
		}
	}
}
