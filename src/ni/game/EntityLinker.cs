using System.Collections.Generic;
using App;
using Components;
using ni.events;
using ni.game.logic.actions;
using ni.utils;
using Entity = Core.Entity;

namespace ni.game
{
    /// <summary>
    /// Ties the entities made during play to the entity they belong to: a created object to its
    /// creator, a produced item to its producer, an owner to its building. A building's owner goes
    /// when the building goes (setDefferedDestroy).
    /// </summary>
    public static class EntityLinker
    {
        /// <summary>
        /// Each linked entity and the entity it is linked to (null when it stands alone).
        /// </summary>
        private static readonly Dictionary<Entity, Entity> myLinks = new Dictionary<Entity, Entity>();

        static EntityLinker()
        {
            // Links belong to one level, as the work orders do.
            GameContext.eventRouter.registerListener<ni.game.based.LevelUnLoadedEvent>((evt) =>
            {
                myLinks.Clear();
            });
        }

        public static void add(Entity entity, Entity linkedTo)
        {
            myLinks[entity] = linkedTo;
        }

        public static void Link(Entity entity, Entity creator)
        {
            add(entity, creator);
        }

        public static void spreadItem(Entity item, Entity producer)
        {
            add(item, producer);
        }

        /// <summary>
        /// When the owner's object is destroyed, the entity is destroyed too, on a later job so
        /// that the owner's own teardown finishes first.
        /// </summary>
        public static void setDefferedDestroy(Entity entity, Entity owner)
        {
            add(entity, owner);
            owner.get<EntityTransform>(EntityTransform.index).GetBaseObject().addDestroyHandler(new HookHandler(delegate
            {
                myLinks.Remove(entity);
                GameContext.gameplayProcessor.Schedule(0, delegate
                {
                    if (EntityUtils.isEntityValid(entity))
                        EntityUtils.destroyGameplayEntity(entity, DestroyAnimation.none);
                }, "EntityLinker.destroy");
            }));
        }
    }
}
