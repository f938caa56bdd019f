/*
 * Plays a list of tweens one after another as a single ITween. myCurrentTween indexes the member
 * being driven. When that member completes, update and finalise advance the index, rewind the next
 * member and keep looping in the same call, so several short members can finish in one frame. At
 * the end, the chain either rewinds itself if repeatable, or marks itself completed, fires its
 * delegate and keeps the last member's leftover time. nextTween and chain build each new member
 * from the last member's finish value.
 */
using System;
using System.Collections.Generic;
using ni.utils.str;

namespace ni.tween
{
    public class TweenChain : ITween
    {
        private readonly List<ITween> myTweens = new List<ITween>();
        /// <summary>
        /// Index of the member being played. It equals the count once the chain has run to the end,
        /// which makes update and finalise return at once.
        /// </summary>
        private int myCurrentTween = 0;
        private bool myIsCompleted = false;
        private float myRemainingTime = 0;
        private TweenCompleted myTweenCompleted;
        private bool myRepeatable = false;
        private Str myName;
        /// <summary>
        /// Only reported through isUseGameplayTime; each member reads its own clock setting when it
        /// is updated.
        /// </summary>
        private readonly bool myUseGameplayTime;

        public TweenChain(bool useGameplayTime = false)
        {
            myUseGameplayTime = useGameplayTime;
        }

        public TweenChain(ITween tween, bool useGameplayTime = false)
        {
            myUseGameplayTime = useGameplayTime;
            myTweens.Add(tween);
        }

        public TweenChain( ITween[] tweens, bool useGameplayTime = false)
        {
            myUseGameplayTime = useGameplayTime;
            myTweens.AddRange(tweens);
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
        /// Returns the live list, so changes the caller makes to it alter the chain.
        /// </summary>
        public List<ITween> getTweens()
        {
            return this.myTweens;
        }

        public bool isUseGameplayTime()
        {
            return myUseGameplayTime;
        }

        /// <summary>
        /// Resets the index and every member, so a repeat plays all members again from the start.
        /// </summary>
        public void rewind()
        {
            myCurrentTween = 0;
            myRemainingTime = 0;
            myIsCompleted = false;
            for (int i = 0; i < myTweens.Count; i++)
            {
                myTweens[i].rewind();
            }
        }

        public ITween addTween(ITween tween)
        {
            myTweens.Add(tween);

            return tween;
        }

        /// <summary>
        /// Returns the caller's concrete type, so the added tween can be configured further without
        /// a cast.
        /// </summary>
        public TypeOfTween addTween<TypeOfTween>(TypeOfTween tween) where TypeOfTween : ITween
        {
            myTweens.Add(tween);

            return tween;
        }

        public ITween repeatable(bool isRepeatable = true)
        {
            this.myRepeatable = isRepeatable;

            return this;
        }

        public TweenChain chain(ITween tween)
        {
            myTweens.Add(tween);

            return this;
        }

        public TweenChain chain(float duration, object finishValue, TweenEaseFunc tweenFunction = null,TweenSetter tweenSetter = null)
        {
            // nextTween already adds the new tween to the chain.
            this.nextTween(duration,finishValue,tweenFunction,tweenSetter);

            return this;
        }

        /// <summary>
        /// Builds from the last member, so the new tween starts at that member's finish value. On
        /// an empty chain the index is -1 and List throws.
        /// </summary>
        public ITween nextTween(float duration, object finishValue, TweenEaseFunc tweenFunction = null, TweenSetter tweenSetter = null)
        {
            ITween lastTween = myTweens[myTweens.Count - 1].nextTween(duration, finishValue, tweenFunction, tweenSetter);
            this.addTween(lastTween);

            return lastTween;
        }

        /// <summary>
        /// Runs all the tweening until it's complete. If the tween is complete and ready to go another round, it will be done so.
        /// </summary>
        public void finalise(bool suppressCompletedDelegate = false)
        {
            if (myCurrentTween >= myTweens.Count) return;

            while (true)
            {
                var tween = myTweens[myCurrentTween];
                tween.finalise(suppressCompletedDelegate);
                // A member that is still running after finalise stops the loop, for example a
                // repeatable tween that rewound instead of completing.
                if (tween.isCompleted() == false) break;

                myCurrentTween++;
                // The next member is rewound before use so it starts fresh even if it ran in an
                // earlier pass.
                if (myCurrentTween < myTweens.Count)
                    myTweens[myCurrentTween].rewind();
                
                if (myCurrentTween != myTweens.Count) continue;
                
                // A repeatable chain restarts instead of completing, so it is never marked
                // completed and its completed delegate is not called.
                if (myRepeatable)
                {
                    this.rewind();
                    return;
                }
                
                myIsCompleted = true;
                if (suppressCompletedDelegate == false && myTweenCompleted != null)
                    myTweenCompleted();
                
                // The final member's leftover time becomes the chain's remaining time.
                myRemainingTime = tween.remainingTime();
                
                break;
            }
        }

        /// <summary>
        /// Advances the current tween of the chain and moves on to the next one when it completes.
        /// </summary>
        public void update(bool suppressCompletedDelegate = false)
        {
            if (myCurrentTween >= myTweens.Count) return;

            while (true)
            {
                var tween = myTweens[myCurrentTween];
                // Members are updated with false, so their own completed delegates fire even when
                // the chain's delegate is suppressed. finalise passes the flag on instead.
                tween.update(false);
                if (tween.isCompleted() == false) break;

                myCurrentTween++;
                if (myCurrentTween < myTweens.Count)
                    myTweens[myCurrentTween].rewind();
                
                // Continuing updates the newly rewound member in this same call. A fresh Tween
                // starts at one frame delta, so members shorter than a frame complete here as
                // well.
                if (myCurrentTween != myTweens.Count) continue;
               
                if (myRepeatable)
                {
                    this.rewind();
                    return;
                }
                
                myIsCompleted = true;
                if (suppressCompletedDelegate == false && myTweenCompleted != null)
                    myTweenCompleted();
                myRemainingTime = tween.remainingTime();
                
                break;
            }
        }

        public float remainingTime()
        {
            return myRemainingTime;
        }

        public bool isCompleted() { return myIsCompleted; }

        /// <summary>
        /// Only marks the chain completed: no delegate is called and the members are left
        /// untouched.
        /// </summary>
        public void destroy(bool suppressCompletedDelegate = false) { myIsCompleted = true; }

        public void setTweenCompletedDelegate(TweenCompleted tweenCompleted)
        {
            this.myTweenCompleted = tweenCompleted;
        }

        public void setDuration(float duration)
        {
            // A chain has no duration of its own to set.
            throw new NotSupportedException();
        }
    }
}
