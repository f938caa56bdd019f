namespace ni.algo.cache {
    /// <summary>
    /// Makes the objects of an ObjectsPool, once for each slot; the allocator's name is handed on
    /// when the pool is asked by name.
    /// </summary>
    public interface ICreator {
        object create(string allocator);

        object create();
    }
}
