// Stand-in for Unity's UnityEngine.Resources (Unity can't be had here): Load("X") reads
// Assets/Resources/X.<extension> from the current directory. A TextAsset comes from .txt, .json or
// .bytes; a texture or sprite is a blank placeholder of the image's size (1x1 where there is no
// file); an AudioClip or Font is an empty asset named after its file; a prefab is built from its
// .prefab file (Unity's text form: its objects, their parents and their UnityEngine components, no
// scripts), kept out of the scene as Unity keeps prefab assets; anything else loads as null.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly string[] ourTextExtensions = { ".txt", ".json", ".bytes" };
        private static readonly string[] ourImageExtensions = { ".png", ".jpg", ".jpeg" };
        private static readonly string[] ourAudioExtensions = { ".wav", ".ogg", ".mp3" };
        private static readonly string[] ourFontExtensions = { ".ttf", ".otf" };
        private static readonly string[] ourPrefabExtensions = { ".prefab" };

        private static string root
        {
            get { return Path.Combine(Application.dataPath, "Resources"); }
        }

        public static Object Load(string path)
        {
            return load(path, typeof(Object), false);
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T) load(path, typeof(T), false);
        }

        /// <summary>Every asset of the type in the folder at path and its subfolders, or the one at path; empty where there is none.</summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            List<T> found = new List<T>();
            string folder = Path.Combine(root, path);
            if (Directory.Exists(folder))
            {
                string[] files = Directory.GetFiles(folder, "*", SearchOption.AllDirectories);
                Array.Sort(files, StringComparer.Ordinal);
                HashSet<string> names = new HashSet<string>();
                foreach (string file in files)
                {
                    string relative = Path.GetRelativePath(root, file).Replace('\\', '/');
                    string name = relative.Substring(0, relative.Length - Path.GetExtension(relative).Length);
                    if (!names.Add(name)) continue;
                    T asset = (T) load(name, typeof(T), true);
                    if (asset != null) found.Add(asset);
                }
            }
            else
            {
                T asset = (T) load(path, typeof(T), true);
                if (asset != null) found.Add(asset);
            }
            return found.ToArray();
        }

        /// <summary>Unity's built-in assets (e.g. the Arial font): an empty asset of the type, named after the file.</summary>
        public static Object GetBuiltinResource(Type type, string path)
        {
            Object asset = (Object) Activator.CreateInstance(type, true);
            asset.name = Path.GetFileNameWithoutExtension(path);
            return asset;
        }

        /// <summary>Nothing is held beyond the references the game keeps, so there is nothing to free.</summary>
        public static void UnloadUnusedAssets()
        {
        }

        public static void UnloadAsset(Object assetToUnload)
        {
        }

        /// <summary>The asset at path as type, or null. With onlyExisting a texture or sprite needs its image file.</summary>
        private static Object load(string path, Type type, bool onlyExisting)
        {
            string name = Path.GetFileName(path);
            string file;
            if (type.IsAssignableFrom(typeof(TextAsset)) && (file = find(path, ourTextExtensions)) != null)
            {
                return new TextAsset(File.ReadAllText(file), File.ReadAllBytes(file)) { name = name };
            }
            file = find(path, ourImageExtensions);
            bool isTexture = type.IsAssignableFrom(typeof(Texture2D));
            if ((type == typeof(Sprite) || isTexture) && (file != null || (!onlyExisting && type != typeof(Object))))
            {
                int width = 1, height = 1;
                if (file != null) readImageSize(file, ref width, ref height);
                Texture2D texture = new Texture2D(width, height);
                texture.name = name;
                if (isTexture) return texture;
                Sprite sprite = Sprite.Create(texture, new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f));
                sprite.name = name;
                return sprite;
            }
            if (type.IsAssignableFrom(typeof(GameObject)) && (file = find(path, ourPrefabExtensions)) != null)
            {
                return readPrefab(file);
            }
            if (type.IsAssignableFrom(typeof(AudioClip)) && find(path, ourAudioExtensions) != null)
            {
                return new AudioClip { name = name };
            }
            if (type.IsAssignableFrom(typeof(Font)) && find(path, ourFontExtensions) != null)
            {
                return new Font { name = name };
            }
            return null;
        }

        /// <summary>
        /// The root object of a prefab in Unity's text form: each "--- !u!CLASS &ID" document names
        /// its class on the next line; a GameObject has m_Name and m_IsActive, a component its
        /// m_GameObject, a Transform its m_Father. Components are the UnityEngine types of those
        /// names; the objects are taken out of the scene, as Unity's prefab assets are not in it.
        /// </summary>
        private static GameObject readPrefab(string file)
        {
            Dictionary<string, GameObject> objects = new Dictionary<string, GameObject>();
            Dictionary<string, string> transformOwners = new Dictionary<string, string>();
            Dictionary<string, string> fathers = new Dictionary<string, string>();
            List<KeyValuePair<string, string>> components = new List<KeyValuePair<string, string>>();
            string id = null, className = null, owner = null, father = null;
            string[] lines = File.ReadAllLines(file);
            for (int i = 0; i <= lines.Length; i++)
            {
                string line = i < lines.Length ? lines[i].Trim() : "---";
                if (line.StartsWith("---"))
                {
                    if (className != null && className != "GameObject" && owner != null)
                    {
                        components.Add(new KeyValuePair<string, string>(owner, className));
                        if (className == "Transform")
                        {
                            transformOwners[id] = owner;
                            if (father != null) fathers[owner] = father;
                        }
                    }
                    id = line.Contains("&") ? line.Substring(line.IndexOf('&') + 1).Split(' ')[0] : null;
                    className = null;
                    owner = null;
                    father = null;
                }
                else if (id != null && className == null && line.EndsWith(":"))
                {
                    className = line.TrimEnd(':');
                    if (className == "GameObject")
                    {
                        GameObject go = new GameObject();
                        EngineLoop.unregister(go);
                        objects[id] = go;
                    }
                }
                else if (className == "GameObject" && line.StartsWith("m_Name:"))
                {
                    objects[id].name = line.Substring("m_Name:".Length).Trim();
                }
                else if (className == "GameObject" && line.StartsWith("m_IsActive:"))
                {
                    objects[id].SetActive(line.EndsWith("1"));
                }
                else if (className != null && line.StartsWith("m_GameObject:"))
                {
                    owner = fileId(line);
                }
                else if (className == "Transform" && line.StartsWith("m_Father:"))
                {
                    father = fileId(line);
                }
            }
            foreach (KeyValuePair<string, string> component in components)
            {
                if (component.Value == "Transform") continue;
                Type componentType = Type.GetType("UnityEngine." + component.Value);
                if (componentType != null && typeof(Component).IsAssignableFrom(componentType) && objects.ContainsKey(component.Key))
                {
                    objects[component.Key].AddComponent(componentType);
                }
            }
            GameObject root = null;
            foreach (KeyValuePair<string, GameObject> entry in objects)
            {
                string fatherTransform, fatherObject;
                if (fathers.TryGetValue(entry.Key, out fatherTransform) && transformOwners.TryGetValue(fatherTransform, out fatherObject) && objects.ContainsKey(fatherObject))
                {
                    entry.Value.transform.SetParent(objects[fatherObject].transform, false);
                }
                else if (root == null)
                {
                    root = entry.Value;
                }
            }
            return root;
        }

        /// <summary>N of a "key: {fileID: N}" line.</summary>
        private static string fileId(string line)
        {
            int start = line.IndexOf("fileID:", StringComparison.Ordinal) + "fileID:".Length;
            return line.Substring(start).Trim(' ', '}');
        }

        /// <summary>The file Assets/Resources/path with the first of the extensions that exists, or null.</summary>
        private static string find(string path, string[] extensions)
        {
            foreach (string extension in extensions)
            {
                string file = Path.Combine(root, path + extension);
                if (File.Exists(file)) return file;
            }
            return null;
        }

        /// <summary>Width and height from a PNG's IHDR or a JPEG's start-of-frame; left as they are for anything else.</summary>
        private static void readImageSize(string file, ref int width, ref int height)
        {
            byte[] data = File.ReadAllBytes(file);
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
                height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
                return;
            }
            if (data.Length < 4 || data[0] != 0xFF || data[1] != 0xD8) return;
            int i = 2;
            while (i + 9 < data.Length)
            {
                if (data[i] != 0xFF)
                {
                    i++;
                    continue;
                }
                byte marker = data[i + 1];
                if (marker == 0xFF)
                {
                    i++;
                    continue;
                }
                // SOF0..SOF15 carry the size; C4 (DHT), C8 (JPG) and CC (DAC) share the range but don't.
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    height = (data[i + 5] << 8) | data[i + 6];
                    width = (data[i + 7] << 8) | data[i + 8];
                    return;
                }
                if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7))
                {
                    i += 2;
                    continue;
                }
                i += 2 + ((data[i + 2] << 8) | data[i + 3]);
            }
        }
    }
}
