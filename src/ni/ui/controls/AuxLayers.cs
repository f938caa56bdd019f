/*
 * Keeps a lock flag and a hide flag for each BaseObject, as membership in two sets. Passing true
 * to a setter adds the object and passing false removes it. serialize writes both flags as
 * booleans under "locked" and "hidden". unSerialize only ever turns flags on, so loading never
 * clears a mark the object already has.
 */
using System;
using System.Collections.Generic;
using ni.game.based;
using ni.serialization;

namespace ni.ui.controls
{
  public class AuxLayers
    {
        // Множество скрытых объектов
        private readonly HashSet<BaseObject> myHiddenObjects = new HashSet<BaseObject>();

        // Множество заблокированных объекты
        private readonly HashSet<BaseObject> myLockedObjects = new HashSet<BaseObject>();

        public bool isLocked(BaseObject baseObject)
        {
            return myLockedObjects.Contains(baseObject);
        }

        public bool isHidden(BaseObject baseObject)
        {
            return myHiddenObjects.Contains(baseObject);
        }

        public void setLocked(BaseObject baseObject, bool isLocked)
        {
            // Adding an object that is already in the set, or removing one that is absent, leaves
            // the set unchanged.
            if (isLocked)
            {
                myLockedObjects.Add(baseObject);
            }
            else
            {
                myLockedObjects.Remove(baseObject);
            }
        }

        public void setHidden(BaseObject baseObject, bool isHidden)
        {
            if (isHidden)
            {
                myHiddenObjects.Add(baseObject);
            }
            else
            {
                myHiddenObjects.Remove(baseObject);
            }
        }

        public void serialize(JsonSerializer item, BaseObject baseObject)
        {
            item.add("locked", isLocked(baseObject));
            item.add("hidden", isHidden(baseObject));
        }

        public void unSerialize(JsonSerializer item, BaseObject baseObject)
        {
            // A missing key reads as false, and a false value leaves any existing flag in place.
            if (item.getBool("locked", false))
                setLocked(baseObject, true);

            if (item.getBool("hidden", false))
                setHidden(baseObject, true);
        }
    }
}
