namespace rescueteam.ui.components
{
	/// <summary>
	/// State of an auto mission button: not started, counting down, or finished and waiting to be
	/// collected.
	/// </summary>
	public enum AutoMissionState
	{
		NotRunning,
		Running,
		Completed
	}
}
