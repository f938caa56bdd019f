// Stand-in for Unity's UnityEngine.AddComponentMenu (Unity can't be had here): an editor-only
// marker that places a script in the editor's Add Component menu.
using System;

namespace UnityEngine
{
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName)
        {
        }
    }
}
