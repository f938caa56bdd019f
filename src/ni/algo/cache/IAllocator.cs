namespace ni.algo.cache {
    /// <summary>
    /// Prepares a pooled object each time an ObjectsPool hands it out.
    /// </summary>
    public interface IAllocator {
        void allocate(object obj);
    }
}
