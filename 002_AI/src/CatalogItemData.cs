/*
 * Presents either an avatar item or a body type as one catalog entry with shared properties.
 * IsAvatar comes from whether avatarData is initialized, and each property uses it to pick its
 * source. The body constructor fills avatarData with a placeholder, and bodyData stays null for
 * avatar entries. SKU and price values are looked up by id on each read.
 */
using Daldatec.Catalog;
using System;

using UnityEngine;

public struct CatalogItemData : IEquatable<CatalogItemData>
{
    AvatarItemLookupData avatarData;
    BodyTypeData bodyData;

    public int id { get => IsAvatar ? avatarData.FriendlyId:bodyData.id; }

    /// <summary>
    /// Body entries and avatar items without a group both give an empty string, never null.
    /// </summary>
    public string group { get => IsAvatar ? UGen.IsNullOrEmpty(avatarData.Group) ? "" : avatarData.Group : ""; }

    public string label { get => IsAvatar ? avatarData.FileName : bodyData.name; }

    public AvatarCategory category { get => IsAvatar ? avatarData.PrimaryCategory : bodyData.category; }

    public UserRole userRoles { get => IsAvatar ? avatarData.UserRoles : UserRole.None; }

    public float sortOrder { get => IsAvatar ? avatarData.SortOrder : bodyData.sortOrder; }

    public int unlockLevel { get => IsAvatar ? avatarData.UnlockLevel : 0; }

    /// <summary>
    /// In these keys 0 sorts first: admin-role items, empty items, owned, new and unlocked entries
    /// get 0, and body entries always do; locked avatar items sort by unlock level.
    /// </summary>
    public int adminStatusForSorting => IsAvatar && avatarData.UserRoles != UserRole.Admin ? 1 : 0;

    public int emptyStatusForSorting => IsAvatar && !avatarData.IsEmpty ? 1 : 0;

    public int unlockLevelForSorting => IsAvatar && !IsUnlocked ? avatarData.UnlockLevel : 0;

    public int ownedStatusForSorting => IsAvatar && !IsOwned ? 1 : 0;

    public int newStatusForSorting => IsAvatar && !IsNew ? 1 : 0;

    public SkuData skuData
    {
        get => !SkuData.AvatarFriendlyIdToSku.ContainsKey(id)
            ? null
            : SkuData.AvatarFriendlyIdToSku[id];
    }

    public TraitGroupRecord TraitGroupRecord
    {
        get
        {
            return AvatarItemManager.GetTraitGroupRecord(group);
        }
    }

    public int crystalPrice
    {
        get
        {
            // Reports BasePrice only when the SKU has a crystal price; a missing SKU or currency
            // gives 0.
            if (skuData == null || skuData.Currency == null) return 0;
            return skuData.HasCrystalPrice ? skuData.BasePrice : 0;
        }
    }

    public int creditPrice
    {
        get
        {
            if (skuData == null || skuData.Currency == null) return 0;
            return skuData.HasCreditPrice ? skuData.BasePrice : 0;
        }
    }

    public AvatarItemLookupData AvatarItemLookupData
    {
        get
        {
            return avatarData;
        }
    }
    

    public TraitVariant[] variants { get => IsAvatar ? avatarData.Variants : bodyData.variants; }

    public BodyTypeData BodyData { get => bodyData; }

    
    public TraitVariant DefaultVariant
    {
        get
        {
            // The first variant, or null when there are none.
            if (variants == null || variants.Length == 0) return null;
            return variants[0];
        }
    }

    public bool HideInGame => IsAvatar && avatarData.HideInGame;

    public bool IsNew => IsAvatar && avatarData.IsNew;

    public bool IsAvatar => avatarData.IsInitialized;

    public bool IsBody => bodyData != null;

    /// <summary>
    /// Admins see every entry as unlocked; for everyone else only avatar items at or below the
    /// player's level count, so body entries are unlocked only through the admin check.
    /// </summary>
    public bool IsUnlocked => (IsAvatar && ProgressionDataManager.PlayerLevel >= unlockLevel) || LoginManager.isAdmin;

    public bool ShowPromoRibbon => IsAvatar && avatarData.ShowPromoRibbon;

    /// <summary>
    /// Body types always count as owned.
    /// </summary>
    public bool IsOwned => IsBody || avatarData.IsOwned;

    public CatalogItemData(AvatarItemLookupData _avatarData)
    {
        avatarData = _avatarData;
        bodyData = null;
    }

    public CatalogItemData(BodyTypeData _bodyData)
    {
        bodyData = _bodyData;
        avatarData = new AvatarItemLookupData("");
    }

    public bool Equals(CatalogItemData data)
    {
        // Compares only the derived id, label, category and sortOrder; GetHashCode uses id to
        // match.
        return id == data.id
            && label == data.label
            && category == data.category
            && sortOrder == data.sortOrder;
    }

    public override int GetHashCode()
    {
        return id;
    }
}
