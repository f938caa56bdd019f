// Stand-in for Unity's UnityEngine.PropertyAttribute (Unity can't be had here): the base of the
// attributes that change how the editor's inspector shows a field; there is no inspector here.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public abstract class PropertyAttribute : Attribute
    {
    }
}
