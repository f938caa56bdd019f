/*
 * Integer rectangle holding four edges, filled by GetWindowRect and printed as "(Left, Top, Right,
 * Bottom)".
 */
namespace ni.utils.win32
{
	public struct RECT
	{
		public RECT(int left, int top, int right, int bottom)
		{
			this.Left = left;
			this.Top = top;
			this.Right = right;
			this.Bottom = bottom;
		}

		public override string ToString()
		{
			return string.Concat(new string[]
			{
				"(",
				this.Left.ToString(),
				", ",
				this.Top.ToString(),
				", ",
				this.Right.ToString(),
				", ",
				this.Bottom.ToString(),
				")"
			});
		}

		public int Left;

		public int Top;

		public int Right;

		public int Bottom;
	}
}
