/*
 * A mutable double 2D vector that caches its length and squared length. Every setter stores the
 * coordinate, resets both caches to -1 and clears the normalised flag. length and lengthSqr
 * recompute only while the cache holds -1, so all writes must go through the setters to keep the
 * caches valid.
 */
using System;

namespace ni.utils.math {
    public class Vec2 : ICloneable {
        private double myX;
        private double myY;

        private double myLength;
        private double mySqrLength;
        private bool myNormalised;

        public Vec2() { }

        public Vec2(double x, double y) {
            setX(x);
            setY(y);
        }

        public Vec2(Vec2 p) {
            setX(p.myX);
            setY(p.myY);
        }

        public double getX() {
            return myX;
        }

        public void setX(double x) {
            myX = x;
            myLength = -1;
            mySqrLength = -1;
            myNormalised = false;
        }

        public double getY() {
            return myY;
        }

        public void setY(double y) {
            myY = y;
            myLength = -1;
            mySqrLength = -1;
            myNormalised = false;
        }

        public bool isNormalized() {
            return myNormalised;
        }

        public Vec2 normalize() {
            var l = length();
            // notZero(double) compares against the shared depsilon. A zero-length vector is left
            // unchanged but is still marked normalised.
            if (NIMathUtils.notZero(l))
                set(myX / l, myY / l);
            // set clears the flag through setX and setY, so it has to be raised again after the
            // division.
            myNormalised = true;
            return this;
        }

        public void setAs(Vec2 point) {
            setX(point.getX());
            setY(point.getY());
        }

        public void set(double dx, double dy) {
            setX(dx);
            setY(dy);
        }

        public double length() {
            // Lengths are never negative, so any negative value marks the cache as stale.
            if (myLength < 0)
                myLength = Math.Sqrt(lengthSqr());
            return myLength;
        }

        public double lengthSqr() {
            if (mySqrLength < 0)
                mySqrLength = myX * myX + myY * myY;
            return mySqrLength;
        }

        public object Clone() {
            return new Vec2(myX, myY);
        }
    }
}
