// Stand-in for Unity's UnityEngine.Rendering.UVChannelFlags (Unity can't be had here): Unity's bit values.
using System;

namespace UnityEngine.Rendering
{
    [Flags]
    public enum UVChannelFlags
    {
        UV0 = 1,
        UV1 = 2,
        UV2 = 4,
        UV3 = 8
    }
}
