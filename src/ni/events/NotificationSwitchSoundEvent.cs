namespace ni.events
{
    /// <summary>
    /// Asks for the sound of a notification showing its next text; the game's boot manager plays
    /// it.
    /// </summary>
    public class NotificationSwitchSoundEvent : AbstractEvent
    {
    }
}
