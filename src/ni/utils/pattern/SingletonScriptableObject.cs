/*
 * Creates one T with CreateInstance when Instance is first read and returns that same object
 * afterwards. Each closed T keeps its own static field.
 */
using UnityEngine;

namespace ni.utils.pattern {
    public abstract class SingletonScriptableObject<T> : ScriptableObject where T : ScriptableObject {
        static T _instance;

        public static T Instance {
            get {
                if (_instance == null) {
                    _instance = CreateInstance<T>();
                }

                return _instance;
            }
        }
    }
}
