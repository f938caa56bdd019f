namespace rescueteam.ui
{
	/// <summary>
	/// A window that a map level button opens for its level (start window, auto mission window).
	/// </summary>
	public interface ILevelWindow
	{
		/// <summary>
		/// True while the window is shown for the given level.
		/// </summary>
		bool isOpened(int levelNum);

		void hideWindow();
	}
}
