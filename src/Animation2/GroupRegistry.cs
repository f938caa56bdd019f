using Collections;
using Events;

namespace Animation2
{
    /// <summary>
    /// Entity groups by group id (EntityGroups.myGroups). Each entity of a group keeps the id in its
    /// GroupsComponent.
    /// </summary>
    public class GroupRegistry
    {
        private readonly HashMap<long, PooledList<Core.Entity>> myGroups = new HashMap<long, PooledList<Core.Entity>>(false, "");

        /// <summary>The entities of the group, or null when there is no such group.</summary>
        public PooledList<Core.Entity> get(long groupId)
        {
            return myGroups[groupId];
        }

        /// <summary>Registers the entities as the group, in place of any group with that id.</summary>
        public void put(long groupId, PooledList<Core.Entity> entities)
        {
            myGroups.Put(groupId, entities);
        }

        /// <summary>Forgets the group; its entities are left as they are.</summary>
        public void remove(long groupId)
        {
            myGroups.Remove(groupId);
        }

        /// <summary>
        /// Takes the entity out of the group, when the group still exists (ungrouping forgets it
        /// before its entities are destroyed).
        /// </summary>
        public static void UnregisterEntity(long groupId, Core.Entity entity)
        {
            PooledList<Core.Entity> entities = EntityGroups.myGroups.get(groupId);
            if (entities != null)
            {
                entities.Remove(entity);
            }
        }
    }
}
