// Stand-in for Unity's UnityEngine.MeshColliderCookingOptions (Unity can't be had here): nothing is cooked here.
using System;

namespace UnityEngine
{
    [Flags]
    public enum MeshColliderCookingOptions
    {
        None = 0
    }
}
