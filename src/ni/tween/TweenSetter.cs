namespace ni.tween
{
    /// <summary>
    /// Receives the tweened value on each update.
    /// </summary>
    public delegate void TweenSetter(float value);
}
