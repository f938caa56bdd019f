using System;
using Animation2;
using Events;
using ni.utils.str;

namespace App
{
    /// <summary>
    /// Management of loaded Unity resources.
    /// </summary>
    public class ResourceManager
    {
        /// <summary>
        /// A single shared key is mutated for every lookup, so lookups must not overlap or nest
        /// while the key is in use; the dictionaries store the handles themselves as keys.
        /// </summary>
        private static readonly ResourceKeyStub myResourceStub = new ResourceKeyStub();
        private static readonly Str str_Common = Str.create("Common");

        private readonly ResourceGroup myCommonLocaleRes = new ResourceGroup(str_Common);

        /// <summary>
        /// Initialization.
        /// </summary>
        public ResourceManager()
        {
            GameContext.GetLogger(LogLevel.core)?.Log("blue", "ResManager is up");
        }

        /// <summary>
        /// The path must be the same Str instance used later for lookup, because key equality
        /// compares paths by reference.
        /// </summary>
        private void Register<T>(ResourceGroup group, Str path, ResourceHandle<T> handle) where T : UnityEngine.Object
        {
            myResourceStub.SetType(typeof(T));
            myResourceStub.SetPath(path);
            group.myPreloadedResources[myResourceStub] = handle;
            // Only textures whose name contains "levelback" are kept in myResources, so only those
            // are unloaded explicitly by UnloadAll.
            if (
                handle.Asset() is UnityEngine.Texture2D &&
                handle.Asset().name.Contains("levelback")
            ) {
                group.myResources.Add(handle.Asset());
            }
        }

        /// <summary>
        /// Demand unloading of unused assets to free memory.
        /// </summary>
        public void UnloadUnused()
        {
            GameContext.locale.GetValue().UnloadAll();
            myCommonLocaleRes.UnloadAll();
            UnityEngine.Resources.UnloadUnusedAssets();
            System.GC.Collect();
        }

        /// <summary>
        /// Removes the entry from both groups before unloading. Load then creates a fresh entry for
        /// the same path, so the path is cached again afterwards.
        /// </summary>
        public void UnloadSprite(Str path) {
            myResourceStub.SetType(typeof(UnityEngine.Sprite));
            myResourceStub.SetPath(path);
            GameContext.locale.GetValue().myPreloadedResources.Remove(myResourceStub);
            myCommonLocaleRes.myPreloadedResources.Remove(myResourceStub);
            UnityEngine.Resources.UnloadAsset(Load<UnityEngine.Sprite>(path).Asset());
        }

        /// <summary>
        /// Returns resource of given name of given type in defined locale.
        /// </summary>
        /// <param name="group"> Optional locale constraint to search resource in. </param>
        /// <param name="path"> Resource name including path. </param>
        /// <typeparam name="T"> Unity object resource type. </typeparam>
        /// <exception cref="T:System.InvalidCastException" />
        /// <returns> null if resource with given parameters was not found. </returns>
        private ResourceHandle<T> Find<T>(ResourceGroup group, Str path) where T : UnityEngine.Object
        {
            myResourceStub.SetType(typeof(T));
            myResourceStub.SetPath(path);
            ResourceKey res;
            // When the key is missing, res stays null and the cast yields null. A handle stored
            // under the same path but another type cannot match, because the type is part of the
            // key.
            group.myPreloadedResources.TryGetValue(myResourceStub, out res);
            try
            {
                return (ResourceHandle<T>)res;
            }
            catch (InvalidCastException ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns all resources for given path of given type in defined locale.
        /// </summary>
        /// <param name="group"> Optional locale constraint to search resource in. </param>
        /// <param name="path"> Resource name including path. </param>
        /// <typeparam name="T"> Unity object resource type. </typeparam>
        /// <returns> Array of resources. </returns>
        public ResourceHandle<T>[] LoadAllInLocale<T>(ResourceGroup group, Str path) where T : UnityEngine.Object
        {
            // Each asset is registered under a new name "path_i", for example "ui/icon_0" and
            // "ui/icon_1". A newly created Str never matches later lookups by reference.
            T[] assets = UnityEngine.Resources.LoadAll<T>(group.BasePath().String + "/" + path.String);
            ResourceHandle<T>[] handles = new ResourceHandle<T>[assets.Length];
            for (int i = 0; i < assets.Length; i++)
            {
                T asset = assets[i];
                Str name = Str.create(path.String + "_" + i);
                ResourceHandle<T> handle = new ResourceHandle<T>(asset, name);
                Register(group, name, handle);
                handles[i] = handle;
            }
            return handles;
        }

        /// <summary>
        /// Returns all resources for given path and type of currently locale.
        /// </summary>
        /// <param name="path"> Resource name including path. </param>
        /// <typeparam name="T"> Unity object resource type. </typeparam>
        /// <returns> Array of resources. </returns>
        public ResourceHandle<T>[] LoadAll<T>(Str path) where T : UnityEngine.Object
        {
            ResourceHandle<T>[] handles = LoadAllInLocale<T>(GameContext.locale.GetValue(), path);
            // Falls back to the common group only when the locale yields nothing.
            if (handles.Length == 0)
            {
                return LoadAllInLocale<T>(myCommonLocaleRes, path);
            }
            return handles;
        }

        /// <summary>
        /// Returns resource of given name in defined locale.
        /// <para /> Does not work for Textures and Cursor. Use the resource directly in these cases.
        /// </summary>
        /// <param name="group"> Optional locale constraint to search resource in. </param>
        /// <param name="path"> Resource name including path. </param>
        /// <exception cref="T:System.InvalidCastException" />
        /// <returns></returns>
        public ResourceHandle<T> GetFromLocale<T>(ResourceGroup group, Str path) where T : UnityEngine.Object
        {
            return Find<T>(group, path);
        }

        /// <summary>
        /// Returns common resource without locale constraint.
        /// <para /> Does not work for Textures and Cursor. Use the resource directly in these cases.
        /// </summary>
        /// <param name="path"> Resource name including path. </param>
        /// <exception cref="T:Animation2.GameException" />
        /// <returns></returns>
        public ResourceHandle<T> LoadCommon<T>(Str path) where T : UnityEngine.Object
        {
            ResourceHandle<T> handle = Find<T>(myCommonLocaleRes, path);
            if (handle == null)
            {
                // Throws instead of returning null, unlike Load.
                T asset = UnityEngine.Resources.Load<T>("Common/" + path.String);
                if (asset == null)
                {
                    string message = "Cannot load common resource: ";
                    Str name = path;
                    throw new GameException(message + ((name != null) ? name.ToString() : null));
                }
                handle = new ResourceHandle<T>(asset, path);
                Register(myCommonLocaleRes, path, handle);
            }
            return handle;
        }

        /// <summary>
        /// Returns asset from first locale bundle containing specific resource.
        /// </summary>
        /// <param name="path"> Resource name including path. </param>
        /// <typeparam name="T"> Unity object resource type. </typeparam>
        /// <exception cref="T:Animation2.GameLoadException" />
        /// <returns></returns>
        public ResourceHandle<T> Load<T>(Str path) where T : UnityEngine.Object
        {
            return LoadInternal<T>(path, 0);
        }

        /// <summary>
        /// Implementation to get resource of given name of selected locale.
        /// </summary>
        /// <param name="path"> Resource name including path. </param>
        /// <param name="depth"> 1 when called again for an indexed resource. </param>
        /// <typeparam name="T"> Unity Object resource type. </typeparam>
        /// <exception cref="T:Animation2.GameLoadException" />
        /// <returns></returns>
        private ResourceHandle<T> LoadInternal<T>(Str path, int depth) where T : UnityEngine.Object
        {
            ResourceGroup locale = GameContext.locale.GetValue();
            // A missing locale or a locale with an empty base path is an error, not a fallback to
            // common resources.
            if (locale == null || locale.BasePath().String.Length == 0)
            {
                string message = "locale == null || locale.Length == 0 ===> ";
                Str name = path;
                throw new GameLoadException(message + ((name != null) ? name.ToString() : null));
            }
            ResourceHandle<T> handle = GetFromLocale<T>(locale, path);
            if (handle == null)
            {
                handle = GetFromLocale<T>(myCommonLocaleRes, path);
            }
            if (handle == null)
            {
                ResourceGroup owner = locale;
                string[] parts = new string[4]
                {
                    locale.BasePath().String,
                    "/",
                    null,
                    null
                };
                Str name = path;
                parts[2] = ((name != null) ? name.ToString() : null);
                parts[3] = "";
                T asset = UnityEngine.Resources.Load<T>(String.Concat(parts));
                if (asset == null)
                {
                    string prefix = "Common/";
                    Str commonName = path;
                    asset = UnityEngine.Resources.Load<T>(prefix + ((commonName != null) ? commonName.ToString() : null));
                    owner = myCommonLocaleRes;
                }
                if (asset != null)
                {
                    handle = new ResourceHandle<T>(asset, path);
                    Register(owner, path, handle);
                }
            }
            // For an indexed name such as "ui/icon_2", the whole "ui/icon" set is loaded, then the
            // lookup is retried once with depth 1 so that it cannot recurse again. The method can
            // still return null.
            if (handle == null && depth != 1)
            {
                int slash = path.String.LastIndexOf("/");
                int underscore = path.String.LastIndexOf("_");
                // The underscore must come after the last slash, so an underscore in a folder name
                // does not count.
                if (slash != -1 && underscore != -1 && underscore > slash)
                {
                    string folder = path.String.Substring(0, slash);
                    slash++;
                    string baseName = path.String.Substring(slash, underscore - slash);
                    Str groupPath = Str.create(folder + "/" + baseName);
                    if (LoadAll<T>(groupPath).Length != 0)
                    {
                        try
                        {
                            handle = LoadInternal<T>(path, 1);
                        }
                        catch (StackOverflowException exception)
                        {
                            GameContext.errorManager.registerException(exception, "");
                            throw;
                        }
                    }
                }
            }
            return handle;
        }

        /// <summary>
        /// Saves common resource to PNG file by given path.
        /// </summary>
        /// <param name="path"> Resource name including path. </param>
        /// <param name="filePath"> Resource path to saved PNG file including path. </param>
        /// <exception cref="T:System.NotSupportedException" />
        /// <exception cref="T:System.ArgumentException" />
        /// <exception cref="T:System.UnauthorizedAccessException" />
        /// <exception cref="T:System.ArgumentNullException" />
        /// <exception cref="T:System.IO.IOException" />
        /// <exception cref="T:System.NotSupportedException" />
        /// <exception cref="T:System.Security.SecurityException" />
        /// <exception cref="T:System.ObjectDisposedException" />
        /// <exception cref="T:Animation2.GameLoadException" />
        public void SavePng(Str path, string filePath)
        {
            UnityEngine.Texture2D texture = CopyTexture(path);
            byte[] bytes = UnityEngine.ImageConversion.EncodeToPNG(texture);
            System.IO.File.WriteAllBytes(filePath, bytes);
            ni.game.based.BaseObject.staticDestroy(texture, 0f);
        }

        /// <summary>
        /// Saves common resource to JPG file by given path.
        /// </summary>
        /// <param name="path"> Resource name including path. </param>
        /// <param name="filePath"> Resource path to saved JPG file including path. </param>
        /// <exception cref="T:System.NotSupportedException" />
        /// <exception cref="T:System.ArgumentException" />
        /// <exception cref="T:System.UnauthorizedAccessException" />
        /// <exception cref="T:System.ArgumentNullException" />
        /// <exception cref="T:System.IO.IOException" />
        /// <exception cref="T:System.NotSupportedException" />
        /// <exception cref="T:System.Security.SecurityException" />
        /// <exception cref="T:System.ObjectDisposedException" />
        /// <exception cref="T:Animation2.GameLoadException" />
        public void SaveJpg(Str path, string filePath)
        {
            UnityEngine.Texture2D texture = CopyTexture(path);
            byte[] bytes = UnityEngine.ImageConversion.EncodeToJPG(texture, 100);
            System.IO.File.WriteAllBytes(filePath, bytes);
            ni.game.based.BaseObject.staticDestroy(texture, 0f);
        }

        /// <summary>
        /// The source is copied into a new ARGB32 texture, and the caller must destroy the copy.
        /// GetPixels requires the source texture to be readable.
        /// </summary>
        private UnityEngine.Texture2D CopyTexture(Str path)
        {
            UnityEngine.Sprite sprite = Load<UnityEngine.Sprite>(path).Asset();
            UnityEngine.Texture2D texture = sprite.texture;
            UnityEngine.Texture2D copy = new UnityEngine.Texture2D(texture.width, texture.height, UnityEngine.TextureFormat.ARGB32, false);
            copy.SetPixels(0, 0, texture.width, texture.height, texture.GetPixels());
            copy.Apply();
            return copy;
        }

        /// <summary>
        /// Saves text asset resource to binary file by given path.
        /// </summary>
        /// <param name="path"> Resource name including path. </param>
        /// <param name="filePath"> Resource path to saved file including path. </param>
        /// <exception cref="T:System.NotSupportedException" />
        /// <exception cref="T:System.ArgumentException" />
        /// <exception cref="T:System.UnauthorizedAccessException" />
        /// <exception cref="T:System.ArgumentNullException" />
        /// <exception cref="T:System.IO.IOException" />
        /// <exception cref="T:System.NotSupportedException" />
        /// <exception cref="T:System.Security.SecurityException" />
        /// <exception cref="T:System.ObjectDisposedException" />
        /// <exception cref="T:Animation2.GameLoadException" />
        public void SaveTextAsset(Str path, string filePath)
        {
            ResourceHandle<UnityEngine.TextAsset> handle = Load<UnityEngine.TextAsset>(path);
            byte[] bytes = handle.Asset().bytes;
            // Deleting the file first means a shorter payload never leaves stale trailing bytes.
            if (System.IO.File.Exists(filePath))
            {
                System.IO.File.Delete(filePath);
            }
            System.IO.FileStream output = System.IO.File.Create(filePath);
            new System.IO.BinaryWriter(output).Write(bytes);
            output.Close();
        }
    }
}
