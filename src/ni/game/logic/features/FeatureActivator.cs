namespace ni.game.logic.features
{
	/// <summary>
	/// What starts a feature's actions, as data names it in an activator's "type" field (the member
	/// names are the JSON values). An activator with no type is a click.
	/// </summary>
	public enum FeatureActivator
	{
		click,
		hoverEnter,
		/// <summary> Like hoverEnter, but only the first time. </summary>
		hoverEnterOnce,
		hoverLeave,
		timer,
		checkPath,
		/// <summary> Runs at bind time, unless the level starts from a checkpoint. </summary>
		autorun,
		/// <summary> Runs at bind time only when the level starts from a checkpoint. </summary>
		autorunFromCheckpoint
	}
}
