/*
 * Describes one avatar catalog item: its names, friendly id, progression levels, flags, categories
 * and trait variants. The constructors fill every field with empty or -1 values, and IsInitialized
 * treats a FriendlyId above -1 as set. The lookup properties combine these fields with global
 * state (the SKU map, the player's level, the admin login flag and the marketplace) and recompute
 * on each read. Variant friendly ids come from the item's FriendlyId plus each variant's 1-based
 * position. Static helpers build default item ids and default dye ids per doll part.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using EvviNex;
using UnityEngine;
using UnityEngine.Assertions;

namespace Daldatec.Catalog
{
    /// <summary>
    /// AvatarItemDataLookup is structured so it can be shared across games, which is absent a lot of info only needed on server or when loading from bundle.
    /// This file should always be included with AvatarItemData.
    /// </summary>
    [Serializable]
    [InlineProperty]
    public struct AvatarItemLookupData
    {
        public const string BundleExtension = ".bundle";
        
        [ReadOnly] 
        [PropertyOrder(50f)]
        public string FileName;

        [ReadOnly] 
        [PropertyOrder(50f)]
        public string BundleName;

        [HideInInspector] public string Label;
        
        [ReadOnly] 
        [PropertyOrder(50f)]
        public string FriendlyIdLookup;
        
        // ReSharper disable once BuiltInTypeReferenceStyle
        public Int32 FriendlyId;

        [HideInInspector] public string Group;
        public float SortOrder;
        public int UnlockLevel;
        public int GrantLevel;
        public bool ShowPromoRibbon;
        public bool IsNew;
        public bool IsEmpty;
        public bool HideInGame;
        public bool CompelAlternateMeshes;
        public bool CompelNullMeshes;
        
        public UserRole UserRoles;
        public DollParts PartCategory;

        /// <summary>
        /// The first listed category counts as primary; an empty array gives AvatarCategory.None.
        /// </summary>
        public AvatarCategory PrimaryCategory
            => AvatarCategories.IsGreaterThanZero() ? AvatarCategories[0] : AvatarCategory.None;
        public AvatarCategory[] AvatarCategories;

        [ListDrawerSettings(Expanded = true, CustomAddFunction = "OnVariantAdded")]
        public TraitVariant[] Variants;

        /// <summary>
        /// The first variant is the default; when there are no variants this is null.
        /// </summary>
        public TraitVariant DefaultVariant => Variants == null || Variants.Length == 0 ? null : Variants[0];

        public AvatarItemData ItemData;
        public bool IsLoaded => ItemData != null;
        public bool IsInitialized => FriendlyId > -1;
        public string PrimaryCategoryName => PrimaryCategory.ToString();
        public bool IsAdmin => UserRoles == UserRole.Admin;
        public Sprite RasterIcon => DefaultVariant.rasterIcon;

        /// <summary>
        /// For example, friendly id 42 gives "42v1".
        /// </summary>
        public static string GetFriendlyIdLookup(int friendlyId) 
            => $"{friendlyId}v1";
        
        /// <summary>
        /// Delegates to the full constructor with empty file and bundle names and DollParts.count
        /// as the part category.
        /// </summary>
        public AvatarItemLookupData(string fileName = "")
        => this = new AvatarItemLookupData("", "", DollParts.count);

        /// <summary>
        /// With UnlockLevel at -1, any player level of zero or more counts as unlocked.
        /// </summary>
        public AvatarItemLookupData(string fileName, string bundleName, DollParts category)
        {
            Label = "";
            FileName = fileName;
            BundleName = bundleName;
            AvatarCategories = null;
            PartCategory = category;
            ItemData = null;
            FriendlyIdLookup = "";
            FriendlyId = -1;
            UserRoles = UserRole.None;
            Group = "";
            Variants = null;
            SortOrder = -1f;
            UnlockLevel = -1;
            GrantLevel = -1;
            CompelAlternateMeshes = false;
            CompelNullMeshes = false;
            ShowPromoRibbon = false;
            HideInGame = false;
            IsNew = false;
            IsEmpty = false;
        }

        public void CopyAvatarItemData(AvatarItemData avatarItemData)
        {
        }

#region lookup properties
        /// <summary>
        /// These are not stored: each read queries the shared SKU, progression, login and
        /// marketplace state again.
        /// </summary>
        public SkuData skuData => GetSkuData();
        public bool IsUnlocked => GetIsUnlocked();
        public bool IsOwned => GetIsOwned();
        
        private SkuData GetSkuData()
        {
            // Yields null when the friendly id has no SKU entry.
            return !SkuData.AvatarFriendlyIdToSku.ContainsKey(FriendlyId) ? null : SkuData.AvatarFriendlyIdToSku[FriendlyId];
        }

        private bool GetIsUnlocked()
        {
            // Admins pass regardless of level.
            return ProgressionDataManager.PlayerLevel >= UnlockLevel || LoginManager.isAdmin;
        }

        /// <summary>
        /// Admins own everything, and an item with no first variant is never owned. A locked item
        /// is owned only if the marketplace reports its first variant as owned. An unlocked item
        /// with no SKU, or with a digital price of 0, counts as owned for free; otherwise the
        /// marketplace decides.
        /// </summary>
        private bool GetIsOwned()
        {
            if (LoginManager.isAdmin) return true;
            if (Variants == null || Variants.Length == 0 || Variants[0] == null) return false;

            if (!IsUnlocked) return SingleMonoBehaviour<MarketplaceController>.instance.IsVariantOwned(Variants[0].friendlyId);
            if (skuData == null || (skuData.HasDigitalPrice && skuData.BasePrice == 0))return true;

            return SingleMonoBehaviour<MarketplaceController>.instance.IsVariantOwned(Variants[0].friendlyId);
        }
#endregion
        /// <summary>
        /// The Odin inspector calls this when a variant is added. The new entry copies the last
        /// variant, or is a fresh TraitVariant if the list is empty. Null entries are dropped. The
        /// new last entry is then numbered by the array length, so adding a third variant gives it
        /// version 3.
        /// </summary>
        private void OnVariantAdded()
        {
            var variants = Variants.ToList();
            if (variants.Count <= 0)
            {
                variants.Add(new TraitVariant());
            }
            else
            {
                variants.Add(variants[^1].Clone());
            }

            Variants = variants.WhereNotNull().ToArray();

            if (Variants.IsGreaterThanZero())
            {
                var unused = Variants.Length;
                Variants[^1].UpdateFriendlyId(FriendlyId, Variants.Length);
            }
        }

        [Button(ButtonSizes.Medium)]
        public void UpdateVariantVersions()
        {
            if (Variants.IsGreaterThanZero())
            {
                // The friendly id is copied to a local because a lambda inside a struct method
                // cannot capture this.
                var friendlyId = FriendlyId;
                Variants?.For((i, v) =>
                {
                    // Renumbers each variant by its 1-based position, so after a removal the
                    // remaining variants run 1..n again.
                    v?.UpdateFriendlyId(friendlyId, i + 1);
                });
            }
        }

        public static int GetDefaultID(DollParts dollPart)
        {
            var ids = GetDefaultIDs();

            // The enum value is used as the index. A part beyond the defaults array logs an error
            // and falls back to 0.
            if (dollPart < (DollParts) ids.Length) return ids[(int) dollPart];
            Debug.LogError($"Invalid Doll part {dollPart}");
            return 0;
        }

        public static int[] GetDefaultIDs()
        {
            return AvatarDataDefaults.GetDefaults().GetAvatarItemDefaultIds();
        }

        public static int[] GetDefaultAlts()
        {
            // One zero entry per outfit part.
            return new int[AvatarOutfitData.partCount];
        }

        /// <summary>
        /// Returns one dye id per item, in the same order as the items. A 0 stands for an item
        /// whose default variant or primary dye is missing.
        /// </summary>
        public static int[] GetDefaultPrimaryDyeIds(int[] items)
        {
            var dyes = new List<int>();
            for (var i = 0; i < items.Length; i++)
            {
                var item = AvatarItemManager.GetItem(items[i]);
                if (item.DefaultVariant == null || item.DefaultVariant.primaryDye == null)
                    dyes.Add(0);
                else
                    dyes.Add(item.DefaultVariant.primaryDye.friendlyId);
            }
            return dyes.ToArray();
        }
        
        /// <summary>
        /// Same as the primary dye lookup, but reads each default variant's team dye.
        /// </summary>
        public static int[] GetDefaultTeamDyeIds(int[] items)
        {
            var dyes = new List<int>();
            for (var i = 0; i < items.Length; i++)
            {
                var item = AvatarItemManager.GetItem(items[i]);
                if (item.DefaultVariant == null || item.DefaultVariant.teamDye == null)
                    dyes.Add(0);
                else
                    dyes.Add(item.DefaultVariant.teamDye.friendlyId);
            }
            return dyes.ToArray();
        }

        public AvatarItemLookupData Clone()
        {
            // MemberwiseClone is shallow: the Variants and AvatarCategories arrays and the
            // ItemData reference stay shared with the original.
            return (AvatarItemLookupData)MemberwiseClone();
        }
    }
}
