/*
 * Describes one asset for bundling: the Unity object it points to, its bundle type, download
 * order, version string and free-form tags. GetAllTags merges the object's runtime type name, the
 * type enum name and the extra tags into one array. AssetBundleRecord only wraps one instance.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

[Serializable]
public class AssetBundleObject
{
    /// <summary>
    /// Each field carrying this attribute is hidden in the Odin inspector while HasGroup is true.
    /// </summary>
    [HideIf(nameof(HasGroup), true)] public int DownloadPriorityOrder = 0;
    [HideIf(nameof(HasGroup), true)] public string AppVerison = CurrentVersion.version;
    [HideIf(nameof(HasGroup), true)] public string AssetBundleObjectName = "";
    [AssetsOnly] public UnityEngine.Object AssetObject;
    [HideIf(nameof(HasGroup), true)] public AssetBundleType AssetType;

    [HideIf(nameof(HasGroup), true)]
    [ListDrawerSettings(AlwaysAddDefaultValue = true)]
    public List<string> AdditionalTags = new List<string>();

    [HideInInspector]
    public bool HasGroup;

    public string AssetObjectTag => AssetObject?.GetType().Name;

    public string AssetBundleTypeTag => AssetType.ToString();

    public AssetBundleObject(UnityEngine.Object obj, AssetBundleType type)
    {
        AssetObject = obj;
        AssetType = type;
        AdditionalTags = new List<string>();
    }

    public string[] GetAllTags()
    {
        var list = new List<string>();
        // If AssetObject is null, this first entry is null, because AssetObjectTag uses a
        // null-conditional.
        list.Add(AssetObjectTag);
        list.Add(AssetBundleTypeTag);
        list.AddRange(AdditionalTags);
        return list.ToArray();
    }
}

public class AssetBundleRecord
{
    public AssetBundleObject assetBundleObject;
}
