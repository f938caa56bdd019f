/*
 * Stateless steering helpers for bodies in the XY plane, with z as the rotation axis and headings
 * taken as atan2 of y over x. Seek and arrive produce desired velocities, separation produces
 * push-away vectors, and findObstacle with avoidObstacle turns a raycast hit into an escape point.
 * Only lookAtDirection acts on a body, by adding torque.
 */
namespace ni.ai.steering {
    using System.Collections.Generic;
    using UnityEngine;

    public static class SteeringUtils {
        /// <summary>
        /// Adds a fixed torque of 10 per second about z toward the shortest turn to the heading
        /// plus angle degrees. Only the sign of the error matters: facing 350 with a target of 10
        /// gives delta +20 and positive torque. A zero direction stays zero after Normalize and is
        /// skipped.
        /// </summary>
        public static void lookAtDirection(Vector2 direction, Rigidbody rb, float angle) {
            direction.Normalize();
            if (direction.sqrMagnitude > 0.001f) {
                float delta = Mathf.DeltaAngle(rb.rotation.eulerAngles.z, Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg + angle);
                rb.AddTorque(new Vector3(0f, 0f, Mathf.Sign(delta) * 10f * Time.deltaTime));
            }
        }

        /// <summary>
        /// Speed is capped at maxSpeed and rises by at most maxAcceleration per call, while
        /// decreases apply at once. Current 2, desired 10, max 8 and accel 3 gives 5; current 6
        /// with desired 1 gives 1.
        /// </summary>
        public static float adjustSpeed(float currentSpeed, float desiredSpeed, float maxSpeed, float maxAcceleration) {
            if (desiredSpeed > maxSpeed) {
                desiredSpeed = maxSpeed;
            }
            float speedChange = desiredSpeed - currentSpeed;
            if (speedChange > maxAcceleration) {
                speedChange = maxAcceleration;
                currentSpeed += speedChange;
            } else {
                currentSpeed = desiredSpeed;
            }
            return currentSpeed;
        }

        public static Vector3 seek(Vector3 objectPosition, Vector3 targetPosition, float maxVelocity) {
            // Radii of -1 are exceeded by any distance, so arrive always returns full maxVelocity.
            return SteeringUtils.arrive(objectPosition, targetPosition, -1f, -1f, maxVelocity);
        }

        /// <summary>
        /// Returns zero inside targetRadius. Within slowRadius, speed scales with distance:
        /// slowRadius 4, distance 2 and maxVelocity 6 give 3.
        /// </summary>
        public static Vector3 arrive(Vector3 objectPosition, Vector3 targetPosition, float targetRadius, float slowRadius, float maxVelocity) {
            Vector3 vector = targetPosition - objectPosition;
            vector.z = 0f;
            float magnitude = vector.magnitude;
            if (magnitude < targetRadius) {
                return Vector3.zero;
            }
            float speed;
            if (magnitude > slowRadius) {
                speed = maxVelocity;
            } else {
                speed = maxVelocity * (magnitude / slowRadius);
            }
            vector.Normalize();
            vector *= speed;
            return vector;
        }

        public static Vector3 separation(Vector3 objectPosition, float objectRadius, Vector3 targetPosition, float targetRadius, float maxSepDist, float sepMaxAcceleration) {
            Vector3 vector = objectPosition - targetPosition;
            float magnitude = vector.magnitude;
            if (magnitude < maxSepDist) {
                // Strength grows linearly as the gap closes and equals sepMaxAcceleration when the
                // distance is the sum of the radii. With maxSepDist 5, radii 1 and 1, distance 3
                // and accel 6, strength is 6*2/3 = 4.
                float strength = sepMaxAcceleration * (maxSepDist - magnitude) / (maxSepDist - objectRadius - targetRadius);
                vector.Normalize();
                return vector * strength;
            }
            return Vector3.zero;
        }

        public static Vector3 separation(Vector3 objectPosition, float objectRadius, ICollection<Rigidbody> targets, float maxSepDist, float sepMaxAcceleration) {
            Vector3 sum = Vector3.zero;

            foreach (Rigidbody target in targets) {
                if ((objectPosition - target.position).magnitude < maxSepDist) {
                    // Each target needs a SphereCollider, because getBoundingRadius reads it.
                    sum += SteeringUtils.separation(objectPosition, objectRadius, target.position, SteeringUtils.getBoundingRadius(target.transform), maxSepDist, sepMaxAcceleration);
                }
            }
            return sum;
        }

        public static Vector3 avoidObstacle(Vector3 velocity, RaycastHit hit, float avoidDistance) {
            return SteeringUtils.avoidObstacle(velocity, hit.point, hit.normal, avoidDistance);
        }

        /// <summary>
        /// Returns a point, not a velocity: avoidDistance out from the hit along its normal. When
        /// the velocity is almost parallel to the normal, the normal turned 90 degrees in XY is
        /// added to move the point aside, so a normal of (1,0,0) adds (0,1,0).
        /// </summary>
        public static Vector3 avoidObstacle(Vector3 velocity, Vector3 hitPoint, Vector3 hitNormal, float avoidDistance) {
            Vector3 result = hitPoint + (hitNormal * avoidDistance);
            if (Vector3.Cross(velocity, hitNormal).magnitude < 0.005f) {
                result = result + new Vector3(-hitNormal.y, hitNormal.x, hitNormal.z);
            }
            return result;
        }

        public static float getBoundingRadius(Transform t) {
            SphereCollider component = t.GetComponent<SphereCollider>();
            Vector3 localScale = t.localScale;
            return Mathf.Max(localScale.x, Mathf.Max(localScale.y, localScale.z)) * component.radius;
        }

        /// <summary>
        /// Ray 0 uses mainProbeLength and the others use sideProbeLength. The first hit in array
        /// order wins, and later rays are not cast. An empty array returns false with a default
        /// hit.
        /// </summary>
        public static bool findObstacle(Vector3 objectPosition, Vector3[] rayDirs, float mainProbeLength, float sideProbeLength, out RaycastHit firstHit) {
            firstHit = default(RaycastHit);
            bool result = false;
            for (int i = 0; i < rayDirs.Length; i++) {
                float probeLength = (i == 0) ? mainProbeLength : sideProbeLength;
                Debug.DrawLine(objectPosition, objectPosition + rayDirs[i] * probeLength);
                RaycastHit raycastHit;
                if (Physics.Raycast(objectPosition, rayDirs[i], out raycastHit, probeLength)) {
                    result = true;
                    firstHit = raycastHit;
                    break;
                }
            }
            return result;
        }

        public static float vectorToOrientation(Vector3 vector) {
            return Mathf.Atan2(vector.y, vector.x);
        }

        public static Vector3 orientationToVector(float orientation) {
            return new Vector3(Mathf.Cos(orientation), Mathf.Sin(orientation), 0f);
        }
    }
}
