// Stand-in for the Unity engine: asset bundles served from content the host registers, Hash128 and the bundle cache.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    // A bundle's bytes are its name (UTF-8); the host registers what each named bundle holds with AssetBundle.Register.
    public sealed class AssetBundle : Object
    {
        static readonly Dictionary<string, Object[]> registered = new Dictionary<string, Object[]>();
        static readonly List<AssetBundle> loaded = new List<AssetBundle>();
        Object[] assets = Array.Empty<Object>();

        public static void Register(string bundleName, params Object[] assets) => registered[bundleName] = assets ?? Array.Empty<Object>();
        public static byte[] BytesFor(string bundleName) => Encoding.UTF8.GetBytes(bundleName);

        /// <summary>
        /// The crc argument is ignored here, while Unity compares a non-zero crc with the bundle's
        /// content and fails the load when they differ.
        /// </summary>
        public static AssetBundle LoadFromMemory(byte[] binary, uint crc = 0)
        {
            var key = binary == null ? null : Encoding.UTF8.GetString(binary).Trim();
            if (key == null || !registered.TryGetValue(key, out var a)) return null;
            if (loaded.Any(b => b.name == key)) { Debug.LogError($"The AssetBundle '{key}' can't be loaded because another AssetBundle with the same files is already loaded."); return null; }
            var bundle = new AssetBundle { name = key, assets = a };
            loaded.Add(bundle);
            return bundle;
        }
        public static AssetBundle LoadFromFile(string path, uint crc = 0) => File.Exists(path) ? LoadFromMemory(File.ReadAllBytes(path), crc) : null;
        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles() => loaded.ToArray();
        public static void UnloadAllAssetBundles(bool unloadAllObjects) { foreach (var b in loaded.ToArray()) b.Unload(unloadAllObjects); }

        /// <summary>
        /// After Unload the bundle here still answers LoadAsset and Contains, and only
        /// unloadAllLoadedObjects true empties it, whereas Unity destroys the unloaded bundle
        /// object.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) { loaded.Remove(this); if (unloadAllLoadedObjects) assets = Array.Empty<Object>(); }
        public bool Contains(string name) => assets.Any(a => a != null && a.name == name);
        public string[] GetAllAssetNames() => assets.Where(a => a != null).Select(a => a.name).ToArray();
        public Object LoadAsset(string name) => LoadAsset(name, typeof(Object));
        public Object LoadAsset(string name, Type type) => assets.FirstOrDefault(a => a != null && a.name == name && type.IsInstanceOfType(a));
        public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));
        public T[] LoadAssetWithSubAssets<T>(string name) where T : Object => assets.OfType<T>().Where(a => a.name == name).ToArray();
        public Object[] LoadAllAssets() => assets.ToArray();
        public T[] LoadAllAssets<T>() where T : Object => assets.OfType<T>().ToArray();
    }

    public struct Hash128 : IEquatable<Hash128>, IComparable<Hash128>
    {
        readonly ulong a, b;
        public Hash128(ulong u64_0, ulong u64_1) { a = u64_0; b = u64_1; }
        public Hash128(uint u32_0, uint u32_1, uint u32_2, uint u32_3) { a = u32_0 | ((ulong)u32_1 << 32); b = u32_2 | ((ulong)u32_3 << 32); }
        public bool isValid => a != 0 || b != 0;
        public static Hash128 Parse(string hashString)
        {
            var s = (hashString ?? "").PadRight(32, '0').Substring(0, 32);
            try { return new Hash128(Convert.ToUInt64(s.Substring(0, 16), 16), Convert.ToUInt64(s.Substring(16), 16)); } catch (FormatException) { return default; }
        }
        public static Hash128 Compute(string data)
        {
            var h = System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(data ?? ""));
            return new Hash128(BitConverter.ToUInt64(h, 0), BitConverter.ToUInt64(h, 8));
        }
        public override string ToString() => a.ToString("x16") + b.ToString("x16");
        public bool Equals(Hash128 o) => a == o.a && b == o.b;
        public override bool Equals(object o) => o is Hash128 h && Equals(h);
        public override int GetHashCode() => HashCode.Combine(a, b);
        public int CompareTo(Hash128 o) => a != o.a ? a.CompareTo(o.a) : b.CompareTo(o.b);
        public static bool operator ==(Hash128 x, Hash128 y) => x.Equals(y);
        public static bool operator !=(Hash128 x, Hash128 y) => !x.Equals(y);
    }

    // Downloaded bundle versions, kept in memory by bundle name and hash.
    public static class Caching
    {
        static readonly Dictionary<string, Dictionary<Hash128, byte[]>> versions = new Dictionary<string, Dictionary<Hash128, byte[]>>();
        public static bool ready => true;
        public static bool compressionEnabled { get; set; } = true;
        internal static void Mark(string bundleName, Hash128 hash, byte[] data) { if (!versions.TryGetValue(bundleName, out var s)) versions[bundleName] = s = new Dictionary<Hash128, byte[]>(); s[hash] = data; }
        internal static bool TryGet(string bundleName, Hash128 hash, out byte[] data) { data = null; return versions.TryGetValue(bundleName, out var s) && s.TryGetValue(hash, out data); }
        public static bool IsVersionCached(string url, Hash128 hash) => TryGet(Name(url), hash, out _);
        public static void GetCachedVersions(string assetBundleName, List<Hash128> outCachedVersions) { outCachedVersions.Clear(); if (versions.TryGetValue(assetBundleName, out var s)) outCachedVersions.AddRange(s.Keys); }
        public static bool ClearCachedVersion(string assetBundleName, Hash128 hash) => versions.TryGetValue(assetBundleName, out var s) && s.Remove(hash);
        public static bool ClearOtherCachedVersions(string assetBundleName, Hash128 hash) { if (versions.TryGetValue(assetBundleName, out var s)) foreach (var h in s.Keys.ToArray()) if (h != hash) s.Remove(h); return true; }
        public static bool ClearAllCachedVersions(string assetBundleName) => versions.Remove(assetBundleName);
        public static bool ClearCache() { versions.Clear(); return true; }
        internal static string Name(string url) { var p = url ?? ""; int q = p.IndexOf('?'); if (q >= 0) p = p.Substring(0, q); return p.Substring(p.LastIndexOf('/') + 1); }
    }
}
