/*
 * Links an entity to a Spot and saves that spot's type number under the key t, next to a type
 * marker of spot.
 */
using Core;
using ni.game.based;
using ni.serialization;

namespace Components
{
    public class SpotTypeComponent : ComponentKey
    {
        public static readonly int index = Animation2.TypeRegistry.getInfo(typeof(SpotTypeComponent)).getIndex();

        public Spot mySpot;

        public override void Reset()
        {
            mySpot = null;
        }

        public override void serialize(JsonSerializer serializer)
        {
            base.serialize(serializer);
            serializer.add("type", "spot");
            serializer.add("t", mySpot.myType);
        }

        /// <summary>
        /// Only the type number is restored, into the spot already assigned to mySpot.
        /// </summary>
        public override void unSerialize(JsonSerializer serializer)
        {
            base.unSerialize(serializer);
            mySpot.myType = serializer.getInt("t");
        }
    }
}
