using ni.game.based;

namespace ni.ui
{
    /// <summary>
    /// A UI event as handlers see it while EventDispatcher carries it through the object chain.
    /// </summary>
    public interface IEvent
    {
        /// <summary>
        /// The object the event was dispatched at, the first of the chain.
        /// </summary>
        BaseObject getTarget();

        /// <summary>
        /// True ends both the capture and the bubble walk after the current handler.
        /// </summary>
        void setStopPropagation(bool stopPropagation);
    }
}
