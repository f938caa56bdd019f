/*
 * Maps inputs in [A.x, B.x] to outputs running from A.y toward B.y through an easing function,
 * with both endpoints and the result kept in [0,1]. The constructor checks the points and the
 * function once. evaluate then clamps x into range and shifts it so the range starts at zero.
 */
namespace ni.ai.utility.evaluators {
    using System;
    using Animation2;
    using App;
    using UnityEngine;

    public class Evaluator {
        private Vector2 myPointA;

        private Vector2 myPointB;

        private ni.tween.TweenEaseFunc myTweenEaseFunc;

        public Evaluator(ni.tween.TweenEaseFunc tweenEaseFunc = null) {
            // Without a function, the curve uses linear easing from (0,0) to (1,1).
            this._init(new Vector2(0f, 0f), new Vector2(1f, 1f), tweenEaseFunc == null ? new ni.tween.TweenEaseFunc(ni.tween.ease.EaseLinear.easeNone) : tweenEaseFunc);
        }

        public Evaluator(Vector2 pointA, Vector2 pointB, ni.tween.TweenEaseFunc tweenEaseFunc) {
            this._init(pointA, pointB, tweenEaseFunc);
        }

        /// <summary>
        /// Rejects equal x values, A lying to the right of B, and a null function. The y values are
        /// clamped into [0,1] here.
        /// </summary>
        private void _init(Vector2 pointA, Vector2 pointB, ni.tween.TweenEaseFunc tweenEaseFunc) {
            if (ni.utils.math.NIMathUtils.equal(pointA.x, pointB.x)) {
                throw new EvaluatorDxZeroException();
            }
            if (pointA.x > pointB.x) {
                throw new EvaluatorXaGreaterThanXbException();
            }
            if (tweenEaseFunc == null) {
                throw new GameDataException("tweenEaseFunc cannot be null");
            }
            this.myPointA = new Vector2(pointA.x, PositionUtils.clamp01(pointA.y));
            this.myPointB = new Vector2(pointB.x, PositionUtils.clamp01(pointB.y));
            this.myTweenEaseFunc = tweenEaseFunc;
        }

        public Vector2 PointA {
            get { return this.myPointA; }
        }

        public Vector2 PointB {
            get { return this.myPointB; }
        }

        public float MinX {
            get { return this.myPointA.x; }
        }

        public float MaxX {
            get { return this.myPointB.x; }
        }

        /// <summary>
        /// MinY and MaxY do not depend on point order, because the curve may fall from A.y to B.y.
        /// </summary>
        public float MinY {
            get { return this.myPointA.y < this.myPointB.y ? this.myPointA.y : this.myPointB.y; }
        }

        public float MaxY {
            get { return this.myPointA.y > this.myPointB.y ? this.myPointA.y : this.myPointB.y; }
        }

        public virtual float evaluate(float x) {
            x = PositionUtils.clamp(x, this.MinX, this.MaxX) - this.MinX;
            // The arguments are the offset into the range, the range width, the start y and the
            // change in y. For a linear ease, A(2,0.2), B(6,1) and x=4 give 0.2+0.8*2/4 = 0.6.
            return PositionUtils.clamp01(this.myTweenEaseFunc(x, this.MaxX - this.MinX, this.myPointA.y, this.myPointB.y - this.myPointA.y));
        }

        public class EvaluatorDxZeroException : Exception {
        }

        public class EvaluatorXaGreaterThanXbException : Exception {
        }
    }
}
