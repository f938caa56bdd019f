namespace ni.ui.controls
{
    /// <summary>
    /// The visual state of a button. The four real states are frame and sequence indices of the
    /// button art (up, hover, down, disabled); none, before any state, is below them.
    /// </summary>
    public enum NIButtonStates
    {
        none = -1,
        up = 0,
        hover = 1,
        down = 2,
        disabled = 3
    }
}
