/*
 * Keeps one slot's registry items, keyed by sequence or camera name, plus a single anchor object.
 * setSlotsRegistryItem chooses the item for the current sequence and camera, then places the
 * anchor from that item's point.
 */
using ni.utils.str;
using ni.ui.alignment;
using ni.game.based;
using ni.animation;
using ni.animation.mesh;
using Events;

namespace ni.ui.controls
{
    public class Slot
    {
        private readonly KeyedRegistry<Str, SlotsRegistryItem> myRegistryItems = new KeyedRegistry<Str, SlotsRegistryItem>(false, "");
        /// <summary>
        /// Created on the first matching item and reused afterwards; it stays null while no item
        /// matches.
        /// </summary>
        private BaseObject myAnchor;

        public void addBoundsRegistryItem(SlotsRegistryItem item)
        {
            myRegistryItems.Add(item.getSequence(), item);
        }

        public BaseObject getAnchor()
        {
            return myAnchor;
        }

        static readonly Str str_sysSequenceName = Str.create("system_all");
        /// <summary>
        /// Example: camera 1 of 4 with point (2, 0.5, 0) gives angle π/2, so x = 0, y = 2/2 + 0.5 =
        /// 1.5 and z = 0.001. z is a small depth offset that follows sin.
        /// </summary>
        public void setSlotsRegistryItem(BaseObject owner, Str sequenceName, Sequence sequence, int currentCamera, int cameraCount)
        {
            var registryItem = getSlotsRegistryItem(sequenceName, sequence, currentCamera);
            if (registryItem != null)
            {
                if (myAnchor == null)
                {
                    myAnchor = BaseObject.createObject<BaseObject>();
                    // Parented under the owner's view object, so the position set below is
                    // relative to it.
                    myAnchor._sys_transform.parent = owner._sys_getViewObject().transform;
                    myAnchor.name = registryItem.getSlotName().String;
                }

                var point = registryItem.getPoint();
                var angle = (currentCamera * 2 * UnityEngine.Mathf.PI / cameraCount) + point.z;
                var sin = UnityEngine.Mathf.Sin(angle);
                myAnchor.transform.localPosition = new UnityEngine.Vector3(UnityEngine.Mathf.Cos(angle) * point.x, (sin * point.x / 2) + point.y, sin / 1000f);
            }
        }

        /// <summary>
        /// When no name matches, the first registered item is used; the result is null only when
        /// the slot has no items.
        /// </summary>
        private SlotsRegistryItem getSlotsRegistryItem(Str sequenceName, Sequence sequence, int currentCamera)
        {
            var item = _getSlotsRegistryItem(myRegistryItems, sequenceName, sequence, currentCamera);
            if (item != null)
                return item;

            if (myRegistryItems.Count() > 0)
                return myRegistryItems.At(0);

            return null;
        }


        /// <summary>
        /// Lookup order: the sequence's camera name at this index, then the generic camera name for
        /// the index, then the sequence name, then "system_all". The first hit wins.
        /// </summary>
        private SlotsRegistryItem _getSlotsRegistryItem(KeyedRegistry<Str, SlotsRegistryItem> registryItems, Str sequenceName, Sequence sequence, int currentCamera)
        {
            SlotsRegistryItem item = null;
            if (sequence.myCameras != null && !sequence.myCameras.isEmpty())
            {
                var cameraName = sequence.myCameraNames.get(currentCamera);
                item = registryItems.Get(cameraName);
                if (item != null)
                    return item;

                item = registryItems.Get(MeshAnimator.getSequenceCameraName(currentCamera));
                if (item != null)
                    return item;
            }

            item = registryItems.Get(sequenceName);
            if (item == null)
            {
                item = registryItems.Get(str_sysSequenceName);
            }
            return item;
        }
    }
}
