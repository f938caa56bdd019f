/*
 * Plain integer point with a constructor and "(X, Y)" text form.
 */
namespace ni.utils.win32
{
	public struct POINT
	{
		public POINT(int aX, int aY)
		{
			this.X = aX;
			this.Y = aY;
		}

		public override string ToString()
		{
			return "(" + this.X.ToString() + ", " + this.Y.ToString() + ")";
		}

		public int X;

		public int Y;
	}
}
