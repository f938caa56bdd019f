// Stand-in for Unity's UnityEngine.LayerMask (Unity can't be had here): the layer names of a new
// Unity project (the project's own layer list isn't here); an unknown name is -1, as in Unity.
using System;

namespace UnityEngine
{
    public struct LayerMask
    {
        private static readonly string[] ourLayerNames = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        public static int NameToLayer(string layerName)
        {
            return string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(ourLayerNames, layerName);
        }
    }
}
