namespace ni.game.based
{
    /// <summary>
    /// The entity whose object the mouse entered, and the one it left, during the current frame,
    /// as the objects' hover listeners record them. update, once a frame, fires the leave and then
    /// the enter as EntityLeaveHoverEvent and EntityEnterHoverEvent, and forgets both.
    /// </summary>
    public static class EntityHoverState
    {
        public static Core.Entity ENTITY_ENTERED;
        public static Core.Entity ENTITY_LEFT;

        public static void update()
        {
            Core.Entity left = ENTITY_LEFT;
            Core.Entity entered = ENTITY_ENTERED;
            clearEnterAndLeave();
            if (left != null)
            {
                EntityLeaveHoverEvent.apply(left);
            }
            if (entered != null)
            {
                EntityEnterHoverEvent.apply(entered);
            }
        }

        /// <summary>
        /// Forgets this frame's enter and leave without firing them (a menu button of the hovered
        /// entity calls it, so moving onto the button keeps the entity's hover state).
        /// </summary>
        public static void clearEnterAndLeave()
        {
            ENTITY_ENTERED = null;
            ENTITY_LEFT = null;
        }
    }
}
