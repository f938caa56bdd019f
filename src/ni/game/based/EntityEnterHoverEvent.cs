using ni.events;

namespace ni.game.based
{
    /// <summary>
    /// The mouse enters an entity's object (an editor spot); apply fires it for that entity.
    /// </summary>
    public class EntityEnterHoverEvent : AbstractEvent
    {
        public readonly Core.Entity myEntity;

        public EntityEnterHoverEvent(Core.Entity entity)
        {
            myEntity = entity;
        }

        public static void apply(Core.Entity entity)
        {
            App.GameContext.eventRouter.fireEvent(new EntityEnterHoverEvent(entity));
        }
    }
}
