using System;

namespace ni.utils.math
{
	/// <summary>
	/// Measures of triangles.
	/// </summary>
	public static class TriangleGeometryUtil
	{
		/// <summary>
		/// The height of an equilateral triangle with sides of the given length: side · √3 / 2, so
		/// a side of 2 gives about 1.732.
		/// </summary>
		public static float calculateEquilateralTriangleHeight(float side)
		{
			return side * (float)Math.Sqrt(3.0) / 2f;
		}
	}
}
