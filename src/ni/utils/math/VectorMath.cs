namespace ni.utils.math
{
	/// <summary>
	/// Vector maths on plain coordinates.
	/// </summary>
	public static class VectorMath
	{
		/// <summary>
		/// The square of the distance between (x1, y1) and (x2, y2); (0, 0) to (3, 4) gives 25.
		/// </summary>
		public static float distanceSqr(float x1, float y1, float x2, float y2)
		{
			float dx = x2 - x1;
			float dy = y2 - y1;
			return dx * dx + dy * dy;
		}
	}
}
