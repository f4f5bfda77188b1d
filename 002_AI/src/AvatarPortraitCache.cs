using System;
using System.Collections;
using System.Collections.Generic;
using EvviNex.TRoutines;
using UI.Systems.Social.Profile;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// Portrait sprites by URL, downloaded once and shared; callers waiting on the same URL are all
/// answered when it arrives. localPortrait is the local player's freshly rendered portrait.
/// </summary>
public static class AvatarPortraitCache
{
    public static Sprite localPortrait;

    static readonly Dictionary<string, Sprite> cache = new Dictionary<string, Sprite>();
    static readonly Dictionary<string, List<Action<Sprite>>> pending = new Dictionary<string, List<Action<Sprite>>>();

    public static void Add(string url, Sprite sprite)
    {
        if (string.IsNullOrEmpty(url) || sprite == null) return;
        cache[url] = sprite;
    }

    /// <summary>Calls back with the sprite for url (null if it cannot be loaded).</summary>
    public static void Get(string url, Action<Sprite> callback)
    {
        if (string.IsNullOrEmpty(url)) { callback?.Invoke(null); return; }
        if (cache.TryGetValue(url, out var sprite)) { callback?.Invoke(sprite); return; }
        if (pending.TryGetValue(url, out var waiting)) { if (callback != null) waiting.Add(callback); return; }
        pending[url] = new List<Action<Sprite>>();
        if (callback != null) pending[url].Add(callback);
        TRoutine.Start(Download(url));
    }

    /// <summary>Shows the portrait of player ugid in image.</summary>
    public static void Get(int ugid, Image image)
    {
        if (image == null) return;
        if (ugid == LoginManager.ugid && localPortrait != null) { image.sprite = localPortrait; return; }
        ProfileData.Get(ugid, (string)null).GetAvatarImage(sprite =>
        {
            if (image != null && sprite != null) image.sprite = sprite;
        });
    }

    static IEnumerator Download(string url)
    {
        var www = UnityWebRequestTexture.GetTexture(url, true);
        yield return www.SendWebRequest();
        Sprite sprite = null;
        if (!www.isNetworkError && !www.isHttpError)
        {
            var tex = ((DownloadHandlerTexture)www.downloadHandler).texture;
            if (tex != null)
            {
                sprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), Vector2.zero, 100);
                cache[url] = sprite;
            }
        }
        else Debug.LogWarning($"AvatarPortraitCache: {url} {www.error}");
        var callbacks = pending[url];
        pending.Remove(url);
        foreach (var cb in callbacks) cb(sprite);
    }
}
