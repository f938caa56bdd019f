/*
 * Each GUI pass outlines two origin-centered world frames, projected through the main camera into
 * screen space and drawn as translucent red borders.
 */
using App;
using ni.utils.draw;
using UnityEngine;

namespace ni.utils.debug.gizmos
{
	public class WorkScreen4x3 : MonoBehaviour
	{
		private float halfHeight = 5.4f;

		private void draw4x3()
		{
			// Half width 4 * 5.4 / 3 = 7.2 gives a 14.4 x 10.8 frame; draw16x9 uses half width 9.6
			// for 19.2 x 10.8, both at half height 5.4.
			float halfWidth = 4.0f * this.halfHeight / 3.0f;
			Camera uiCamera = GameContext.MainCamera;
			Vector3 bottomLeft = uiCamera.WorldToScreenPoint( new Vector3( -halfWidth, -this.halfHeight, 0.0f ) );
			Vector3 topRight = uiCamera.WorldToScreenPoint( new Vector3( halfWidth, this.halfHeight, 0.0f ) );
			DrawUtils.drawScreenRectBorder( new Rect( ( Vector2 )bottomLeft, ( Vector2 )( topRight - bottomLeft ) ), 2, new Color( 1f, 0.0f, 0.0f, 0.3f ) );
		}

		private void draw16x9()
		{
			Vector3 bottomLeft = ( GameContext.MainCamera ).WorldToScreenPoint( new Vector3( -9.6f, -this.halfHeight, 0.0f ) );
			Vector3 topRight = ( GameContext.MainCamera ).WorldToScreenPoint( new Vector3( 9.6f, this.halfHeight, 0.0f ) );
			DrawUtils.drawScreenRectBorder( new Rect( ( Vector2 )bottomLeft, ( Vector2 )( topRight - bottomLeft ) ), 2, new Color( 1f, 0.0f, 0.0f, 0.3f ) );
		}

		private void OnGUI()
		{
			draw4x3();
			draw16x9();
		}
	}
}
