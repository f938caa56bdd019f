// Stand-in for Unity's UnityEngine.ScriptableObject (Unity can't be had here): a data object that
// is not part of the scene, made with CreateInstance.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T) Activator.CreateInstance(typeof(T), true);
        }
    }
}
