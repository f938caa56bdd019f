namespace ni.algo.cache {
    using System.Collections.Generic;

    /// <summary>
    /// Keeps up to a fixed number of objects by key. Once full, caching another object drops the
    /// one used longest ago; looking an object up counts as using it.
    /// </summary>
    public class ObjectCache {
        private readonly int myCapacity;
        private readonly Dictionary<object, LinkedListNode<KeyValuePair<object, object>>> myNodes = new Dictionary<object, LinkedListNode<KeyValuePair<object, object>>>();
        /// <summary>
        /// Most recently used first.
        /// </summary>
        private readonly LinkedList<KeyValuePair<object, object>> myUsage = new LinkedList<KeyValuePair<object, object>>();

        public ObjectCache(int capacity) {
            myCapacity = capacity;
        }

        /// <summary>
        /// The object cached under the key, or null.
        /// </summary>
        public object TryKey(object key) {
            LinkedListNode<KeyValuePair<object, object>> node;
            if (!myNodes.TryGetValue(key, out node)) {
                return null;
            }
            myUsage.Remove(node);
            myUsage.AddFirst(node);
            return node.Value.Value;
        }

        /// <summary>
        /// Caches the object under the key, replacing what was cached under it.
        /// </summary>
        public void CacheObject(object key, object obj) {
            LinkedListNode<KeyValuePair<object, object>> node;
            if (myNodes.TryGetValue(key, out node)) {
                myUsage.Remove(node);
                myNodes.Remove(key);
            }
            if (myCapacity <= 0) {
                return;
            }
            while (myNodes.Count >= myCapacity) {
                LinkedListNode<KeyValuePair<object, object>> oldest = myUsage.Last;
                myUsage.RemoveLast();
                myNodes.Remove(oldest.Value.Key);
            }
            myNodes.Add(key, myUsage.AddFirst(new KeyValuePair<object, object>(key, obj)));
        }
    }
}
