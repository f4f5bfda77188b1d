/*
 * Response listing asset bundles, each with a key, version, weight, localized content, asset name,
 * tags and a Meta block of build details.
 */
using System;
using UnityEngine;

[ResponseGameV1]
[ResponseGET]
public class AssetsBundleUrlResponse
{
    public AssetBundleUrl[] bundles;

    [Serializable]
    public class AssetBundleUrl
    {
        public string key;
        public string version;
        public int weight;
        public ContentResponse content;
        public string asset;
        public string[] tags;
        public Meta meta;

        [Serializable]
        public class Meta
        {
            public string bundle_name;
            public AssetBundleType bundle_type;
            public DateTime created_at;
            public Type asset_type;
            public string hash;
            public uint crc;
            public string platform;
            public bool forceUpdate;
            public AssetBundleMode Mode;
            /// <summary>
            /// True only when Mode is AssetBundleMode.Dev.
            /// </summary>
            public bool isDevBundle => Mode == AssetBundleMode.Dev;

            /// <summary>
            /// JsonUtility writes public serializable fields only, so the computed isDevBundle
            /// never appears in the output.
            /// </summary>
            public string ToJson()
            {
                return JsonUtility.ToJson(this);
            }
        }
    }
}
