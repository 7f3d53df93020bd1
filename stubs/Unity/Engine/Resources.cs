// Part of the stand-in of the Unity engine: Resources, from text files on disk and the host's prefab hook.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using StandIn;

namespace UnityEngine
{
    /// <summary>
    /// Resolves resource paths against the Engine.ResourcesPath folder, matching folder and file
    /// names in any case. It caches each loaded text or placeholder per lower-cased path and type,
    /// and each built prefab per path, until Clear. Prefabs come only from Engine.PrefabBuilder,
    /// which runs with Runtime.assetDepth raised. A builder exception is logged and gives null,
    /// which is not cached, so the next load calls the builder again.
    /// </summary>
    public static class Resources
    {
        private static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<(string, Type), Object> assets = new Dictionary<(string, Type), Object>();
        private static readonly string[] soundExtensions = { ".wav", ".mp3", ".ogg", ".aif", ".aiff" };
        private static readonly string[] imageExtensions = { ".png", ".jpg", ".jpeg", ".tga", ".psd", ".bmp", ".gif" };

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        // Text files give a TextAsset; art and sound types a blank placeholder; other paths the host's prefab,
        // or the prefab root's component of the asked type. Untyped, a file's extension tells sound and images apart.
        public static Object Load(string path, Type systemTypeInstance)
        {
            path = path.Replace('\\', '/').Trim('/');
            Type type = systemTypeInstance;
            if (type == typeof(TextAsset))
            {
                return Text(path);
            }
            if (IsPlaceholder(type))
            {
                // The placeholder is made even when no file exists at the path, unlike Unity,
                // which returns null for a missing asset.
                return Placeholder(path, type);
            }
            string file = type == typeof(Object) ? FindFile(path) : null;
            if (file != null)
            {
                string extension = Path.GetExtension(file).ToLowerInvariant();
                bool sound = Array.IndexOf(soundExtensions, extension) >= 0;
                bool image = Array.IndexOf(imageExtensions, extension) >= 0;
                return sound ? Placeholder(path, typeof(AudioClip)) : image ? Placeholder(path, typeof(Texture2D)) : Text(path);
            }
            GameObject prefab = Prefab(path);
            if ((object)prefab == null || type.IsAssignableFrom(typeof(GameObject)))
            {
                return prefab;
            }
            return typeof(Component).IsAssignableFrom(type) || type.IsInterface ? prefab.GetComponent(type) : null;
        }

        // Everything of type T in the folder (not its subfolders), in file name order.
        public static T[] LoadAll<T>(string path) where T : Object
        {
            path = path.Replace('\\', '/').Trim('/');
            string folder = FindFolder(path);
            List<T> found = new List<T>();
            if (folder == null)
            {
                return found.ToArray();
            }
            string[] files = Directory.GetFiles(folder);
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string file in files)
            {
                string name = Path.GetFileNameWithoutExtension(file);
                if (name.Length > 0 && !name.StartsWith(".") && Load((path.Length > 0 ? path + "/" : "") + name, typeof(T)) is T asset && !found.Contains(asset))
                {
                    found.Add(asset);
                }
            }
            return found.ToArray();
        }

        internal static void Clear()
        {
            prefabs.Clear();
            assets.Clear();
        }

        private static bool IsPlaceholder(Type type)
        {
            return typeof(Texture).IsAssignableFrom(type) || type == typeof(AudioClip) || type == typeof(Material);
        }

        // One placeholder per path and type, named after the path's last part.
        private static Object Placeholder(string path, Type type)
        {
            type = type == typeof(Texture) ? typeof(Texture2D) : type;
            var key = (path.ToLowerInvariant(), type);
            if (!assets.TryGetValue(key, out Object asset))
            {
                asset = (Object)Activator.CreateInstance(type, true);
                asset.name = path.Substring(path.LastIndexOf('/') + 1);
                assets[key] = asset;
            }
            return asset;
        }

        private static TextAsset Text(string path)
        {
            var key = (path.ToLowerInvariant(), typeof(TextAsset));
            if (!assets.TryGetValue(key, out Object asset))
            {
                string file = FindFile(path);
                if (file == null)
                {
                    return null;
                }
                // Any file found is read as UTF-8 text whatever its extension, while Unity makes
                // TextAssets only from text-type files such as .txt or .json.
                string text = Encoding.UTF8.GetString(File.ReadAllBytes(file));
                asset = new TextAsset(text.TrimStart('\uFEFF'));
                asset.name = path.Substring(path.LastIndexOf('/') + 1);
                assets[key] = asset;
            }
            return (TextAsset)asset;
        }

        // The prefab asset the host builds for the path, built once; its objects stay out of the scene.
        private static GameObject Prefab(string path)
        {
            if (prefabs.TryGetValue(path, out GameObject prefab))
            {
                return prefab;
            }
            if (Engine.PrefabBuilder == null)
            {
                return null;
            }
            Runtime.assetDepth++;
            try
            {
                prefab = Engine.PrefabBuilder(path);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                Runtime.assetDepth--;
            }
            if ((object)prefab != null)
            {
                prefabs[path] = prefab;
            }
            return prefab;
        }

        // The file for a path, whatever its extension ("Levels/1" finds "Levels/1.txt"); names match in any case.
        private static string FindFile(string path)
        {
            int slash = path.LastIndexOf('/');
            string folder = FindFolder(slash < 0 ? "" : path.Substring(0, slash));
            if (folder == null)
            {
                return null;
            }
            string name = path.Substring(slash + 1);
            string[] files = Directory.GetFiles(folder);
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string file in files)
            {
                if (string.Equals(Path.GetFileNameWithoutExtension(file), name, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(Path.GetFileName(file), name, StringComparison.OrdinalIgnoreCase))
                {
                    return file;
                }
            }
            return null;
        }

        private static string FindFolder(string path)
        {
            string folder = Engine.ResourcesPath;
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                return null;
            }
            foreach (string part in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
            {
                string next = Path.Combine(folder, part);
                if (!Directory.Exists(next))
                {
                    next = Array.Find(Directory.GetDirectories(folder), d => string.Equals(Path.GetFileName(d), part, StringComparison.OrdinalIgnoreCase));
                    if (next == null)
                    {
                        return null;
                    }
                }
                folder = next;
            }
            return folder;
        }
    }
}
