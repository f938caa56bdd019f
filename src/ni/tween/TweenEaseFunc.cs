namespace ni.tween
{
    /// <summary>
    /// An ease curve (see ni.tween.ease): the value at curTime of a change of deltaValue from
    /// startValue over duration.
    /// </summary>
    public delegate float TweenEaseFunc(float curTime, float duration, float startValue, float deltaValue);
}
