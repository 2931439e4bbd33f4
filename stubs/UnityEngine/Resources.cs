// Stand-in for UnityEngine.Resources and TextAsset: assets the host registered, text files beside the binaries, blank art.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset(string text) : this(Encoding.UTF8.GetBytes(text)) { }
        internal TextAsset(byte[] data) { this.data = data; }
        public string text { get { return Encoding.UTF8.GetString(data).TrimStart('\uFEFF'); } }
        public override string ToString() { return text; }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();
        static readonly string[] artTypes = { "Sprite", "Texture", "Texture2D", "AudioClip", "Material", "Shader" };

        // ---- stand-in only: the host registers what Resources.Load returns for a path; GameObjects become prefabs ----
        public static void Register(string path, Object asset)
        {
            if (asset is GameObject go) Engine.MakePrefab(go);
            if (asset is Component c) Engine.MakePrefab(c.gameObject);
            registered[path] = asset;
        }
        internal static void Reset() { registered.Clear(); }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (registered.TryGetValue(path, out Object asset))
            {
                if (systemTypeInstance.IsInstanceOfType(asset)) return asset;
                GameObject go = asset as GameObject ?? (asset as Component)?.gameObject;
                if (go != null && typeof(Component).IsAssignableFrom(systemTypeInstance)) return go.GetComponent(systemTypeInstance);
                if (go != null && systemTypeInstance == typeof(GameObject)) return go;
                return null;
            }
            if (systemTypeInstance == typeof(Object) || systemTypeInstance == typeof(TextAsset))
            {
                string dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
                // Any extension matches and the first file listed wins; Unity loads as a TextAsset
                // only files with its text-asset extensions.
                string file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
                if (file != null) return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
            }
            // A path with no asset still gives a new blank object of these types, where Unity
            // returns null.
            if (artTypes.Contains(systemTypeInstance.Name) && !systemTypeInstance.IsAbstract)
            {
                // a type without a parameterless constructor (Material) gets a blank object
                var art = systemTypeInstance.GetConstructor(Type.EmptyTypes) != null
                    ? (Object)Activator.CreateInstance(systemTypeInstance)
                    : (Object)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(systemTypeInstance);
                art.name = Path.GetFileName(path);
                return art;
            }
            return null;
        }

        public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            // Marked done at once; in Unity the load may finish frames later.
            return new ResourceRequest { asset = Load(path, type), done = true };
        }

        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { done = true }; }
        public static void UnloadAsset(Object assetToUnload) { }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            return Engine.FindObjects(typeof(T), true).Cast<T>().Concat(registered.Values.OfType<T>()).Distinct().ToArray();
        }
    }
}
