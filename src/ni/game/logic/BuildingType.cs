namespace ni.game.logic
{
	/// <summary>
	/// The kind of a building the player can place, as data names it in "buildingType" (the member
	/// names are the JSON values; production when absent). The data model lists buildings by kind.
	/// </summary>
	public enum BuildingType
	{
		production,
		workerBase,
		decor
	}
}
