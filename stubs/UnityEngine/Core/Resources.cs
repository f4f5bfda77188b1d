// Stand-in for the Unity engine: Resources loading from objects the host registers (EngineHost.RegisterResource).
using System;
using System.Linq;

namespace UnityEngine
{
    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
        /// <summary>
        /// The request is completed in its constructor, after Load has already run synchronously;
        /// Unity loads in the background over later frames.
        /// </summary>
        internal ResourceRequest(Object a) { asset = a; Complete(); }
    }

    public static class Resources
    {
        static string Norm(string p) => (p ?? "").Replace('\\', '/').Trim('/');
        static Object Pick(Object o, Type t)
        {
            if (t.IsInstanceOfType(o)) return o;
            if (o is GameObject g && typeof(Component).IsAssignableFrom(t)) return g.GetComponent(t);
            return null;
        }
        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type systemTypeInstance) =>
            EngineHost.resources.TryGetValue(Norm(path), out var l) ? l.Where(o => o).Select(o => Pick(o, systemTypeInstance)).FirstOrDefault(o => o != null) : null;
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            var p = Norm(path);
            return EngineHost.resources.Where(kv => p.Length == 0 || kv.Key.Equals(p, StringComparison.OrdinalIgnoreCase) || kv.Key.StartsWith(p + "/", StringComparison.OrdinalIgnoreCase))
                .SelectMany(kv => kv.Value).Where(o => o).Select(o => Pick(o, systemTypeInstance)).Where(o => o != null).ToArray();
        }
        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
        public static ResourceRequest LoadAsync(string path) => new ResourceRequest(Load(path));
        public static ResourceRequest LoadAsync(string path, Type type) => new ResourceRequest(Load(path, type));
        public static ResourceRequest LoadAsync<T>(string path) where T : Object => new ResourceRequest(Load(path, typeof(T)));
        /// <summary>
        /// This stub ignores its argument and frees nothing; Unity unloads the asset from memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Complete(); return op; }
    }
}
