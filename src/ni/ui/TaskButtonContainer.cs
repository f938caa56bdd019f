/*
 * Item container that saves and loads one extra setting, the maximum number of visible items.
 */
using ni.game.based;
using ni.serialization;
using ni.ui.controls;
using ni.utils.str;

namespace ni.ui
{
    public class TaskButtonContainer : ItemContainer<TaskButtonContainer>
    {
        private int myMaxVisibleItems;

        protected override void _unSerializeImpl(JsonSerializer serializer)
        {
            base._unSerializeImpl(serializer);
            // Falls back to 3 when the key is absent, and serialize writes it back under the same
            // key.
            myMaxVisibleItems = serializer.getInt("maxVisibleItems", 3);
        }

        public override void serialize(JsonSerializer serializer)
        {
            base.serialize(serializer);
            serializer.add("maxVisibleItems", myMaxVisibleItems);
        }
    }
}
