/*
 * Groups spot nodes so they share one speed coefficient: each added spot takes the group's current
 * value, and every change is pushed to all spots in the group.
 */
using Core;
using ni.game.spots;
using Collections;

namespace Components
{
    public class SpotGroupComponent : ComponentKey
    {
        public static readonly int index = Animation2.TypeRegistry.getInfo(typeof(SpotGroupComponent)).getIndex();

        private readonly ItemList<SpotNode> mySpots = new ItemList<SpotNode>(8);

        private float mySpeedCoefficient = 1f;

        public void AddSpot(SpotNode spot)
        {
            mySpots.add(spot);
            spot.SpeedCoefficient = mySpeedCoefficient;
        }

        public void SetSpeedCoefficient(float coefficient)
        {
            mySpeedCoefficient = coefficient;
            for (var i = 0; i < mySpots.GetCount(); i++)
            {
                mySpots.get(i).SpeedCoefficient = coefficient;
            }
        }

        /// <summary>
        /// Empties the group and sets the value back to 1 without changing the coefficients already
        /// on the spots.
        /// </summary>
        public override void Reset()
        {
            mySpots.clear();
            mySpeedCoefficient = 1f;
        }
    }
}
