namespace ni.utils.colorpicker
{
	/// <summary>
	/// One parameter of the colour a Picker edits, each from 0 to 1: a channel (red, green, blue,
	/// alpha) or a part of its hue, saturation and value form.
	/// </summary>
	public enum ColorParamType
	{
		R,
		G,
		B,
		A,
		Hue,
		Saturation,
		Value
	}
}
