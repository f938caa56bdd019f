/*
 * Groups slot registry items by slot name into Slot objects, creating each slot on its first item.
 * setSlotsRegistryItem updates every slot for the current sequence and camera. getAnchorByName
 * returns null for an unknown slot or for a slot whose anchor has not been created yet.
 */
using ni.utils.str;
using ni.ui.alignment;
using ni.game.based;
using ni.animation;
using ni.animation.mesh;
using Events;

namespace ni.ui.controls
{
    public class SlotsHolder
    {
        private readonly KeyedRegistry<Str, Slot> mySlots = new KeyedRegistry<Str, Slot>(false, "");

        public void addBoundsRegistryItem(SlotsRegistryItem item)
        {
            Str slotName = item.getSlotName();
            Slot slot = mySlots.Get(slotName);
            if (slot == null)
            {
                slot = new Slot();
                mySlots.Add(slotName, slot);
            }
            slot.addBoundsRegistryItem(item);
        }

        public BaseObject getAnchorByName(Str slotName)
        {
            Slot slot = mySlots.Get(slotName);
            if (slot == null)
            {
                return null;
            }

            return slot.getAnchor();
        }

        public void setSlotsRegistryItem(BaseObject owner,
            Str sequenceName, Sequence sequence, int currentCamera, int cameraCount)
        {
            // Each slot picks its own item and moves its own anchor independently.
            for (int i = 0; i < mySlots.Count(); ++i)
            {
                mySlots.At(i).setSlotsRegistryItem(owner, sequenceName, sequence, currentCamera, cameraCount);
            }
        }
    }
}
