/*
 * Draws an arrow as a shaft from pos to pos + direction plus four short head lines at the tip,
 * either through Gizmos or through Debug.DrawRay; the Gizmos path leaves Gizmos.color set to the
 * head color afterwards.
 */
using UnityEngine;

namespace ni.utils.debug.gizmos
{
	public static class GizmosArrow
	{
		public static void forGizmo( Vector3 pos, Vector3 direction, float arrowHeadLength = 0.25f, float arrowHeadAngle = 20.0f)
		{
			Gizmos.DrawRay(pos, direction);

			drawArrowEnd( true, pos, direction, Gizmos.color, arrowHeadLength, arrowHeadAngle);
		}

		public static void forGizmo(Vector3 pos, Vector3 direction, Color color, float arrowHeadLength = 0.25f, float arrowHeadAngle = 20.0f)
		{
			Gizmos.DrawRay(pos, direction);

			drawArrowEnd( true, pos, direction, color, arrowHeadLength, arrowHeadAngle);
		}

		/// <summary>
		/// The shaft uses Debug.DrawRay's default color while the head uses the current
		/// Gizmos.color.
		/// </summary>
		public static void forDebug(Vector3 pos, Vector3 direction, float arrowHeadLength = 0.25f, float arrowHeadAngle = 20.0f)
		{
			Debug.DrawRay(pos, direction);

			drawArrowEnd( false, pos, direction, Gizmos.color, arrowHeadLength, arrowHeadAngle);
		}

		public static void forDebug(Vector3 pos, Vector3 direction, Color color, float arrowHeadLength = 0.25f, float arrowHeadAngle = 20.0f)
		{
			Debug.DrawRay(pos, direction, color);

			drawArrowEnd( false, pos, direction, color, arrowHeadLength, arrowHeadAngle);
		}

		private static void drawArrowEnd(bool gizmos, Vector3 pos, Vector3 direction, Color color, float arrowHeadLength = 0.25f, float arrowHeadAngle = 20.0f)
		{
			// LookRotation turns local forward into direction, so Vector3.back tilted by the angle
			// points back along the shaft; the first two tilt about local X and the last two about
			// Y, giving four lines spread around the shaft, each arrowHeadLength long regardless
			// of the shaft's length.
			Vector3 right = Quaternion.LookRotation(direction) * Quaternion.Euler( arrowHeadAngle, 0, 0 ) * Vector3.back;

			Vector3 left = Quaternion.LookRotation(direction) * Quaternion.Euler( - arrowHeadAngle, 0, 0 ) * Vector3.back;

			Vector3 up = Quaternion.LookRotation(direction) * Quaternion.Euler( 0, arrowHeadAngle, 0 ) * Vector3.back;

			Vector3 down = Quaternion.LookRotation(direction) * Quaternion.Euler( 0, - arrowHeadAngle, 0 ) * Vector3.back;

			if( gizmos )
			{
				Gizmos.color = color;

				Gizmos.DrawRay(pos + direction, right * arrowHeadLength);
				Gizmos.DrawRay(pos + direction, left * arrowHeadLength);
				Gizmos.DrawRay(pos + direction, up * arrowHeadLength);
				Gizmos.DrawRay(pos + direction, down * arrowHeadLength);
			}
			else
			{
				Debug.DrawRay(pos + direction, right * arrowHeadLength, color);
				Debug.DrawRay(pos + direction, left * arrowHeadLength, color);
				Debug.DrawRay(pos + direction, up * arrowHeadLength, color);
				Debug.DrawRay(pos + direction, down * arrowHeadLength, color);
			}

		}
	}
}
