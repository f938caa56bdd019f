using ni.events;

namespace ni.game.based
{
    /// <summary>
    /// The mouse leaves an entity's object (an editor spot); apply fires it for that entity.
    /// </summary>
    public class EntityLeaveHoverEvent : AbstractEvent
    {
        public readonly Core.Entity myEntity;

        public EntityLeaveHoverEvent(Core.Entity entity)
        {
            myEntity = entity;
        }

        public static void apply(Core.Entity entity)
        {
            App.GameContext.eventRouter.fireEvent(new EntityLeaveHoverEvent(entity));
        }
    }
}
