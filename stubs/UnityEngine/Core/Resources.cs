// Stand-in for Unity's UnityEngine.Resources: headless; loads text files from the Resources folder the build copies
// next to the game (src/Assets/Resources). Prefabs are engine assets and are not there: loading a GameObject or a
// component finds none. Missing art (Sprite, Texture2D, Material...) loads as a blank placeholder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class Resources
    {
        static string s_folder;

        // The host may point this elsewhere; default: <folder of the running program>/Resources.
        public static string folder
        {
            get { return s_folder ?? Path.Combine(AppContext.BaseDirectory, "Resources"); }
            set { s_folder = value; }
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (typeof(GameObject).IsAssignableFrom(systemTypeInstance) || typeof(Component).IsAssignableFrom(systemTypeInstance))
                return null;
            string file = FindFile(path);
            if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
                return file == null ? null : Named(new TextAsset(File.ReadAllText(file)), path);
            if (systemTypeInstance.IsAbstract || systemTypeInstance.GetConstructor(
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
                return null;
            // No file is looked for on this path, so even a path that names nothing gives a new
            // object; Unity returns null when no asset is at the path.
            return Named((Object)Activator.CreateInstance(systemTypeInstance, true), path);
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            List<T> found = new List<T>();
            string dir = Path.Combine(folder, path);
            if (!Directory.Exists(dir) || typeof(GameObject).IsAssignableFrom(typeof(T)) || typeof(Component).IsAssignableFrom(typeof(T)))
                return found.ToArray();
            foreach (string file in Directory.GetFiles(dir))
            {
                if (file.EndsWith(".meta")) continue;
                T asset = Load<T>(Path.Combine(path, Path.GetFileNameWithoutExtension(file)));
                if (asset != null) found.Add(asset);
            }
            return found.ToArray();
        }

        /// <summary>
        /// This frees nothing and returns an operation that is already done, while Unity's unloads
        /// assets and completes on a later frame.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation { isDone = true };
        }

        static string FindFile(string path)
        {
            string full = Path.Combine(folder, path);
            string dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            string name = Path.GetFileName(full);
            foreach (string file in Directory.GetFiles(dir, name + ".*"))
                if (!file.EndsWith(".meta") && Path.GetFileNameWithoutExtension(file) == name) return file;
            return null;
        }

        static Object Named(Object asset, string path)
        {
            asset.name = Path.GetFileName(path);
            return asset;
        }
    }
}
