/*
 * Wraps a loaded Unity asset together with the path it was registered under, serving as the value
 * stored in ResourceGroup dictionaries. Its key type is the asset's runtime type rather than T.
 */
using System;
using App;
using ni.utils.str;

namespace Events
{
    /// <summary>
    /// Loaded resource of a specific Unity object type.
    /// </summary>
    public class ResourceHandle<T> : ResourceKey where T : UnityEngine.Object
    {
        private T myObject;
        private Type myType;

        public ResourceHandle(T asset, Str path)
        {
            myObject = asset;
            myResPath = path;
            // A null asset throws here, because GetType is called on it.
            myType = myObject.GetType();
        }

        public void Reload()
        {
            // Registers the indexed resources found under this path, named path_0, path_1 and so
            // on. The returned array is discarded, and this handle keeps its current asset.
            GameContext.resourceManager.LoadAll<T>(myResPath);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public T Asset()
        {
            return myObject;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public Str Path()
        {
            return myResPath;
        }

        public override Type ResourceType()
        {
            return myType;
        }
    }
}
