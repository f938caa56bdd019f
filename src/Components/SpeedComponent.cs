/*
 * Works out an entity's movement speed and speed multiplier. GetSpeed uses an exact speed when one
 * is set. Otherwise it calls a SpeedProvider looked up by role from the boot manager, taking the
 * role from the entity's descriptor when none was set. The multiplier is the product of a
 * coefficient from the spot and one set on the entity itself. State is saved as JSON with defaults
 * left out, and loading starts from Reset so omitted keys take those defaults.
 */
using ni.serialization;
using ni.utils.math;
using ni.utils.str;
using App;
using Collections;
using Core;

namespace Components
{
    public class SpeedComponent : ComponentKey
    {
        public static readonly int index = Animation2.TypeRegistry.getInfo(typeof(SpeedComponent)).getIndex();

        /// <summary>
        /// Both coefficients start at 1 and are multiplied together in GetSpeedCoefficient.
        /// </summary>
        private float mySpeedCoefficientFromSpot = 1f;

        private float mySpeedCoefficientSelf = 1f;

        /// <summary>
        /// Used only while myUseExactSpeed is true; otherwise it is kept but ignored.
        /// </summary>
        private float myExactSpeed;

        private bool myUseExactSpeed;

        /// <summary>
        /// Fetched lazily and cached; SetRole and unSerialize fetch it again for the new role.
        /// </summary>
        private SpeedProvider myRoleSpeed;

        private Str myRole;

        public override void Reset()
        {
            myExactSpeed = 0f;
            myUseExactSpeed = false;
            myRoleSpeed = null;
            myRole = null;
            SetSpeedCoefficientFromSpot(1f);
            SetSpeedCoefficientSelf(1f);
        }

        /// <summary>
        /// A role overrides any exact speed, because the flag is cleared before the provider is
        /// looked up.
        /// </summary>
        public void SetRole(Str role)
        {
            DisableExactSpeed();
            myRole = role;
            myRoleSpeed = GameContext.GetBootManager().getSpeed(role);
        }

        public void SetExactSpeed(float speed)
        {
            myUseExactSpeed = true;
            myExactSpeed = speed;
        }

        public float GetExactSpeed()
        {
            return myExactSpeed;
        }

        public void DisableExactSpeed()
        {
            myUseExactSpeed = false;
        }

        /// <summary>
        /// Order of precedence: exact speed, then the cached role provider's result; 0 is returned
        /// when no role or no provider can be found.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public float GetSpeed()
        {
            if (myUseExactSpeed)
            {
                return myExactSpeed;
            }

            // Fills the role once from the game object descriptor, and keeps it for later calls.
            if (myRole == null)
            {
                GameObjectDescriptorComponent descriptor = base.GetOwner().getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
                if (descriptor != null)
                {
                    myRole = descriptor.GetGameObjectDescriptor().getRole();
                }

                if (myRole == null)
                {
                    return 0f;
                }
            }

            // Looked up once and then cached; a null result is retried on each later call.
            if (myRoleSpeed == null)
            {
                myRoleSpeed = GameContext.GetBootManager().getSpeed(myRole);
            }

            if (myRoleSpeed == null)
            {
                return 0f;
            }

            return myRoleSpeed();
        }

        [System.Runtime.CompilerServices.SpecialName]
        public float GetSpeedCoefficientFromSpot()
        {
            return mySpeedCoefficientFromSpot;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetSpeedCoefficientFromSpot(float coefficient)
        {
            mySpeedCoefficientFromSpot = coefficient;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetSpeedCoefficientSelf(float coefficient)
        {
            mySpeedCoefficientSelf = coefficient;
        }

        /// <summary>
        /// For example, a spot coefficient of 0.5 and a self coefficient of 1.2 give 0.6.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public float GetSpeedCoefficient()
        {
            return mySpeedCoefficientFromSpot * mySpeedCoefficientSelf;
        }

        private void OnRoleChanged(Str role)
        {
        }

        /// <summary>
        /// Writes the role only when non-empty, the exact speed only while in use, and each
        /// coefficient only when it differs from 1.
        /// </summary>
        public override void serialize(JsonSerializer serializer)
        {
            base.serialize(serializer);
            var jsonSerializer = serializer.addObject("SpeedComponent");
            if (!Str.isNullOrEmpty(myRole))
            {
                jsonSerializer.add("myRole", myRole);
            }

            if (myUseExactSpeed)
            {
                jsonSerializer.add("myUseExactSpeed", true);
                jsonSerializer.add("speed", myExactSpeed);
            }

            if (NIMathUtils.notEqual(mySpeedCoefficientFromSpot, 1f))
            {
                jsonSerializer.add("mySpeedCoefficientFromSpot", mySpeedCoefficientFromSpot);
            }

            if (NIMathUtils.notEqual(mySpeedCoefficientSelf, 1f))
            {
                jsonSerializer.add("mySpeedCoefficientSelf", mySpeedCoefficientSelf);
            }
        }

        /// <summary>
        /// Reset runs first, so anything missing from the data ends at the Reset defaults rather
        /// than keeping old values.
        /// </summary>
        public override void unSerialize(JsonSerializer serializer)
        {
            Reset();
            base.unSerialize(serializer);
            var jsonSerializer = serializer.getObject("SpeedComponent");
            myUseExactSpeed = jsonSerializer.getBool("myUseExactSpeed");
            // Read even when the flag is off; it then has no effect on GetSpeed.
            myExactSpeed = jsonSerializer.getFloat("speed");
            // Coefficients missing from the data load as 1, the same value Reset gives them.
            SetSpeedCoefficientFromSpot(jsonSerializer.getFloat("mySpeedCoefficientFromSpot", 1f));
            SetSpeedCoefficientSelf(jsonSerializer.getFloat("mySpeedCoefficientSelf", 1f));
            // The provider is refetched only for a non-empty role; otherwise it stays null from
            // Reset and is resolved lazily in GetSpeed.
            myRole = jsonSerializer.getStr("myRole");
            if (!Str.isNullOrEmpty(myRole))
            {
                myRoleSpeed = GameContext.GetBootManager().getSpeed(myRole);
            }
        }
    }
}
