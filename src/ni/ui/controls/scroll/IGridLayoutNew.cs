namespace ni.ui.controls.scroll
{
	/// <summary>
	/// The content of a NISlideAreaNew: a grid that shows count items in views loaded from one
	/// template file, filled by the view delegate.
	/// </summary>
	public interface IGridLayoutNew
	{
		void setGridItemTemplate(string templatePath);

		/// <summary>
		/// Columns and rows of the grid (0 rows: as many as the items need) and the gaps between
		/// them.
		/// </summary>
		void setParameters(uint columns, uint rows, float columnGap, float rowGap);

		void setup(uint count, OnProvideViewDelegate onProvideView);
	}
}
