/*
 * Draws a compact IMGUI overlay with the build version, FPS followed by graphics-driver memory in
 * MiB (bytes divided by 1048576), and the level scale when a level object exists; text turns
 * magenta from the FPS label on.
 */
using UnityEngine;

using App;
using ni.utils.str;
using ni.manuscript;
using ni.utils.draw;
using ni.tween;
using ni.game.based;
using ni.utils;
using ni.core;

namespace ni.utils.debug
{
	public class FpsStats : MonoBehaviour
	{
		private static readonly Rect myBuildVersionRect = new Rect( 0, 0, 200, 20 );
		private static readonly Rect myFPSRect = new Rect( 0, getY(), 200, 20 );
		private static readonly Rect myScaleRect = new Rect( 0, getY(), 200, 20 );
		private static readonly Rect myButtonRect = new Rect( 0, getY(), 50, 25 );
		/// <summary>
		/// y has no initializer, so it is already 0 when the Rects above call getY, giving rows at
		/// 20, 40 and 60.
		/// </summary>
		private static int y;
		private static int getY()
		{
			y += 20; return y;
		}
		private Texture2D backTexture;
		private Color myTextColor;
		private Texture2D errorIcon;
		private GUIContent guiContentUsual;

		/// <summary>
		/// The background is created once, but a new style is built per call so the current text
		/// color applies.
		/// </summary>
		private GUIStyle getStyle()
		{
			if( backTexture == null )
			{
				backTexture = new Texture2D( 1, 1, TextureFormat.RGBAFloat, false );
				backTexture.SetPixel( 0, 0, new Color( 0.3f, 0.3f, 0.3f, 0.3f ) );
				backTexture.Apply();
			}
			return new GUIStyle
			{
				fontSize = 12,
				normal =
				{
					textColor = myTextColor,
					background = backTexture
				}
			};
		}

		private void OnGUI()
		{
			GUI.Label( myBuildVersionRect, "Build: " + GameContext.buildVersion, getStyle() );

			myTextColor = Color.magenta;

			float fps = BaseBootManager.Fps;
			GUI.Label(myFPSRect, "FPS: " + fps.ToString( "f2" ) + " "
				+ ( UnityEngine.Profiling.Profiler.GetAllocatedMemoryForGraphicsDriver() / 1048576f ).ToString(), getStyle() );

			LevelObject levelObject = LevelObject.getLevelObject();
			if (levelObject != null)
			{
				GUI.Label(myScaleRect, "Scale: " + levelObject.TransformDataComponent.GetScaleX().ToString("f2"), getStyle());
			}
		}
	}
}
