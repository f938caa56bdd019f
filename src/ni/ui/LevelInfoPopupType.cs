namespace ni.ui
{
    /// <summary>
    /// The two views of LevelInfoPopup: what an entity requires, or what is missing to work with
    /// it.
    /// </summary>
    public enum LevelInfoPopupType
    {
        RequiredResourcesAndWorkers,
        NotEnoughResourcesAndWorkers
    }
}
