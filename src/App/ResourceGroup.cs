using System.Collections.Generic;
using System.Linq;
using ni.utils.str;

namespace App
{
    /// <summary>
    /// Loaded Unity resource container.
    /// </summary>
    public class ResourceGroup
    {
        /// <summary>
        /// Locale folder name, used as the prefix for Resources paths.
        /// </summary>
        private readonly Str myBasePath;

        [System.Runtime.CompilerServices.SpecialName]
        public Str BasePath()
        {
            return myBasePath;
        }

        /// <summary>
        /// All preloaded resources in this locale: Type / path / name = resource.
        /// <para /> Initial Capacity is set to prevent of rehashing.
        /// </summary>
        public readonly Dictionary<ResourceKey, ResourceKey> myPreloadedResources = new Dictionary<ResourceKey, ResourceKey>(1000);

        /// <summary>
        /// To store any resource type to keep loaded resources alive and prevent from unloading by Unity.
        /// </summary>
        public readonly List<UnityEngine.Object> myResources = new List<UnityEngine.Object>();

        /// <summary>
        /// Initializes new instance with locale.
        /// </summary>
        /// <param name="basePath"></param>
        public ResourceGroup(Str basePath)
        {
            myBasePath = basePath;
        }

        /// <summary>
        /// Resets container to default state.<para/>Unloads cached assets to free memory.
        /// </summary>
        public void UnloadAll() {
            // Only assets listed in myResources are unloaded explicitly. Other cached handles are
            // only forgotten, and are left to Resources.UnloadUnusedAssets.
            for (int i = 0; i < myResources.Count; i++) {
                UnityEngine.Resources.UnloadAsset(myResources[i]);
            }
            myResources.Clear();
            myPreloadedResources.Clear();
        }
    }
}
