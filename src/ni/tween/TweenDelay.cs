using Animation2;
using App;
using ni.utils.str;

namespace ni.tween
{
    /// <summary>
    /// Waits for a duration without calling the setter; the setter and finish value are kept only
    /// so nextTween can continue from this point.
    /// </summary>
    public class TweenDelay : ITween
    {
        private float myCurrentTime; //#time elapsed since the tween has begun
        private float myDuration; //#duration of the entire tween process
        private readonly float myFinishValue; //#end value to tween to
        private float myRemainingTime; //#necessary when using chains, to save that extra time
        private bool myIsCompleted = false; //#a bool to determine if the tween is completed
        private readonly bool myUseGameplayTime;
        private readonly TweenSetter myTweenSetter; //#the function that sets the value
        private TweenCompleted myTweenCompleted; //#tween completed function, if null then oncomplete was not set
        private Str myName;

        public TweenDelay(float duration, float finishValue = 0,
            TweenEaseFunc tweenFunction = null,
            TweenSetter tweenSetter = null, bool useGameplayTime = false)
        {
            this.myFinishValue = finishValue;

            this.myDuration = duration;
            this.myTweenSetter = tweenSetter;
            this.myUseGameplayTime = useGameplayTime;
        }

        public Str getName()
        {
            return this.myName;
        }

        public void setName(Str name)
        {
            this.myName = name;
        }

        public bool isUseGameplayTime()
        {
            return myUseGameplayTime;
        }

        public void setTweenCompletedDelegate(TweenCompleted tweenCompleted)
        {
            this.myTweenCompleted = tweenCompleted;
        }

        public void setDuration(float duration)
        {
            myDuration = duration;
        }

        public ITween repeatable(bool isRepeatable)
        {
            // Repeating is refused outright, because a delay that repeats would never complete and
            // would block the rest of a chain.
            throw new GameDataException("It leads to endless loop of delay");
        }

        public void rewind()
        {
            this.myCurrentTime = 0;
            this.myRemainingTime = 0;
            this.myIsCompleted = false;
        }

        /// <summary>
        /// Creates a new tween from the current point. Just specify a duration, your finish value and an ease equation.
        /// </summary>
        public ITween nextTween(float duration, object finishValue, TweenEaseFunc tweenFunction = null,
            TweenSetter tweenSetter = null)
        {
            if (tweenSetter == null) tweenSetter = myTweenSetter;

            // The next tween starts at this delay's finish value; finishValue must be a boxed
            // float or the cast throws.
            return new Tween(duration, this.myFinishValue, (float) finishValue, tweenFunction, tweenSetter);
        }

        public bool isCompleted()
        {
            return myIsCompleted;
        }

        public float remainingTime()
        {
            return myRemainingTime;
        }

        /// <summary>
        /// Runs all the tweening until it's complete. If the tween is complete and ready to go another round, it will be done so.
        /// </summary>
        public void finalise(bool suppressCompletedDelegate = false)
        {
            if (!this.isCompleted())
            {
                //KEEP THIS
                myCurrentTime = float.MaxValue;
                _update(suppressCompletedDelegate);
            }
        }

        private float myLastTime;

        /// <summary>
        /// Advances the elapsed time by the time manager's clock.
        /// </summary>
        public void update(bool suppressCompletedDelegate = false)
        {
            bool isGameplayType = this.isUseGameplayTime();
            var currentTimeElasped = isGameplayType ? TimeManager.RealtimeSinceStartupForGameplay : TimeManager.RealtimeSinceStartup;
            // First frame counts one frame delta and takes the clock reference; after that,
            // elapsed grows by clock differences.
            if (myCurrentTime <= 0)
            {
                myCurrentTime = TimeManager.GetDeltaTime(isGameplayType);
                myLastTime = currentTimeElasped;
            }
            else
            {
                var extraTime = currentTimeElasped - myLastTime;
                myLastTime = currentTimeElasped;
                myCurrentTime += extraTime;
            }

            _update(suppressCompletedDelegate);
        }

        private void _update(bool suppressCompletedDelegate = false)
        {
            if (myCurrentTime >= myDuration)
            {
                // Overshoot past the duration is kept for the chain; the completed delegate fires
                // once, on the frame the delay finishes.
                myRemainingTime = myCurrentTime - myDuration;
                myCurrentTime = myDuration;

                myIsCompleted = true;
                if (suppressCompletedDelegate == false && myTweenCompleted != null)
                    myTweenCompleted();
            }
        }

        /// <summary>
        /// Destroy the tween, wont call the onComplete method.
        /// </summary>
        public void destroy(bool suppressCompletedDelegate = false)
        {
            // Unlike Tween.destroy, the completed delegate is never called here, whatever the flag
            // says.
            myIsCompleted = true;
        }
    }
}
