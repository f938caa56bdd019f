using UnityEngine;

namespace ni.utils.color
{
	/// <summary>
	/// Class with color related utilities.
	/// </summary>
    public static class ColorUtil
    {
		/// <summary>
		/// Returns color in integer representation.
		/// </summary>
		public static int toInt( Color color )
		{
			// The cast to Color32 turns each 0..1 channel into a byte before packing.
			Color32 color32 = (Color32)color;

			// Packs alpha into the top byte, then red, green and blue; an alpha of 128 or more
			// makes the result negative.
			int r = color32.a << 24;
			int g = color32.r << 16;
			int b = color32.g << 8;
			int a = color32.b;

			return 0
			       | r
			       | g
			       | b
			       | a;
		}
		
		/// <summary>
		/// Creates color from an integer presentation.
		/// </summary>
		public static Color fromInt( int color )
		{
			// Masking after each shift drops the sign bits that >> copies in from a negative int,
			// so fromInt reverses toInt.
			byte a = (byte)((color >> 24) & 0xff);
			byte r = (byte)((color >> 16) & 0xff);
			byte g = (byte)((color >> 8) & 0xff);
			byte b = (byte)((color) & 0xff);

			return new Color32( r, g, b, a );
		}
		
		/// <summary>
		/// Converts given color to gray scale.
		/// </summary>
		public static Color getGrayscaleColor( this Color color )
		{
			float colorGrayScale = color.grayscale;

			// Alpha is kept; only the color channels take the grayscale value.
			return new Color( colorGrayScale, colorGrayScale, colorGrayScale, color.a );
		}
		
		/// <summary>
		/// Gets hsv color values from rgb values.
		/// </summary>
		public static Vector3 rgb2hsv( Color color )
		{
			float r = color.r;
			float g = color.g;
			float b = color.b;
			
			float cmin = Mathf.Min( Mathf.Min( r, g ), b );
			float cmax = Mathf.Max( Mathf.Max( r, g ), b );

			float ret_v = cmax;

			float delta = cmax - cmin;

			// Grays have no spread; the tiny delta avoids dividing by zero and gives hue 0 and a
			// saturation of 0.00001 / cmax, e.g. 0.00002 for a 0.5 gray.
			if( delta == 0.0f )
			{
				delta = 0.00001f;
			}

			float ret_h = 0.0f;
			float ret_s = 0.0f;

			// Black keeps saturation 0.
			if( cmax > 0.0f )
			{
				ret_s = delta / cmax;
			}
			
			// cmax is at least every channel, so these tests find the largest one; ties go to red,
			// then green.
			if( cmax <= r )
			{
				// Adding 6 * delta when g < b keeps hue non-negative; (1, 0, 0.5) gives (-0.5 + 6)
				// / 6 = 0.917.
				ret_h = ( g - b ) + delta * ( ( g < b ) ? 6 : 0 );
				ret_h /= ( 6.0f * delta );
			}
			else if( cmax <= g )
			{
				ret_h = ( b - r ) + delta * 2.0f;
				ret_h /= ( 6.0f * delta );
			}
			else if( cmax <= b )
			{
				ret_h = ( r - g ) + delta * 4.0f;
				ret_h /= ( 6.0f * delta );
			}

			return new Vector3( ret_h, ret_s, ret_v );
		}
		
		/// <summary>
		/// Converts hsv color values to rgb values.
		/// </summary>
		public static Color hsv2rgb( float h, float s, float v )
		{
			// h is a fraction of the full circle: i is the sector and f the position inside it; h
			// = 1 gives i = 6, which % 6 folds back to the red sector.
			int i = (int)(h * 6);
			
			float f = h * 6 - i;
			
			float p = v * (1 - s);
			float q = v * (1 - f * s);
			float t = v * (1 - (1 - f) * s);
			
			// A negative h gives a negative remainder, which lands in default like sector 5.
			// Example: h 0.5, s 1, v 1 gives i 3, f 0, p 0, q 1, so cyan (0, 1, 1) with alpha 1.
			switch( i % 6 )
			{
				case 0:
				return new Color( v, t, p );
				case 1:
				return new Color( q, v, p );
				case 2:
				return new Color( p, v, t );
				case 3:
				return new Color( p, q, v );
				case 4:
				return new Color( t, p, v );
				case 5:
				default :
				return new Color( v, p, q );
			}
		}
		
		/// <summary>
		/// Converts unity color range to slider input value.
		/// </summary>
		public static int unityHueToEditorHue( float unityHue ) 
		{
			// Hue is only rounded, not scaled, unlike the other channels, which become percents.
			return Mathf.RoundToInt( unityHue );
		}
		
		/// <summary>
		/// Converts unity color saturation to slider input value.
		/// </summary>
		public static int unitySaturationToEditorSaturation( float unitySaturation ) 
		{
			// For example 0.456 becomes 46.
			return Mathf.RoundToInt( unitySaturation * 100.0f );
		}
		
		/// <summary>
		/// Converts unity color range lightness slider input value.
		/// </summary>
		public static int unityLightnessToEditorLightness( float unityLightness ) 
		{
			return Mathf.RoundToInt( unityLightness * 100.0f );
		}
		
		/// <summary>
		/// Converts unity color range to slider input value.
		/// </summary>
		public static int unityAlphaToEditorAlpha( float unityAlpha ) 
		{
			return Mathf.RoundToInt( unityAlpha * 100.0f );
		}
		
		/// <summary>
		/// Converts slider input value to unity color range.
		/// </summary>
		public static float editorHueToUnityHue( int editorHue ) 
		{
			return ( (float)editorHue );
		}
		
		/// <summary>
		/// Converts slider input value to unity color saturation range.
		/// </summary>
		public static float editorSaturationToUnitySaturation( int editorSaturation ) 
		{
			// Reverses the percent scaling: 46 becomes 0.46.
			return editorSaturation / 100.0f;
		}
		
		/// <summary>
		/// Converts slider input value to unity lightness color range.
		/// </summary>
		public static float editorLightnessToUnityLightness( int editorLightness ) 
		{
			return editorLightness / 100.0f;
		}
		
		/// <summary>
		/// Converts slider input value to unity color range.
		/// </summary>
		public static float editorAlphaToUnityAlpha( int editorAlpha ) 
		{
			return editorAlpha / 100.0f;
		}
    }
}
