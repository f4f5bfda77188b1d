using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Book-keeping of downloaded asset bundle versions: which hash of each bundle is cached, so a
/// newer hash (or a forced update, or a new user) replaces the old version.
/// </summary>
public static class AssetBundleCacheManager
{
    const string prefsKey = "AssetBundleCachedHashes";
    static Dictionary<string, string> cachedHashes;

    public static void SetupDefaultSettings()
    {
        cachedHashes = PlayerPrefsX.GetDictionary<string, string>(prefsKey);
    }

    public static IEnumerator WaitForCachingToInitialize()
    {
        if (cachedHashes == null) SetupDefaultSettings();
        yield break;
    }

    public static void ClearAllBundleCaches()
    {
        cachedHashes = new Dictionary<string, string>();
        PlayerPrefs.DeleteKey(prefsKey);
    }

    /// <summary>Records the bundle's current hash (dropping any other cached version) and returns it as the cache key.</summary>
    public static Hash128 ClearCachedVersions(bool isNewUser, AssetsBundleUrlResponse.AssetBundleUrl url)
    {
        if (cachedHashes == null) SetupDefaultSettings();
        string name = url.meta?.bundle_name ?? url.asset;
        string hash = url.meta?.hash ?? string.Empty;
        if (isNewUser || (url.meta != null && url.meta.forceUpdate) || !cachedHashes.TryGetValue(name, out var old) || old != hash)
        {
            cachedHashes[name] = hash;
            PlayerPrefsX.SetDictionary(prefsKey, cachedHashes);
        }
        return string.IsNullOrEmpty(hash) ? new Hash128() : Hash128.Parse(hash);
    }
}
