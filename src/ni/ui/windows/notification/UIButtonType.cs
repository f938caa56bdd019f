namespace ni.ui.windows.notification
{
    /// <summary>
    /// The UI buttons that NotificationManager puts notification indicators on. A button that
    /// opens a window has the value of that window's UIWindowType; None is no button.
    /// </summary>
    public enum UIButtonType
    {
        None = 0,
        CreateBuildingButton = 1,
        BuyWorkerButton = 2,
        ScienceButton = 3,
        ResearchButton = 4,
        BuyTechnicButton = 5,
        MapButton = 6,
        WorkerSpecTab,
        MedicSpecTab,
        PoliceSpecTab,
        FireSpecTab,
        VeterinarianSpecTab,
        PilotSpecTab,
        DiverSpecTab,
        DispatcherSpecTab,
        EngineerSpecTab,
        DogSpecTab
    }
}
