namespace ni.game.logic.actions
{
    /// <summary>
    /// How a gameplay entity leaves the level (EntityUtils.destroyGameplayEntity), as data names it
    /// in a destroy action's "animation" (the member names are the JSON values).
    /// </summary>
    public enum DestroyAnimation
    {
        /// <summary> The object's own destroy sequence when it has one, otherwise at once. </summary>
        none,
        /// <summary> Fades out through a tween. </summary>
        destroyTween,
        /// <summary> Removed at once, its spots unblocked. </summary>
        immediately
    }
}
