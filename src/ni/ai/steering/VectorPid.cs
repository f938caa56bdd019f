/*
 * A PID controller over Vector3 errors. Its integral and previous error carry over between update
 * calls, so each instance serves one error signal.
 */
namespace ni.ai.steering {
    using UnityEngine;

    public class VectorPid {
        public readonly float pFactor;

        public readonly float iFactor;

        public readonly float dFactor;

        private Vector3 integral;

        private Vector3 lastError;

        public VectorPid(float pFactor, float iFactor, float dFactor) {
            this.pFactor = pFactor;
            this.iFactor = iFactor;
            this.dFactor = dFactor;
        }

        /// <summary>
        /// The first call treats the previous error as zero, so its derivative is
        /// currentError/timeFrame. timeFrame must be non-zero.
        /// </summary>
        public Vector3 update(Vector3 currentError, float timeFrame) {
            this.integral += currentError * timeFrame;
            Vector3 vector = (currentError - this.lastError) / timeFrame;
            this.lastError = currentError;
            return (currentError * this.pFactor) + (this.integral * this.iFactor) + (vector * this.dFactor);
        }
    }
}
