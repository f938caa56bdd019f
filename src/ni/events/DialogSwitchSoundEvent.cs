namespace ni.events
{
    /// <summary>
    /// Asks for the sound of a dialog moving on to its next frame; the game's boot manager plays
    /// it.
    /// </summary>
    public class DialogSwitchSoundEvent : AbstractEvent
    {
    }
}
