namespace ni.ui.windows.notification
{
    /// <summary>
    /// The windows whose content UpdateWindowUtils refreshes. Each value equals that of the
    /// UIButtonType button that opens the window, so a button type casts to its window type.
    /// </summary>
    public enum UIWindowType
    {
        CreateBuildingWindow = 1,
        BuyWorkerWindow = 2,
        ScienceWindow = 3,
        ResearchWindow = 4,
        BuyTechnicWindow = 5,
        MapWindow = 6
    }
}
