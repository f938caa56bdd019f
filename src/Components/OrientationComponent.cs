/*
 * Stores an entity's facing as an angle in radians plus flags, and converts between angles and
 * discrete sector indices, with -1 marking an orientation that is unset after Reset.
 * ComputeOrientationIndex centres sector 0 on angle 0, so sector k covers half a sector on either
 * side of k times the sector size. ComputeOrientationAngle maps an index back to the centre of its
 * sector.
 */
using Animation2;
using Core;
using ni.ai.steering;
using UnityEngine;

namespace Components {
    public class OrientationComponent : ComponentKey {
        public bool myIsIsometricOrientation;
        public bool myBlockOrientation;
        public bool exactAngle;
        private float myRealOrientation = -1.0f;
        public float myIsometricOrientation = -1.0f;

        public static readonly int index = TypeRegistry.Get(typeof(OrientationComponent)).GetIndex();

        override public void Reset() {
            myRealOrientation = -1;
            myIsometricOrientation = -1;
            myIsIsometricOrientation = false;
            myBlockOrientation = false;
            exactAngle = false;
        }

        public void SetOrientationByIndex(int discreteRot, int sectors) { 
            myRealOrientation = ComputeOrientationAngle(discreteRot, sectors);
            myIsIsometricOrientation = false;
        }

        public void SetOrientationFromVector(Vector3 direction, bool isIsometric = false) {
            myRealOrientation = SteeringUtils.vectorToOrientation(direction);
            myIsIsometricOrientation = isIsometric;
        }

        public void SetOrientation(float orientation, bool isIsometric = false) {
            myRealOrientation = orientation;
            myIsIsometricOrientation = isIsometric;
        }

        public float GetOrientation() {
            return myRealOrientation;
        }

        public void SetOrientationFromDirection(Vector3 from, Vector3 to) {
            // from - to points from the to position toward the from position, and that is the
            // direction the orientation takes.
            Vector3 direction = from - to;
            myRealOrientation = SteeringUtils.vectorToOrientation(direction);
            myIsIsometricOrientation = false;
        }

        public int GetOrientationIndex(int sectors) {
            return ComputeOrientationIndex(myRealOrientation, sectors);
        }

        public static int ComputeOrientationIndex(float orientation, int sectors) {
            float sectorSize = Mathf.PI * 2f / sectors;
            float halfSector = sectorSize / 2f;
            // Shifting by half a sector and adding 1 centres sector 0 on angle 0. With 8 sectors,
            // angle 0 becomes 15π/8, which gives 7 + 1 = 8 and wraps to 0; angle π/4 becomes π/8,
            // which gives 0 + 1 = 1.
            orientation -= halfSector;
            if (orientation < 0f) {
                orientation += Mathf.PI * 2f;
            }

            int result = (int)(orientation / sectorSize) + 1;
            if (result == sectors) {
                result = 0;
            }

            return result;
        }

        public static float ComputeOrientationAngle(int discreteRot, int sectors) {
            // With 8 sectors, index 2 gives π/2.
            return Mathf.PI * 2f / sectors * discreteRot;
        }
    }
}
