namespace rescueteam
{
	/// <summary>
	/// Tab a research item belongs to; data names it in "type" (Engineering when missing).
	/// </summary>
	public enum ResearchType
	{
		Engineering,
		Laboratory
	}
}
