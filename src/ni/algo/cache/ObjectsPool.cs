/*
 * Lends out objects from a growable array of slots, with all access guarded by one mutex. Each
 * slot records whether it is lent and which object it holds. The creator builds a slot's object
 * the first time the slot is used, and the object is kept for reuse afterwards. A roving cursor
 * marks where scans start: allocation and disposal search from it to the end, then from the start
 * back to it. Allocation doubles the array when no slot is free and autoExpand is on. The optional
 * allocator and disposer hooks run on every lend and return.
 */
namespace ni.algo.cache {
    using System;
    using System.Threading;
    using Animation2;

    public class ObjectsPool {
        private static string DEFAULT_NAME = "noname";

        private string name;

        private ICreator creator;

        private IAllocator allocator;

        private IDisposer disposer;

        private readonly object mutex = new object();

        /// <summary>
        /// A null obj marks a slot whose object has not been created yet.
        /// </summary>
        private PoolEntry[] pool;

        /// <summary>
        /// The cursor stays on the slot last lent or returned, so a just-returned slot is the first
        /// one tried by the next allocation.
        /// </summary>
        private int lastIndex;

        private bool autoExpand = true;

        private int nEmployed;

        public ObjectsPool(string name, int initialSize, ICreator creator, IAllocator allocator, IDisposer disposer) {
            this._init(name, initialSize, creator, allocator, disposer);
        }

        public ObjectsPool(int maxObjects, ICreator creator, IAllocator allocator, IDisposer disposer) : this(DEFAULT_NAME, maxObjects, creator, allocator, disposer) {
        }

        /// <summary>
        /// Subclasses must call _init before using any other member, because pool is unset until
        /// then.
        /// </summary>
        protected ObjectsPool() {
        }

        /// <summary>
        /// initialSize must be positive for expansion to add slots, since doubling a zero-length
        /// array leaves it empty.
        /// </summary>
        protected void _init(string name, int initialSize, ICreator creator, IAllocator allocator, IDisposer disposer) {
            this.name = name;
            this.creator = creator;
            this.allocator = allocator;
            this.disposer = disposer;
            this.pool = new PoolEntry[initialSize];
        }

        public int getEmployedCount() {
            lock (this.mutex) {
                return this.nEmployed;
            }
        }

        public bool isAutoExpand() {
            return this.autoExpand;
        }

        public void setAutoExpand(bool autoExpand) {
            this.autoExpand = autoExpand;
        }

        /// <summary>
        /// Example with 4 slots, only slot 1 free and the cursor at 2: the first pass checks 2 and
        /// 3, the cursor wraps to 0, and the second pass finds slot 1. With no free slot, the
        /// cursor moves to the old length, the array doubles and slot 4 is filled. When autoExpand
        /// is off, the exception is raised after the lock is released.
        /// </summary>
        public object allocPooledObject(string allocator) {
            lock (this.mutex) {
                int startIndex = this.lastIndex;
                object obj = this.allocElement(this.pool.Length, allocator);
                if (obj != null) {
                    return obj;
                }
                if (this.lastIndex == this.pool.Length) {
                    this.lastIndex = 0;
                }
                obj = this.allocElement(startIndex, allocator);
                if (obj != null) {
                    return obj;
                }
                if (this.isAutoExpand()) {
                    this.lastIndex = this.pool.Length;
                    this.expandPool();
                    return this.allocElement(this.pool.Length, allocator);
                }
            }
            throw new GameLoadException("Pool exhausted: " + this.name);
        }

        public object allocPooledObject() {
            lock (this.mutex) {
                int startIndex = this.lastIndex;
                object obj = this.allocElement(this.pool.Length);
                if (obj != null) {
                    return obj;
                }
                if (this.lastIndex == this.pool.Length) {
                    this.lastIndex = 0;
                }
                obj = this.allocElement(startIndex);
                if (obj != null) {
                    return obj;
                }
                if (this.isAutoExpand()) {
                    this.lastIndex = this.pool.Length;
                    this.expandPool();
                    return this.allocElement(this.pool.Length);
                }
            }
            throw new GameLoadException("Pool exhausted: " + this.name);
        }

        /// <summary>
        /// Finds the slot holding obj by reference, searching the same way as allocation. Returning
        /// an object that is not lent throws duplicate disposal, and returning one not held by this
        /// pool throws not found.
        /// </summary>
        public void dispose(object obj) {
            lock (this.mutex) {
                int startIndex = this.lastIndex;
                if (this.disposeElement(obj, this.pool.Length)) {
                    return;
                }
                if (this.lastIndex == this.pool.Length) {
                    this.lastIndex = 0;
                }
                if (this.disposeElement(obj, startIndex)) {
                    return;
                }
            }
            throw new GameLoadException("Object not found in pool: " + this.name);
        }

        private void expandPool() {
            // Copying keeps every slot's flag and object, so lent objects stay tracked at their
            // old indices.
            PoolEntry[] array = new PoolEntry[this.pool.Length * 2];
            Array.Copy(this.pool, array, this.pool.Length);
            this.pool = array;
        }

        private object allocElement(int length) {
            while (this.lastIndex < length) {
                if (this.pool[this.lastIndex].employed == 0) {
                    this.pool[this.lastIndex].employed = 1;
                    Interlocked.Increment(ref this.nEmployed);
                    object obj = this.pool[this.lastIndex].obj;
                    if (obj == null) {
                        // Stores the new object in the slot itself so later allocations reuse it.
                        ref PoolEntry ptr = ref this.pool[this.lastIndex];
                        obj = (ptr.obj = this.creator.create());
                    }
                    if (this.allocator != null) {
                        this.allocator.allocate(obj);
                    }
                    return obj;
                }
                this.lastIndex++;
            }
            return null;
        }

        /// <summary>
        /// The string reaches the creator only when this slot's object is first built; reused
        /// objects ignore it.
        /// </summary>
        private object allocElement(int length, string _allocator) {
            while (this.lastIndex < length) {
                if (this.pool[this.lastIndex].employed == 0) {
                    this.pool[this.lastIndex].employed = 1;
                    Interlocked.Increment(ref this.nEmployed);
                    object obj = this.pool[this.lastIndex].obj;
                    if (obj == null) {
                        ref PoolEntry ptr = ref this.pool[this.lastIndex];
                        obj = (ptr.obj = this.creator.create(_allocator));
                    }
                    if (this.allocator != null) {
                        this.allocator.allocate(obj);
                    }
                    return obj;
                }
                this.lastIndex++;
            }
            return null;
        }

        private bool disposeElement(object obj, int length) {
            while (this.lastIndex < length) {
                if (this.pool[this.lastIndex].obj == obj) {
                    if (this.pool[this.lastIndex].employed != 1) {
                        throw new GameLoadException("Duplicate disposal in pool: " + this.name);
                    }
                    this.pool[this.lastIndex].employed = 0;
                    Interlocked.Decrement(ref this.nEmployed);
                    if (this.disposer != null) {
                        this.disposer.dispose(obj);
                    }
                    return true;
                }
                this.lastIndex++;
            }
            return false;
        }

        /// <summary>
        /// employed is 1 while the object is lent and 0 otherwise.
        /// </summary>
        private struct PoolEntry {
            public int employed;

            public object obj;
        }
    }
}
