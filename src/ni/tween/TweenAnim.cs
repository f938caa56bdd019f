/*
 * Animates an entity transform between two points, moving its position, angle and scale, by
 * running a base tween whose value goes from 0 to 1 and mapping that value through tweenSetter
 * onto the transform given by setTDC. Settings are held in TweenAnimDataContainer.
 * updateParameters reads a working copy, while apply, undo and serialization work with an original
 * copy. prepareAndPlayTweenAnim rereads the working settings, picks an optional random start
 * offset and registers the tween with TweenEngine. onIterationCompleted and myReverse turn the
 * loop and once flags into endless ping-pong or a single forward-and-back run.
 */
using Components;
using ni.serialization;
using ni.tween.ease;
using ni.utils.math;
using ni.utils.str;

namespace ni.tween
{
    public class TweenAnim : Tween
    {
        /// <summary>
        /// Set only by the parameterless destroy. Once it is true, prepareAndPlayTweenAnim leaves
        /// the tween unregistered and onIterationCompleted stops flipping direction and restarting.
        /// </summary>
        private bool myDestroyed = false;
        /// <summary>
        /// Saved copy of the settings. apply stores the working copy here, undo restores the
        /// working copy from it, and only this copy is serialized.
        /// </summary>
        private readonly TweenAnimDataContainer myOriginalDataContainer = new TweenAnimDataContainer();
        /// <summary>
        /// Exposes the working copy. After changing it, call updateParameters or
        /// prepareAndPlayTweenAnim so the tween picks up the change.
        /// </summary>
        public TweenAnimDataContainer dataContainer => myDataContainer;
        private readonly TweenAnimDataContainer myDataContainer = new TweenAnimDataContainer();


        /// <summary>
        /// Duration starts at 0 and the range is 0 to 1, so the eased output is a fraction along
        /// the path. The no-op setter is swapped at once because an instance method cannot be
        /// referenced in the base constructor call.
        /// </summary>
        public TweenAnim() : base(0,0,1,EaseLinear.easeNone,delegate(float value) { return; },true)
        {
            this.setTweenSetter(this.tweenSetter);
        }

        public void prepareAndPlayTweenAnim()
        {
            // Removing first keeps a replay from registering the tween twice, and a destroyed
            // tween stays removed.
            TweenEngine.removeTween(this);

            if (myDestroyed) return;

            this.rewind();
            // Reset here because updateParameters may flip it when a looping random offset lands
            // above 50.
            myReverse = false;
            this.updateParameters();
            TweenEngine.addTween(this);
        }

        /// <summary>
        /// Only sets the flag: the tween is neither completed nor removed from the engine. A call
        /// with a bool argument, or through a Tween or ITween reference, reaches the base destroy
        /// instead, since this method does not override it.
        /// </summary>
        public void destroy()
        {
            myDestroyed = true;
        }

        private TweenPoint myStartPoint = new TweenPoint();
        private readonly TweenPoint myTweenDiff = new TweenPoint();
        public static readonly TweenPoint DefaultPoint = new TweenPoint();

        //#to save current value to revert them after tweening is over
        public void apply() { myOriginalDataContainer.setAs(myDataContainer); }
        public void undo() { myDataContainer.setAs(myOriginalDataContainer); }
        public void serialize(JsonSerializer serializer) { myOriginalDataContainer.serialize(serializer); }
        public void unSerialize(JsonSerializer serializer)
        {
            myOriginalDataContainer.unSerialize(serializer);
            myDataContainer.setAs(myOriginalDataContainer);
            this.UseGameplayTime = serializer.getBool("useGamePlayTime", true);
        }


        //#to set regularly, if modifying the data
        public void updateParameters()
        {
            TweenPoint pointA = myDataContainer.myPointA;
            TweenPoint pointB = myDataContainer.myPointB;

            // The differences are taken once here, so later edits to the points do not change the
            // movement until the next call.
            myStartPoint = pointA;
            myTweenDiff.x = pointB.x - pointA.x;
            myTweenDiff.y = pointB.y - pointA.y;
            myTweenDiff.scaleX = pointB.scaleX - pointA.scaleX;
            myTweenDiff.scaleY = pointB.scaleY - pointA.scaleY;
            myTweenDiff.angle = pointB.angle - pointA.angle;

            this.setDuration(myDataContainer.myTweenAnimTimeInSeconds);

            if (myDataContainer.myTweenAnimRandom > 0)
            {
                // The result is used as a percentage of the duration. The random amount is cast to
                // int first, so 12.7 is passed as 12.
                float setRandom = NIMathUtils.randomNormal(0, (int) myDataContainer.myTweenAnimRandom);
                // With looping, values above 50 are moved into the other direction. For example, a
                // 2 s duration and a value of 70 become 20 with myReverse flipped, giving a 0.4 s
                // offset; without looping, 70 gives 1.4 s.
                if (myDataContainer.myTweenAnimLoop && setRandom > 50.0f)
                {
                    setRandom -= 50.0f;
                    myReverse = !myReverse;
                }

                // External set, so the next update puts elapsed time at the offset plus one frame
                // delta.
                this.setCurrentTime(myDataContainer.myTweenAnimTimeInSeconds * (setRandom / 100.0f), true);
            }

            this.setTweenFunction(myDataContainer.myTweenAnimFunc);
            // When once is off the tween is repeatable, so at each end the base tween rewinds
            // itself instead of completing.
            this.repeatable(!myDataContainer.myTweenAnimOnce);
        }

        /// <summary>
        /// Must be set before the first update that moves an axis whose difference is nonzero,
        /// because tweenSetter writes to it without a null check.
        /// </summary>
        private EntityTransform myTDC;
        public void setTDC(EntityTransform tdc) {myTDC = tdc;}

        bool myReverse = false;
        /// <summary>
        /// Runs at the end of each pass. With loop but not once, the base tween repeats and each
        /// pass flips direction, giving endless ping-pong. With loop and once, the forward pass
        /// completes, so the tween is rewound and re-added to play backwards; the next end flips
        /// back to forward and is not re-added, so it stops at point A.
        /// </summary>
        protected override void onIterationCompleted()
        {
            if (myDestroyed == false && myDataContainer.myTweenAnimLoop)
            {
                myReverse = !myReverse;
                if (myDataContainer.myTweenAnimOnce && myReverse)
                {//#rewind and play
                    this.rewind();
                    TweenEngine.addTween(this);
                }
            }
        }

        private void tweenSetter(float value)
        {
            // Reverse mirrors the eased value. For example, with A.x 10 and B.x 30, a value of
            // 0.25 gives 15 going forward and 25 when reversed.
            if (myReverse)
                value = 1 - value;

            //#assignment
            if (NIMathUtils.notZero(myTweenDiff.x)) myTDC.SetViewX(myStartPoint.x + myTweenDiff.x * value);
            // An axis whose start and end values match is skipped, so this animation does not
            // write it at all.
            if (NIMathUtils.notZero(myTweenDiff.y)) myTDC.SetViewY(myStartPoint.y + myTweenDiff.y * value);
            if (NIMathUtils.notZero(myTweenDiff.angle)) myTDC.SetExternalViewAngle(myStartPoint.angle + myTweenDiff.angle * value);
            if (NIMathUtils.notZero(myTweenDiff.scaleX)) myTDC.SetExternalScaleX(myStartPoint.scaleX + myTweenDiff.scaleX * value);
            if (NIMathUtils.notZero(myTweenDiff.scaleY)) myTDC.SetExternalScaleY(myStartPoint.scaleY + myTweenDiff.scaleY * value);
        }

        /// <summary>
        /// Compares the working containers, not the saved originals.
        /// </summary>
        public static bool isIdenticalTweenAnims(TweenAnim tweenA, TweenAnim tweenB)
        {
            return TweenAnimDataContainer.isIdenticalTweenDatas(tweenA.dataContainer, tweenB.dataContainer);
        }
    }

    public class TweenAnimDataContainer
    {
        public readonly TweenPoint myPointA = new TweenPoint();
        public readonly TweenPoint myPointB = new TweenPoint();
        public bool myTweenAnimLoop;
        public bool myTweenAnimOnce;
        public float myTweenAnimTimeInSeconds = 1.0f;
        public float myTweenAnimRandom;
        public TweenEaseFunc myTweenAnimFunc;

        /// <summary>
        /// Points are copied through TweenPoint.setAs, and the ease delegate is shared by
        /// reference.
        /// </summary>
        public void setAs(TweenAnimDataContainer other)
        {
            this.myPointA.setAs(other.myPointA);
            this.myPointB.setAs(other.myPointB);
            this.myTweenAnimLoop = other.myTweenAnimLoop;
            this.myTweenAnimOnce = other.myTweenAnimOnce;
            this.myTweenAnimTimeInSeconds = other.myTweenAnimTimeInSeconds;
            this.myTweenAnimRandom = other.myTweenAnimRandom;
            this.myTweenAnimFunc = other.myTweenAnimFunc;
        }

        public void serialize(JsonSerializer serializer)
        {
            var serializerPlayPointA = serializer.addObject("tweenA");
            this.myPointA.serialize(serializerPlayPointA);

            var serializerPlayPointB = serializer.addObject("tweenB");
            this.myPointB.serialize(serializerPlayPointB);

            serializer.add("loopTweenAnim", this.myTweenAnimLoop);
            serializer.add("onceTweenAnim", this.myTweenAnimOnce);
            serializer.add("timeTweenAnim", this.myTweenAnimTimeInSeconds);
            // Written only when nonzero. unSerialize falls back to 0, so the value survives the
            // round trip.
            serializer.addNotZero("randomTweenAnim", this.myTweenAnimRandom);

            // A missing ease is replaced by linear on this container itself before it is written
            // by name.
            if(myTweenAnimFunc == null) myTweenAnimFunc = new TweenEaseFunc(EaseLinear.easeNone);
            serializer.add("funcTweenAnim", EaseFunctions.getTweenEaseFuncRepresentation(myTweenAnimFunc));
        }

        public void unSerialize(JsonSerializer serializer)
        {
            // A null serializer leaves every setting as it was, and a missing point object
            // likewise keeps that point's current values.
            if (serializer == null) return;

            var jsonPlayPointA = serializer.getObject("tweenA");
            if (jsonPlayPointA != null) this.myPointA.unSerialize(jsonPlayPointA);

            var jsonPlayPointB = serializer.getObject("tweenB");
            if (jsonPlayPointB != null) this.myPointB.unSerialize(jsonPlayPointB);

            this.myTweenAnimLoop = serializer.getBool("loopTweenAnim", false);
            this.myTweenAnimOnce = serializer.getBool("onceTweenAnim", false);
            this.myTweenAnimTimeInSeconds = serializer.getFloat("timeTweenAnim", 1.0f);
            this.myTweenAnimRandom = serializer.getFloat("randomTweenAnim", 0);

            var funcNameStr = serializer.getStr("funcTweenAnim");
            // An absent or empty name falls back to linear, matching what serialize writes for a
            // null ease.
            if (Str.isNullOrEmpty(funcNameStr))
                this.myTweenAnimFunc = new TweenEaseFunc(EaseLinear.easeNone);
            else
                this.myTweenAnimFunc = EaseFunctions.getTweenEaseFuncFromString(funcNameStr);
        }
        
        /// <summary>
        /// Flags are compared first, then the time and random amount with NIMathUtils.notEqual,
        /// then both points. The ease function is not part of the comparison.
        /// </summary>
        public static bool isIdenticalTweenDatas(TweenAnimDataContainer dataA, TweenAnimDataContainer dataB)
        {
            if (dataA.myTweenAnimLoop != dataB.myTweenAnimLoop) return false;
            if (dataA.myTweenAnimOnce != dataB.myTweenAnimOnce) return false;
            if (NIMathUtils.notEqual(dataA.myTweenAnimTimeInSeconds, dataB.myTweenAnimTimeInSeconds)) return false;
            if (NIMathUtils.notEqual(dataA.myTweenAnimRandom, dataB.myTweenAnimRandom)) return false;
            if (TweenPoint.isIdenticalTweenPoints(dataA.myPointA, dataB.myPointA) == false) return false;
            if (TweenPoint.isIdenticalTweenPoints(dataA.myPointB, dataB.myPointB) == false) return false;

            return true;
        }
    }
}
