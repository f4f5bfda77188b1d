using System;

/// <summary>One entry of the automated asset bundle list: the bundle's name and kind.</summary>
[Serializable]
public class AssetBundleData
{
    public string bundleName;
    public AssetBundleType bundleType;
}
