using System.Collections.Generic;
using UnityEngine;

namespace ni.utils.math {
	public class Polygon2 {
		private readonly List<Vector2> myPoints;
		private object myData = null;

		private float myBoundingBox_xMax;
		private float myBoundingBox_xMin;
		private float myBoundingBox_yMax;
		private float myBoundingBox_yMin;

		public Polygon2() {
			myPoints = new List<Vector2>();
		}

		public Polygon2(List<Vector2> points) {
			myPoints = points;
			if (points.Count > 0) {
				myBoundingBox_xMax = myBoundingBox_xMin = points[0].x;
				myBoundingBox_yMax = myBoundingBox_yMin = points[0].y;
			}
			foreach (var point in points) {
				updateBoundingBox(point);
			}
		}

		/// <summary>
		/// Must run before the point is appended, because an empty list is what seeds the box from
		/// the first point.
		/// </summary>
		private void updateBoundingBox(Vector2 point) {
			if (myPoints.Count == 0) {
				myBoundingBox_xMax = point.x;
				myBoundingBox_xMin = point.x;
				myBoundingBox_yMax = point.y;
				myBoundingBox_yMin = point.y;
				return;
			}

			if (point.x > myBoundingBox_xMax) {
				myBoundingBox_xMax = point.x;
			} else if (point.x < myBoundingBox_xMin) {
				myBoundingBox_xMin = point.x;
			}

			if (point.y > myBoundingBox_yMax) {
				myBoundingBox_yMax = point.y;
			} else if (point.y < myBoundingBox_yMin) {
				myBoundingBox_yMin = point.y;
			}
		}

		public object getData() {
			return myData;
		}

		public void setData(object data) {
			myData = data;
		}

		public int pointsCount() {
			return myPoints.Count;
		}

		public void add(Vector2 point) {
			updateBoundingBox(point);
			myPoints.Add(point);
		}

		public void add(int index, Vector2 point) {
			updateBoundingBox(point);
			myPoints.Insert(index, point);
		}

		/// <summary>
		/// Returns point by index.
		/// Index may be more that count of points, bacause of wrappitng.
		/// If index is negative, than index is wraped from back.
		/// </summary>
		public Vector2 get(int index) {
			// Negative indices count from the end, for example -1 is the last point. An empty
			// polygon throws DivideByZeroException.
			var selected = wrap(index, pointsCount());

			return myPoints[selected];
		}

		/// <summary>
		/// Добавляет точки из <paramref name="source"/> не включая last
		/// points[start], ..., point[last - 1]
		/// </summary>
		public void addFrom(Polygon2 source, int start, int end) {
			for (var i = start; i < end; i++) {
				add(source.get(i));
			}
		}

		/// <summary>
		/// Делает новый полигон из точек points[start], ..., points[end - 1].
		/// </summary>
		public Polygon2 slice(int start, int end) {
			var result = new Polygon2();
			result.addFrom(this, start, end);

			return result;
		}

		private static int wrap(int a, int b) {
			// C# % keeps the sign of a, so negatives need +b. An exact multiple, for example -5
			// with b 5, gives 5 and is out of range.
			return a >= 0 ? a % b : a % b + b;
		}

		private bool inBoundingBox(Vector2 point) {
			if (point.x < myBoundingBox_xMin || point.x > myBoundingBox_xMax
			    || point.y < myBoundingBox_yMin || point.y > myBoundingBox_yMax)
				return false;

			return true;
		}

		public bool distanceMoreThan(Vector2 point, float distance) {
			// Starting from the last point closes the polygon with the edge from the last point
			// back to the first.
			var first = myPoints[myPoints.Count - 1];
			for (var i = 0; i < myPoints.Count; ++i) {
				var second = myPoints[i];

				if (SegmentsMath.shortestDistance(first, second, point) < distance)
					return false;

				first = second;
			}

			return true;
		}

		/// <summary>
		/// does not work if polygon like 8, closed area is used instead
		/// also does not work when projection is far horizontaly from left most point of Polygon2.
		/// </summary>
		/// <see cref="https://rosettacode.org/wiki/Ray-casting_algorithm#C.23"/>
		public bool contains(Vector2 point) {
			if (inBoundingBox(point)) {
				// The ray start is pushed far left of the box so the test segment reaches past
				// every edge.
				var horizontalLength = (myBoundingBox_xMax - myBoundingBox_xMin) / Mathf.Epsilon;

				var ray = new Vector2(myBoundingBox_xMin - horizontalLength, myBoundingBox_yMin);

				var count = 0;

				var first = myPoints[myPoints.Count - 1];
				for (var i = 0; i < myPoints.Count; ++i) {
					var second = myPoints[i];

					if (SegmentsMath.isIntersected(first, second, ray, point))
						count++;

					first = second;
				}

				// Odd crossing count means inside, per the even-odd rule.
				if ((count & 1) != 0) return true;
			}

			return false;
		}
	}
}
