namespace ni.ui.levelui
{
	/// <summary>
	/// A global resource kept in the player's profile. Its name is the profile key (e.g.
	/// "GLOBAL_COINS") and the name data uses in cost and profit lists ("GLOBAL_COINS=50"). NONE,
	/// the default, is no resource.
	/// </summary>
	public enum SpecialResource
	{
		NONE,
		GLOBAL_COINS,
		RESEARCH_POINTS,
		HONOR_POINTS
	}
}
