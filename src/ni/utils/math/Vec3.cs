/*
 * A mutable double 3D vector with the same caching scheme as Vec2. Each of setX, setY and setZ
 * stores its value, resets the cached length and squared length to -1 and clears the normalised
 * flag. length and lengthSqr recompute only when the cache is negative. set and setAs go through
 * the three setters, so each of them clears the caches three times.
 */
using System;

namespace ni.utils.math {
    public class Vec3 : ICloneable {
        private double myX;
        private double myY;
        private double myZ;

        private double myLength;
        private double mySqrLength;

        private bool myNormalised;

        public Vec3() { }

        public Vec3(double x, double y, double z) {
            setX(x);
            setY(y);
            setZ(z);
        }

        public double getX() {
            return myX;
        }

        public void setX(double x) {
            myX = x;
            mySqrLength = -1;
            myLength = -1;
            myNormalised = false;
        }

        public double getY() {
            return myY;
        }

        public void setY(double y) {
            myY = y;
            mySqrLength = -1;
            myLength = -1;
            myNormalised = false;
        }

        public double getZ() {
            return myZ;
        }

        public void setZ(double z) {
            myZ = z;
            mySqrLength = -1;
            myLength = -1;
            myNormalised = false;
        }

        public bool isNormalized() {
            return myNormalised;
        }

        public Vec3 normalize() {
            var l = length();
            // Uses the double tolerance depsilon. A vector of near-zero length keeps its
            // coordinates but is still flagged as normalised afterwards.
            if (NIMathUtils.notZero(l))
                set(myX / l, myY / l, myZ / l);
            // Set after set, because each setter call inside it clears the flag.
            myNormalised = true;
            return this;
        }

        public void setAs(Vec3 point) {
            setX(point.getX());
            setY(point.getY());
            setZ(point.getZ());
        }

        public void set(double dx, double dy, double dz) {
            setX(dx);
            setY(dy);
            setZ(dz);
        }

        public double length() {
            // The -1 sentinel written by the setters forces a recompute. lengthSqr is refreshed on
            // the way if it is also stale.
            if (myLength < 0)
                myLength = Math.Sqrt(lengthSqr());
            return myLength;
        }

        public double lengthSqr() {
            if (mySqrLength < 0)
                mySqrLength = myX * myX + myY * myY + myZ * myZ;
            return mySqrLength;
        }

        public object Clone() {
            // The clone gets fresh caches and a cleared normalised flag, even when this vector is
            // normalised.
            return new Vec3(myX, myY, myZ);
        }
    }
}
