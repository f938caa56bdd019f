/*
 * Provides 2D segment geometry on Unity Vector2 values. orientation decides turn direction through
 * a cross product, and isIntersected combines four orientations, optionally with onSegment for
 * touching cases. haveIntersectionPoint then solves the two line equations for the crossing point.
 * sqrShortestDistance projects a point onto a segment, and the findNearestSegment methods scan
 * consecutive PolyPoint pairs with it. Colinearity is judged with the shared NIMathUtils
 * tolerances.
 */
using System.Collections.Generic;
using ni.ui.controls;
using UnityEngine;

namespace ni.utils.math {
	public static class SegmentsMath {
		/// <summary>
		/// One edge's term of a shoelace-style sum. Summed over consecutive vertex pairs, the sign
		/// of the total shows the winding direction.
		/// </summary>
		public static float getClockwiseChecker(Vector2 a, Vector2 b) {
			return (a.x - b.x) * (a.y + b.y);
		}

		/// источник алгоритма
		/// https://www.geeksforgeeks.org/check-if-two-given-line-segments-intersect/ 
		/// <paramref name="p"/> <paramref name="q"/> <paramref name="r"/> must be colinear (on same line)
		/// returns true if q on segment [p, r]
		public static bool onSegment(Vector2 p, Vector2 q, Vector2 r) {
			// This is only a bounding-box test, so it means "on the segment" only when the three
			// points are already known to be colinear.
			if (q.x <= Mathf.Max(p.x, r.x) && q.x >= Mathf.Min(p.x, r.x) &&
			    q.y <= Mathf.Max(p.y, r.y) && q.y >= Mathf.Min(p.y, r.y))
				return true;

			return false;
		}

		/// <returns>
		/// 0 --> p, q and r are colinear
		/// 1 --> Clockwise
		/// 2 --> Counterclockwise
		/// </returns>
		public static int orientation(Vector2 p, Vector2 q, Vector2 r) {
			// Sign of the cross product of pq and qr. For p(0,0), q(1,0) and r(1,1), val is 0*0 -
			// 1*1 = -1, giving 2, which is counterclockwise.
			var val = (q.y - p.y) * (r.x - q.x) - (q.x - p.x) * (r.y - q.y);
			if (NIMathUtils.zero(val)) return 0; // colinear

			return val > 0 ? 1 : 2; // clock or counterclock wise
		}

		public static bool haveIntersectionPoint(Vector2 p1, Vector2 p2, Vector2 q1, Vector2 q2, out Vector2 point) {
			if (!isIntersected(p1, p2, q1, q2)) {
				point = default;
				return false;
			}

			// If the first segment is vertical, its x is used in the second segment's line
			// equation instead of dividing by a near-zero run.
			var delta = p1.x - p2.x;
			if (delta < 0) delta = -delta;
			if (delta < NIMathUtils.DEpsilon) {
				double k2 = (q2.y - q1.y) / (q2.x - q1.x);
				double b2 = q1.y - k2 * q1.x;

				point = new Vector2(p1.x, (float) (k2 * p1.x + b2));
				return true;
			}

			delta = q1.x - q2.x;
			if (delta < 0) delta = -delta;
			if (delta < NIMathUtils.DEpsilon) {
				double k1 = (p2.y - p1.y) / (p2.x - p1.x);
				double b1 = p1.y - k1 * p1.x;

				point = new Vector2(q1.x, (float) (k1 * q1.x + b1));
				return true;
			}

			// Slopes are divided in float and then widened. For (0,0)-(2,2) and (0,2)-(2,0), k is
			// 1 and -1 and b is 0 and 2, so x = 2/2 = 1 and y = (2 + 0)/2 = 1.
			double k_1 = (p2.y - p1.y) / (p2.x - p1.x);
			double k_2 = (q2.y - q1.y) / (q2.x - q1.x);

			double b_1 = p1.y - k_1 * p1.x;
			double b_2 = q1.y - k_2 * q1.x;

			var vx = (b_2 - b_1) / (k_1 - k_2);
			var vy = (k_1 * b_2 - k_2 * b_1) / (k_1 - k_2);

			point = new Vector2((float) vx, (float) vy);
			return true;
		}

		/// <summary>
		/// https://www.geeksforgeeks.org/check-if-two-given-line-segments-intersect/
		/// </summary>
		/// <returns>Returns true if the line segment 'p1q1' and 'p2q2' intersect.</returns>
		public static bool isIntersected(Vector2 p1, Vector2 q1, Vector2 p2, Vector2 q2,
			bool useSpecialCases = false) {
			// Find the four orientations needed for general and  
			// special cases 
			var o1 = orientation(p1, q1, p2);
			// Segments p1q1 and p2q2 cross properly when each one's endpoints fall on opposite
			// sides of the other. Touching or overlapping colinear cases count only when
			// useSpecialCases is true.
			var o2 = orientation(p1, q1, q2);
			var o3 = orientation(p2, q2, p1);
			var o4 = orientation(p2, q2, q1);

			// General case 
			if (o1 != o2 && o3 != o4)
				return true;

			// Special Cases 
			// p1, q1 and p2 are colinear and p2 lies on segment p1q1 
			if (useSpecialCases) {
				if (o1 == 0 && onSegment(p1, p2, q1)) return true;

				// p1, q1 and q2 are colinear and q2 lies on segment p1q1 
				if (o2 == 0 && onSegment(p1, q2, q1)) return true;

				// p2, q2 and p1 are colinear and p1 lies on segment p2q2 
				if (o3 == 0 && onSegment(p2, p1, q2)) return true;

				// p2, q2 and q1 are colinear and q1 lies on segment p2q2 
				if (o4 == 0 && onSegment(p2, q1, q2)) return true;
			}

			return false;
		}

		public static float angleRad(Vector2 a, Vector2 b) {
			// This gives the angle in [0, Pi] only when both vectors have unit length.
			return Mathf.Acos(Vector2.Dot(a, b));
		}

		public static float angleDeg(Vector2 a, Vector2 b) {
			return Mathf.Acos(Vector2.Dot(a, b)) * Mathf.Rad2Deg;
		}

		/// <returns>[-Pi, Pi]</returns>
		public static float orientationRad(Vector2 vector) {
			return Mathf.Atan2(vector.y, vector.x);
		}

		/// <returns>[0, 2Pi]</returns>
		public static float orientationRadPositive(Vector2 vector) {
			var angle = Mathf.Atan2(vector.y, vector.x);
			if (angle < 0) angle += NIMathUtils.TWO_PI_F;
			return angle;
		}

		/// <returns>[-180, 180]</returns>
		public static float orientationDeg(Vector2 vector) {
			return Mathf.Atan2(vector.y, vector.x) * Mathf.Rad2Deg;
		}

		/// <returns>[0, 360]</returns>
		public static float orientationDegPositive(Vector2 vector) {
			var angle = Mathf.Atan2(vector.y, vector.x) * Mathf.Rad2Deg;
			if (angle < 0) angle += 360f;
			return angle;
		}

		public static float sqrShortestDistance(Vector2 p1, Vector2 p2, Vector2 point) {
			var diffx = p2.x - p1.x;
			var diffy = p2.y - p1.y;

			var denominator = diffx * diffx + diffy * diffy;

			// u is the projection of point onto the segment, clamped to [0, 1] so the nearest
			// point stays between the endpoints. For (0,0)-(2,0) and point (3,1), u = 6/4 = 1.5,
			// clamped to 1, so the nearest point is (2,0) and the result is 2.
			var u = ((point.x - p1.x) * diffx + (point.y - p1.y) * diffy) / denominator;

			if (u > 1) {
				u = 1;
			} else if (u < 0) {
				u = 0;
			}

			//the closest point on the segment
			var nearestX = p1.x + u * diffx;
			var nearestY = p1.y + u * diffy;

			var dx = nearestX - point.x;
			var dy = nearestY - point.y;

			return dx * dx + dy * dy;
		}

		/// <summary>
		/// Segments run from i to i+1. When isEnclosed is true, a final segment joins the last
		/// point back to index 0. Ties with &lt;= move the later segment into first place and push
		/// the earlier one to second. The method returns -1, with indexSecond -1, when there is no
		/// segment.
		/// </summary>
		public static int findNearestSegment(List<PolyPoint> polyPoints, Vector2 point, bool isEnclosed,
			out int indexSecond) {
			var indexFirst = -1;

			indexSecond = -1;

			var distFirst = float.MaxValue;
			var distSecond = float.MaxValue;

			var pointsCount = polyPoints.Count;
			var maxIndex = isEnclosed ? pointsCount : pointsCount - 1;
			for (var i = 0; i < maxIndex; i++) {
				var thisPointFirst = polyPoints[i];

				var nextPointIndex = i + 1;
				if (nextPointIndex == pointsCount) nextPointIndex = 0;

				var thisPointSecond = polyPoints[nextPointIndex];

				var distance = sqrShortestDistance(thisPointFirst.Position, thisPointSecond.Position, point);
				if (distance <= distFirst) {
					distSecond = distFirst;
					indexSecond = indexFirst;

					distFirst = distance;
					indexFirst = i;
				} else if (distance < distSecond) {
					distSecond = distance;
					indexSecond = i;
				}
			}

			return indexFirst;
		}

		public static float findNearestSegmentDistance(List<PolyPoint> polyPoints, Vector2 point, bool isEnclosed,
			out Vector2 A, out Vector2 B) {
			return Mathf.Sqrt(findNearestSegmentSqrDistance(polyPoints, point, isEnclosed, out A, out B));
		}

		/// <summary>
		/// Keeps the nearest segment, preferring the later one on ties, and returns its endpoints
		/// in A and B. With no segments indexFirst stays -1, and indexing by it throws.
		/// </summary>
		public static float findNearestSegmentSqrDistance(List<PolyPoint> polyPoints, Vector2 point, bool isEnclosed,
			out Vector2 A, out Vector2 B) {
			var distFirst = float.MaxValue;

			var pointsCount = polyPoints.Count;
			var maxIndex = isEnclosed ? pointsCount : pointsCount - 1;

			var indexFirst = -1;
			var indexSecond = -1;
			for (var i = 0; i < maxIndex; i++) {
				var thisPointFirst = polyPoints[i];

				var nextPointIndex = i + 1;
				if (nextPointIndex == pointsCount) nextPointIndex = 0;

				var thisPointSecond = polyPoints[nextPointIndex];

				var distance = sqrShortestDistance(thisPointFirst.Position, thisPointSecond.Position, point);
				if (distance <= distFirst) {
					distFirst = distance;

					indexFirst = i;
					indexSecond = nextPointIndex;
				}
			}

			A = polyPoints[indexFirst].Position;
			B = polyPoints[indexSecond].Position;

			return distFirst;
		}

		public static float findNearestSegmentDistance(List<PolyPoint> polyPoints, Vector2 point, bool isEnclosed) {
			return findNearestSegmentDistance(polyPoints, point, isEnclosed, out _, out _);
		}

		public static float findNearestSegmentSqrDistance(List<PolyPoint> polyPoints, Vector2 point, bool isEnclosed) {
			return findNearestSegmentSqrDistance(polyPoints, point, isEnclosed, out _, out _);
		}

		public static float shortestDistance(Vector2 p1, Vector2 p2, Vector2 point) {
			return Mathf.Sqrt(sqrShortestDistance(p1, p2, point));
		}

		public static Vector2 getSegmentPointFromPerpendicular(Vector2 A, Vector2 B, Vector2 point) {
			var a_x = A.x;
			var a_y = A.y;
			var diffx = B.x - a_x;
			var diffy = B.y - a_y;
			var denominator = diffx * diffx + diffy * diffy;

			// Unlike sqrShortestDistance, u is not clamped, so the result lies on the infinite
			// line. For A(0,0), B(2,0) and point (3,1), it returns (3,0).
			var u = ((point.x - a_x) * diffx + (point.y - a_y) * diffy) / denominator;

			//the closest point on the segment
			var nearestX = a_x + u * diffx;
			var nearestY = a_y + u * diffy;

			return new Vector2(nearestX, nearestY);
		}
	}
}
