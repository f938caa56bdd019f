namespace rescueteam
{
	/// <summary>
	/// Tab of the base guide window an entry is shown on; data names it in "tabType" (Person when
	/// missing).
	/// </summary>
	public enum GuideForBaseTabType
	{
		Person,
		Build,
		Call
	}
}
