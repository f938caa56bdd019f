namespace Events
{
    /// <summary>
    /// The two names of KeyedRegistry that can't be declared in KeyedRegistry itself: Count(),
    /// which can't sit beside the Count property, and A(index), which in a registry with int keys
    /// would take the place of A(key). Declared in the base class, they are picked only where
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

        /// <summary>
        /// The key at the index.
        /// </summary>
        public K A(int index)
        {
            return GetKey(index);
        }
    }
}
