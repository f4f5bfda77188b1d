/*
 * Stores values PlayerPrefs has no slot for by mapping them onto its int and string keys: bools as
 * 0/1 ints, string arrays and dictionaries as Newtonsoft JSON text, resolutions as "WxH" text. The
 * getters fall back to a default when the key is absent, when the JSON reads back as null, or when
 * the resolution text does not parse.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>PlayerPrefs for types it lacks: bools, string arrays, dictionaries (as JSON) and resolutions.</summary>
public static class PlayerPrefsX
{
    /// <summary>
    /// Any nonzero stored int reads as true, so a 2 written by other code also counts as true.
    /// </summary>
    public static bool GetBool(string key, bool defaultValue = false) =>
        PlayerPrefs.HasKey(key) ? PlayerPrefs.GetInt(key) != 0 : defaultValue;

    public static void SetBool(string key, bool value) => PlayerPrefs.SetInt(key, value ? 1 : 0);

    /// <summary>
    /// Falls back to an empty array, since a non-null defaultValue wins over defaultSize 0.
    /// </summary>
    public static string[] GetStringArray(string key) => GetStringArray(key, new string[0], 0);

    /// <summary>The stored array, else defaultValue, else an array of defaultSize empty slots.</summary>
    public static string[] GetStringArray(string key, string[] defaultValue, int defaultSize)
    {
        if (PlayerPrefs.HasKey(key))
        {
            var stored = JsonConvert.DeserializeObject<string[]>(PlayerPrefs.GetString(key));
            if (stored != null) return stored;
        }
        // With defaultValue null and defaultSize 3 the result is an array of three null entries.
        return defaultValue ?? new string[defaultSize];
    }

    public static void SetStringArray(string key, string[] value)
    {
        // A null array deletes the key, so a later read returns the default rather than stored
        // data.
        if (value == null) PlayerPrefs.DeleteKey(key);
        else PlayerPrefs.SetString(key, JsonConvert.SerializeObject(value));
    }

    /// <summary>The stored dictionary, else defaultValue, else an empty one.</summary>
    public static Dictionary<K, V> GetDictionary<K, V>(string key, Dictionary<K, V> defaultValue = null)
    {
        if (PlayerPrefs.HasKey(key))
        {
            // The JSON holds a list of key/value pairs, the shape SetDictionary writes; assigning
            // through the indexer means a repeated key keeps its last value instead of throwing.
            var pairs = JsonConvert.DeserializeObject<List<KeyValuePair<K, V>>>(PlayerPrefs.GetString(key));
            if (pairs != null)
            {
                var d = new Dictionary<K, V>();
                foreach (var p in pairs) d[p.Key] = p.Value;
                return d;
            }
        }
        return defaultValue ?? new Dictionary<K, V>();
    }

    public static void SetDictionary<K, V>(string key, Dictionary<K, V> value) =>
        PlayerPrefs.SetString(key, JsonConvert.SerializeObject(new List<KeyValuePair<K, V>>(value)));

    public static Resolution GetResolution(string key, Resolution defaultValue)
    {
        // "1920x1080" gives width 1920 and height 1080; a missing key yields "", which splits into
        // one part and returns defaultValue, and all other Resolution fields keep their defaults.
        var parts = PlayerPrefs.GetString(key, "").Split('x');
        if (parts.Length != 2 || !int.TryParse(parts[0], out var w) || !int.TryParse(parts[1], out var h)) return defaultValue;
        return new Resolution { width = w, height = h };
    }

    public static void SetResolution(string key, Resolution value) => PlayerPrefs.SetString(key, value.width + "x" + value.height);
}
