/*
 * Serializable record for one variant, linked by integer id to its trait. Its dye ids and icon are
 * nullable and stay null when they have no value.
 */
using System;
using Sirenix.Serialization;
using Sirenix.OdinInspector;

[Serializable]
public class VariantRecord {
    
    [OdinSerialize, ReadOnly] public string id;
    [OdinSerialize, ReadOnly] public int trait;
    [OdinSerialize, ReadOnly] public int? primary_dye;
    [OdinSerialize, ReadOnly] public int? team_dye;
    [OdinSerialize, ReadOnly] public ImageAssetRecord? icon;
    [OdinSerialize, ReadOnly] public VariantUnlockRecord unlock;
    [OdinSerialize, ReadOnly] public VariantMetadata meta;
    public int ff_unlock;
    public int ff_grant;

    /// <summary>
    /// Computed from id by SkuData.ParseId on every read.
    /// </summary>
    public string parsedFriendlyId => SkuData.ParseId(id);
}
