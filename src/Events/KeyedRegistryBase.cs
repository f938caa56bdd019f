namespace Events
{
    /// <summary>
    /// The name of KeyedRegistry that can't be declared in KeyedRegistry itself: Count(), which
    /// can't sit beside the Count property. Declared in the base class, it is picked only where
    /// KeyedRegistry has no member that fits.
    /// </summary>
    public abstract class KeyedRegistryBase<K, V>
    {
        public abstract int GetCount();

        public abstract K GetKey(int index);

        public int Count()
        {
            return GetCount();
        }
    }
}
