namespace ni.events
{
    /// <summary>
    /// Returned by EventRouter.registerListener, to take that listener off and put it back.
    /// </summary>
    public interface IListenerHolder
    {
        /// <summary>
        /// Removes the listener. It is not called again, not even later in a fire that is running
        /// now. Calling this a second time does nothing.
        /// </summary>
        void unlisten();

        /// <summary>
        /// Registers the same callback again after unlisten, as the last listener of its event
        /// type. Does nothing while it is registered.
        /// </summary>
        void listen();
    }
}
