namespace ni.ui.controls.scroll
{
	/// <summary>
	/// Fills the grid item view shown for the item at index.
	/// </summary>
	public delegate void OnProvideViewDelegate(int index, IWindowControl view);
}
