// Stand-in only, no Unity counterpart (Unity can't be had here): the values of one module of a
// ParticleSystem, by property name. ParticleSystem's module structs read and write through it, so
// that, as in Unity, a change made through any copy of a module reaches the system.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal sealed class ParticleSystemModuleValues
    {
        private readonly Dictionary<string, object> myValues = new Dictionary<string, object>();

        /// <summary>The value stored under the calling property's name, or fallback (Unity's default) if none.</summary>
        internal T get<T>(T fallback, [CallerMemberName] string name = null)
        {
            object value;
            return myValues.TryGetValue(name, out value) ? (T) value : fallback;
        }

        internal void set<T>(T value, [CallerMemberName] string name = null)
        {
            myValues[name] = value;
        }

        internal ParticleSystemModuleValues copy()
        {
            ParticleSystemModuleValues result = new ParticleSystemModuleValues();
            foreach (KeyValuePair<string, object> entry in myValues) result.myValues.Add(entry.Key, entry.Value);
            return result;
        }
    }
}
