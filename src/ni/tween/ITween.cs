using ni.utils.str;

namespace ni.tween
{
    /// <summary>
    /// Anything TweenEngine, TweenChain and the tween registry run: a timed process that is
    /// updated each frame until it completes. Tween, TweenChain and TweenDelay implement it.
    /// </summary>
    public interface ITween
    {
        Str getName();
        void setName(Str name);

        bool isUseGameplayTime();
        void setTweenCompletedDelegate(TweenCompleted tweenCompleted);
        ITween repeatable(bool isRepeatable);

        /// <summary>
        /// A new tween that starts where this one ends and runs to finishValue (a boxed float).
        /// </summary>
        ITween nextTween(float duration, object finishValue, TweenEaseFunc tweenFunction = null, TweenSetter tweenSetter = null);

        void update(bool suppressCompletedDelegate = false);
        void finalise(bool suppressCompletedDelegate = false);
        void destroy(bool suppressCompletedDelegate = false);
        void rewind();

        bool isCompleted();

        /// <summary>
        /// Time left over past the end on the frame the tween completed; chains carry it on.
        /// </summary>
        float remainingTime();
    }
}
