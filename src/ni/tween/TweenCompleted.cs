namespace ni.tween
{
    /// <summary>
    /// Called once when a tween completes.
    /// </summary>
    public delegate void TweenCompleted();
}
