namespace ni.algo.cache {
    /// <summary>
    /// Cleans a pooled object each time it is returned to its ObjectsPool.
    /// </summary>
    public interface IDisposer {
        void dispose(object obj);
    }
}
