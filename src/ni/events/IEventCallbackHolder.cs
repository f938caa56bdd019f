namespace ni.events
{
    /// <summary>
    /// How EventRouter keeps one registered callback: strongly or weakly held, found again by the
    /// id given at registration.
    /// </summary>
    internal interface IEventCallbackHolder<T> where T : AbstractEvent
    {
        /// <summary>
        /// False once the callback's target is gone; the router then drops the holder.
        /// </summary>
        bool isAlive();

        void invoke(T evt);

        bool equals(ulong id);
    }
}
