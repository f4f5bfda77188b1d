/*
 * Serializable record for one trait, with an integer id, a group string, content, assets, metadata
 * and two integer fields, ff_unlock and ff_grant.
 */
using System;
using Sirenix.Serialization;
using Sirenix.OdinInspector;

[Serializable]
public class TraitRecord {
    [OdinSerialize, ReadOnly] public int id;
    [OdinSerialize, ReadOnly] public string group;

    [OdinSerialize, ReadOnly] public TraitContentResponse content;

    [OdinSerialize, ReadOnly] public TraitAssetsRecord assets;

    [OdinSerialize, ReadOnly] public TraitMetadata meta;
    public int ff_unlock;
    public int ff_grant;
}
