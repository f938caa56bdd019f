namespace ni.game.logic
{
	/// <summary>
	/// How an object's blocker bounds affect the path spots under them, as data names it in a
	/// descriptor's "blockerType" (the member names are the JSON values; SmallBlocker when absent,
	/// HardBlocker when "spotBlocker" is set). TerrainManager gives each kind its spot cost.
	/// </summary>
	public enum BlockerType
	{
		/// <summary> Disables the spots outright. </summary>
		None,
		/// <summary> Costs the spot manager's minimal cost: passable, barely avoided. </summary>
		NotBlocker,
		/// <summary> Costs 100. </summary>
		SmallBlocker,
		/// <summary> Costs 100000: practically impassable. </summary>
		HardBlocker,
		/// <summary> A production building: minimal cost once per spot, and its spots are targets. </summary>
		Production,
		/// <summary> The empty descriptor's kind. </summary>
		DisableSpots
	}
}
