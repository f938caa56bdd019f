using UnityEngine;

namespace ni.utils.colorpicker.Utilities
{
	/// <summary>
	/// Small colour maths for the colour picker: keeping parameters in range and the opposite
	/// colour.
	/// </summary>
	public static class ColorHelper
	{
		/// <summary>
		/// A hue goes round a circle, so it is wrapped into 0 (inclusive) to 1 (exclusive): 1.25
		/// gives 0.25, -0.25 gives 0.75.
		/// </summary>
		public static float ClumpHue(float hue)
		{
			hue %= 1f;
			if (hue < 0f)
			{
				hue += 1f;
			}
			return hue;
		}

		/// <summary>
		/// The value held between 0 and 1.
		/// </summary>
		public static float Clump(float value)
		{
			return Mathf.Clamp01(value);
		}

		/// <summary>
		/// The opposite colour, each of red, green and blue taken from 1; alpha stays.
		/// </summary>
		public static Color InvertColor(this Color color)
		{
			return new Color(1f - color.r, 1f - color.g, 1f - color.b, color.a);
		}
	}
}
