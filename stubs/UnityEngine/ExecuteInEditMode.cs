// Stand-in for Unity's UnityEngine.ExecuteInEditMode (Unity can't be had here): an editor-only
// marker that runs a script's messages in the editor too; there is no editor here.
using System;

namespace UnityEngine
{
    public sealed class ExecuteInEditMode : Attribute
    {
    }
}
