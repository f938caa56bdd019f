/*
 * Event data pairing a cache key with its object, both fixed at construction and exposed
 * read-only.
 */
namespace ni.algo.cache {
    using System;

    public class ObjectCacheEventArgs : EventArgs {
        private object _aKey;

        private object _anObject;

        public ObjectCacheEventArgs(object theKey, object theObject) {
            this._aKey = theKey;
            this._anObject = theObject;
        }

        public object Key {
            get { return this._aKey; }
        }

        public object Object {
            get { return this._anObject; }
        }
    }
}
