namespace ni.events
{
    /// <summary>
    /// Asks for the sound of a popup (a tutorial window) being shown; the game's boot manager plays
    /// it.
    /// </summary>
    public class PopupSwitchSoundEvent : AbstractEvent
    {
    }
}
