namespace ni.events
{
    /// <summary>
    /// Asks for the sound of a window opening or closing; the game's boot manager plays it.
    /// </summary>
    public class WindowSoundEvent : AbstractEvent
    {
    }
}
