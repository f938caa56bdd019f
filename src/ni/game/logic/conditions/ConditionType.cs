namespace ni.game.logic.conditions
{
	/// <summary>
	/// The kind of a condition, as data names it in a condition's "type" field: the member names
	/// are what the JSON holds (JsonSerializer.getEnum), so they matter and the numbers do not.
	/// none is the fallback for a missing or unknown type. The popup that explains why a block
	/// failed is told the failing condition's type.
	/// </summary>
	public enum ConditionType
	{
		none,
		blackboard,
		blackboardContainsKey,
		blackboardNotContainsKey,
		isEnoughResources,
		isStatementValid,
		checkPath,
		checkProfile,
		extraModeAvailable,
		hasLabel,
		switchVar,
		repeatsVar,
		ifWorkerParked,
		timedDataExists,
		timedDataCompleted,
		/// <summary> Passes only in the collector's edition (ActionBase's conditions). </summary>
		collectorsEdition,
		/// <summary> Passes only in the standard edition (ActionBase's conditions). </summary>
		standardEdition
	}
}
