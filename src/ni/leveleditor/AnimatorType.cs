namespace ni.leveleditor
{
    /// <summary>
    /// Kind of animator an exported atlas describes. Its name is written as the atlas's "format",
    /// which AnimatorRegistry.createFromJson reads back to choose the animator class.
    /// </summary>
    public enum AnimatorType
    {
        meshAnimator,
        splineAnimator,
        spineAnimator
    }
}
