namespace ni.animation.mesh
{
    /// <summary>
    /// How MeshAnimator switches to a sequence. Data stores it by name ("sequenceSwitch").
    /// </summary>
    public enum SequenceSwitchType
    {
        /// <summary>
        /// The default: plays the sequence's intro ("in") first when it has one; when stopping,
        /// plays the outro.
        /// </summary>
        Normal,
        /// <summary> Switches at once, with no intro. </summary>
        Force,
        /// <summary> For a newly created object: plays the "new" intro, else the "in" one. </summary>
        New,
        /// <summary> When stopping: plays the "del" sequence, else the outro. </summary>
        Out
    }
}
