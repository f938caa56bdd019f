using System;
using App;
using ni.tween.ease;
using ni.utils.str;

namespace ni.tween
{
    /// <summary>
    /// Single eased value over time: the setter gets ease(elapsed, duration, start, finish - start)
    /// each update until elapsed reaches duration.
    /// </summary>
    public class Tween : ITween
    {
        private float myCurrentTime = 0; //#time elapsed since the tween has begun
        private float myDuration; //#duration of the entire tween process
        private readonly float myStartValue; //#value to tween from
        private readonly float myDeltaValue; //#value to add/subtract during playback from startValue
        private readonly float myFinishValue; //#end value to tween to
        private TweenEaseFunc myTweenFunction = EaseLinear.easeNone; //#ease function
        private float myRemainingTime; //#necessary when using chains, to save that extra time
        private bool myIsCompleted = false; //#a bool to determine if the tween is completed
        private TweenSetter myTweenSetter; //#the function that sets the value
        private TweenCompleted myTweenCompleted; //#tween completed function, if null then oncomplete was not set
        private bool myUseGameplayTime = false;
        private bool myRepeatable = false;
        private Str myName;

        public Tween(float duration,float startValue,float finishValue,TweenEaseFunc tweenFunction,TweenSetter tweenSetter,bool useGameplayTime = false)
        {
            if(tweenFunction != null) this.myTweenFunction = tweenFunction;

            this.myFinishValue = finishValue;

            this.myDuration = duration;
            this.myStartValue = startValue;
            this.myTweenSetter = tweenSetter;
            // Stored as a difference because the ease function takes start and change, e.g. start
            // 10, finish 4 gives delta -6.
            this.myDeltaValue = this.myFinishValue - startValue;
            this.myUseGameplayTime = useGameplayTime;
        }

        public void setTweenSetter(TweenSetter tweenSetter)
        {
            this.myTweenSetter = tweenSetter;
        }

        public void setTweenFunction(TweenEaseFunc func)
        {
            myTweenFunction = func;
        }

        public Str getName()
        {
            return this.myName;
        }

        public void setName(Str name)
        {
            this.myName = name;
        }

        /// <summary>
        /// Shared instance that is already completed and has a no-op setter, so it can stand in
        /// where a tween is required without ever animating.
        /// </summary>
        private static readonly Tween myEmpty = new Tween();
        public static Tween Empty => myEmpty;

        protected bool UseGameplayTime { set => this.myUseGameplayTime = value; }

        /// <summary>
        /// Builds a tween that is already completed, with a no-op setter when none is given so
        /// _update never calls a null delegate.
        /// </summary>
        public Tween(TweenSetter tweenSetter = null)
        {
            this.myIsCompleted = true;

            if (tweenSetter == null)
                tweenSetter = delegate(float value) { return; };

            this.myTweenSetter = tweenSetter;
        }

        public bool isRepeatable()
        {
            return myRepeatable;
        }

        public ITween repeatable(bool isRepeatable)
        {
            this.myRepeatable = isRepeatable;

            return this;
        }

        public bool isUseGameplayTime()
        {
            return this.myUseGameplayTime;
        }

        public void setTweenCompletedDelegate(TweenCompleted tweenCompleted)
        {
            this.myTweenCompleted = tweenCompleted;
        }

        public void setDuration(float duration)
        {
            myDuration = duration;
        }

        public float getDuration()
        {
            return myDuration;
        }

        public float getStartValue() { return this.myStartValue; }
        public float getFinishValue() { return this.myFinishValue; }
        public TweenSetter getTweenSetter() { return this.myTweenSetter; }
        public TweenEaseFunc getTweenFunction() { return this.myTweenFunction; }

        /// <summary>
        /// Restarts the time, keeps on the current track.
        /// </summary>
        public void rewind()
        {
            // Remaining time is cleared too, so a chain never carries overshoot from a previous
            // round into this one.
            this.myCurrentTime = 0;
            this.myRemainingTime = 0;
            this.myIsCompleted = false;
        }

        /// <summary>
        /// Pausing only removes the tween from the engine; elapsed time is kept, and play() resets
        /// the clock reference so the paused gap is not counted.
        /// </summary>
        public void pause() => TweenEngine.removeTween(this);

        private float myLastTime;

        public void play()
        {
            TweenEngine.addTween(this);
            myLastTime = getCurrentTime(this.isUseGameplayTime());
        }

        /// <summary>
        /// Creates a new tween from the current point. Just specify a duration, your finish value and an ease equation.
        /// </summary>
        public ITween nextTween(float duration,object finishValue,TweenEaseFunc tweenFunction = null,TweenSetter tweenSetter = null)
        {
            if (tweenSetter == null) tweenSetter = myTweenSetter;

            // The new tween starts where this one ends, so chained segments join without a jump.
            // finishValue must be a boxed float, since the cast throws for any other type.
            return new Tween(duration,this.myFinishValue,(float)finishValue,tweenFunction,tweenSetter);
        }

        public bool isCompleted()
        {
            return myIsCompleted;
        }

        public float currentTime()
        {
            return myCurrentTime;
        }

        bool myExternalSet;
        /// <summary>
        /// With useExternalSet, the next update adds one frame delta to this value instead of the
        /// clock difference.
        /// </summary>
        public void setCurrentTime(float currentTime, bool useExternalSet = false)
        {
            myCurrentTime = currentTime;
            myExternalSet = useExternalSet;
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

        public void resetLastTime()
        {
            myLastTime = getCurrentTime(this.isUseGameplayTime());
        }

        /// <summary>
        /// Advances the elapsed time by the time manager's clock and applies the tweened value.
        /// </summary>
        public void update(bool suppressCompletedDelegate = false)
        {
            float previousCurrentTime = myCurrentTime;
            bool isGameplayType = this.isUseGameplayTime();
            float currentTimeElasped = getCurrentTime(isGameplayType);
            // First frame, after rewind or a zero start: elapsed starts at one frame delta and the
            // clock reference is taken, so the time since play() or a pause is not counted.
            if (myCurrentTime <= 0)
            {
                myCurrentTime = TimeManager.GetDeltaTime(isGameplayType);
                myLastTime = currentTimeElasped;
            }
            else
            {
                // After the first frame, elapsed grows by the clock difference since the last
                // update, not by the frame delta.
                float extraTime = currentTimeElasped - myLastTime;
                myLastTime = currentTimeElasped;
                myCurrentTime += extraTime;
            }

            if (myExternalSet)
            {
                myExternalSet = false;
                // One frame delta is added to the externally set time, and the flag is cleared so
                // this happens only once.
                myCurrentTime = previousCurrentTime + TimeManager.GetDeltaTime(isGameplayType);
            }
            
            _update(suppressCompletedDelegate);
        }

        private float getCurrentTime(bool isUseGameplayTime)
        {
            if (isUseGameplayTime == false)
            {
                return TimeManager.RealtimeSinceStartup;
            }
            else
            {
                return TimeManager.RealtimeSinceStartupForGameplay;
            }
        }

        protected virtual void onIterationCompleted()
        {
        }

        private void _update(bool suppressCompletedDelegate = false)
        {
            if (myCurrentTime >= myDuration)
            {
                // Overshoot past the duration is kept for chains; elapsed is clamped so the ease
                // gets exactly t = duration and yields the finish value.
                myRemainingTime = myCurrentTime - myDuration;
                myCurrentTime = myDuration;

                myTweenSetter(myTweenFunction(myCurrentTime, myDuration, myStartValue, myDeltaValue));

                if (myRepeatable)
                {
                    // A repeating tween rewinds and never becomes completed, and its completed
                    // delegate is never called.
                    this.rewind();
                    onIterationCompleted();
                    return;
                }

                myIsCompleted = true;
                if (suppressCompletedDelegate == false && myTweenCompleted != null)
                    myTweenCompleted();

                onIterationCompleted();
            }
            else
            {
                try
                {
                    myTweenSetter(myTweenFunction(myCurrentTime, myDuration, myStartValue, myDeltaValue));
                }
                catch (Exception e)
                {
                    // A failing setter or ease function is logged and the tween ends through
                    // destroy(), which calls the completed delegate once.
                    GameContext.GetLogger(LogLevel.error)?.Log("red", "Error: " + e.Message + "\n Stack Trace:" + e.StackTrace);
                    this.destroy();
                }
            }
        }

        /// <summary>
        /// Destroy the tween; calls the onComplete method unless suppressed or already completed.
        /// </summary>
        public void destroy(bool suppressCompletedDelegate = false)
        {
            var wasCompleted = this.myIsCompleted;

            this.myIsCompleted = true;
            if (suppressCompletedDelegate == false)
            {
                // The delegate fires only on the first switch to completed, so destroying twice or
                // after finishing never calls it again.
                if (wasCompleted == false && myTweenCompleted != null)
                    myTweenCompleted();
            }
        }
    }
}
