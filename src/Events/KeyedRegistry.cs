using System.Collections;
using System.Collections.Generic;

namespace Events
{
    /// <summary>
    /// Map that keeps its entries in the order their keys were first added, so it can be walked
    /// by index as well as read by key. Putting a value under a key already present replaces the
    /// value in place; removing an entry moves the later ones down one index. Reading a missing
    /// key gives default(V). Keys are compared with Equals and GetHashCode.
    /// Count() is in KeyedRegistryBase.
    /// </summary>
    public class KeyedRegistry<K, V> : KeyedRegistryBase<K, V>, IIndexedMap<K, V>, IEnumerable
    {
        private readonly List<K> myKeys = new List<K>();
        private readonly List<V> myValues = new List<V>();
        private readonly Dictionary<K, int> myIndexes = new Dictionary<K, int>();

        /// <summary>
        /// isSerializing and hint are accepted but not used, as in HashMap.
        /// </summary>
        public KeyedRegistry(bool isSerializing = false, string hint = "")
        {
        }

        public new int Count
        {
            get { return myKeys.Count; }
        }

        public override int GetCount() { return Count; }
        public int getCount() { return Count; }
        public int size() { return Count; }
        public int count() { return Count; }

        public V Get(K key)
        {
            int index;
            return myIndexes.TryGetValue(key, out index) ? myValues[index] : default(V);
        }

        public V get(K key) { return Get(key); }
        public V GetValueByKey(K key) { return Get(key); }
        public V GetValue(K key) { return Get(key); }
        public V getData(K key) { return Get(key); }
        public V Find(K key) { return Get(key); }
        public V GetEntry(K key) { return Get(key); }
        public V this[K key] { get { return Get(key); } }

        /// <summary>
        /// Adds the key at the end, or replaces the value of a key already present.
        /// </summary>
        public void Put(K key, V value)
        {
            int index;
            if (myIndexes.TryGetValue(key, out index))
            {
                myValues[index] = value;
                return;
            }

            myIndexes.Add(key, myKeys.Count);
            myKeys.Add(key);
            myValues.Add(value);
        }

        public void put(K key, V value) { Put(key, value); }
        public void Add(K key, V value) { Put(key, value); }
        public void add(K key, V value) { Put(key, value); }
        public void Set(K key, V value) { Put(key, value); }
        public void set(K key, V value) { Put(key, value); }

        /// <summary>
        /// A missing key is ignored.
        /// </summary>
        public void Remove(K key)
        {
            int index;
            if (!myIndexes.TryGetValue(key, out index))
            {
                return;
            }

            myIndexes.Remove(key);
            myKeys.RemoveAt(index);
            myValues.RemoveAt(index);
            for (int later = index; later < myKeys.Count; later++)
            {
                myIndexes[myKeys[later]] = later;
            }
        }

        public void remove(K key) { Remove(key); }

        public void Clear()
        {
            myIndexes.Clear();
            myKeys.Clear();
            myValues.Clear();
        }

        public void clear() { Clear(); }

        public bool ContainsKey(K key)
        {
            return myIndexes.ContainsKey(key);
        }

        public bool has(K key) { return ContainsKey(key); }

        /// <summary>
        /// -1 for a key that is not present.
        /// </summary>
        public int getIndex(K key)
        {
            int index;
            return myIndexes.TryGetValue(key, out index) ? index : -1;
        }

        public override K GetKey(int index)
        {
            return myKeys[index];
        }

        public K GetKeyAt(int index) { return GetKey(index); }
        public K getKeyAt(int index) { return GetKey(index); }
        public K getKeyByIndex(int index) { return GetKey(index); }
        public K getKey(int index) { return GetKey(index); }
        public K keyAt(int index) { return GetKey(index); }
        public K GetValueByKey(int index) { return GetKey(index); }

        public V GetItem(int index)
        {
            return myValues[index];
        }

        public V GetValueAt(int index) { return GetItem(index); }
        public V getValueAt(int index) { return GetItem(index); }
        public V GetAt(int index) { return GetItem(index); }
        public V getAt(int index) { return GetItem(index); }
        public V At(int index) { return GetItem(index); }
        public V get(int index) { return GetItem(index); }
        public V GetValue(int index) { return GetItem(index); }
        public V ContainsKey(int index) { return GetItem(index); }
        public V this[int index] { get { return GetItem(index); } }

        /// <summary>
        /// The value added first, or default(V) when empty.
        /// </summary>
        public V getAnyValue()
        {
            return myValues.Count > 0 ? myValues[0] : default(V);
        }

        /// <summary>
        /// Walks the entries in order as KeyValuePairs; it lets a collection initializer fill the
        /// registry through Add.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            for (int index = 0; index < myKeys.Count; index++)
            {
                yield return new KeyValuePair<K, V>(myKeys[index], myValues[index]);
            }
        }
    }
}
