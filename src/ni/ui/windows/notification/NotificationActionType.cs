namespace ni.ui.windows.notification
{
    /// <summary>
    /// What a notification creates, read by name from the notification's "action" field.
    /// </summary>
    public enum NotificationActionType
    {
        CreateMission,
        CreateMessage,
        CreateTip,
        CreateUnblockedTip,
        CreateLevelTask
    }
}
