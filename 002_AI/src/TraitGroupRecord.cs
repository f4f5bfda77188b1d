/*
 * Describes one trait group, a roleplay set, read from serialized data, and answers which avatar
 * items complete it. Its id links it to set items from AvatarItemManager and to roleplay set data
 * from DataCollectionManager. The categories record drives the checks. RequiredCategories and
 * OptionalCategories match its names against set items and cache the result, and OwnsCompleteSet
 * queries owned items with those cached lists. IsSetComplete and CheckCategory instead test a
 * caller-supplied item list directly against the raw names. The cached lists are built on first
 * read and never rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Daldatec.Catalog;
using Sirenix.Serialization;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Serialization;
using EvviNex;

[Serializable]
public class TraitGroupRecord {
    [OdinSerialize, ReadOnly] public string id;
    [OdinSerialize, ReadOnly] public ContentResponse content;
    [OdinSerialize, ReadOnly] public TraitGroupCategoryRecord categories;
    [OdinSerialize, ReadOnly] public ItemPackageRecord activates;
    [OdinSerialize, ReadOnly] public SimpleCurrencyRecord discount;
    [OdinSerialize, ReadOnly] public TraitMetadata meta;

    /// <summary>
    /// Caches for the category properties, where null means not yet built; JsonIgnore keeps them
    /// out of Json.NET output.
    /// </summary>
    [JsonIgnore] private List<AvatarCategory> requiredCategories;
    [JsonIgnore] private List<AvatarCategory> optionalCategories;
    [JsonIgnore] public string Label => content.en.title;

    /// <summary>
    /// The null-conditional chain yields null when the DataCollectionManager instance or its
    /// RoleplaySetData is missing; otherwise the item is looked up by id on every read.
    /// </summary>
    [JsonIgnore] public RoleplaySetData RoleplaySetData => SingleMonoBehaviour<DataCollectionManager>.instance?.RoleplaySetData?.GetRoleplaySetDataItem(id);

    /// <summary>
    /// Falls back to RoleplaySetType.None when no roleplay set data is found; RoleplaySetData is
    /// read twice here, so the lookup runs twice on a hit.
    /// </summary>
    [JsonIgnore] public RoleplaySetType RoleplaySetType => RoleplaySetData != null ? RoleplaySetData.RoleplaySetType : RoleplaySetType.None;

    [JsonIgnore]
    public List<AvatarCategory> RequiredCategories {
        get {
            // Once built, the list is returned as is, so later changes to set items or categories
            // are not picked up.
            if(requiredCategories != null) return requiredCategories;
            requiredCategories = new List<AvatarCategory>();
            // A null required array gives an empty list, and that empty list is cached too.
            if(categories.required == null) return requiredCategories;
            for (int i = 0; i < SetItems.Count; i++) {
                // Matches the whole category name, ignoring case: a required entry "head" matches
                // an item whose PrimaryCategory prints as "Head". SetItems is fetched again on
                // every access in this loop.
                if (categories.required.Any(c => c.ToLower().Equals(SetItems[i].PrimaryCategory.ToString().ToLower()))) {
                    requiredCategories.Add(SetItems[i].PrimaryCategory);
                }
            }

            // Several set items can share a category, so duplicates are dropped.
            requiredCategories = requiredCategories.Distinct().ToList();
            return requiredCategories;
        }
    }

    [JsonIgnore]
    public List<AvatarCategory> OptionalCategories {
        get {
            if(optionalCategories != null) return optionalCategories;
            optionalCategories = new List<AvatarCategory>();
            // An empty optional array also returns early here, and the empty list stays cached.
            if(categories.optional == null || categories.optional.Length < 1) return optionalCategories;
            for (int i = 0; i < SetItems.Count; i++) {
                if (categories.optional.Any(c => c.ToLower().Equals(SetItems[i].PrimaryCategory.ToString().ToLower()))) {
                    optionalCategories.Add(SetItems[i].PrimaryCategory);
                }
            }

            optionalCategories = optionalCategories.Distinct().ToList();
            return optionalCategories;
        }
    } 

    /// <summary>
    /// Both lists come from AvatarItemManager on every read; nothing is cached here.
    /// </summary>
    public List<AvatarItemLookupData> SetItems => AvatarItemManager.GetRoleplaySetItems(id);
    public List<AvatarItemLookupData> SetItemsAbridged => AvatarItemManager.GetAbridgedRoleplaySetItems(id);

    public List<AvatarItemLookupData> GetSetItemsByCategory (AvatarCategory avatarCategory) {
        // Reads SetItems once, so the manager lookup is not repeated on each pass of the loop.
        List<AvatarItemLookupData> setItems = SetItems;
        List<AvatarItemLookupData> itemsInCategory = new List<AvatarItemLookupData>();

        for (int i = 0; i < setItems.Count; i++) {
            if (setItems[i].PrimaryCategory == avatarCategory) {
                itemsInCategory.Add(setItems[i]);
            }
        }

        return itemsInCategory;
    }

    /// <summary>
    /// Checks to see if all the required categories are satisfied and that at least one optional item is provided.
    /// </summary>
    public bool IsSetComplete(List<AvatarItemLookupData> avatarItems) {
        // A null required array or a null item list means the set cannot be complete.
        if(categories.required == null || avatarItems == null) return false;

        for (int i = 0; i < categories.required.Length; i++) {
            string category = categories.required[i].ToLower();
            // Blank required entries are skipped; any other required category with no matching
            // item fails the whole check.
            if(!category.IsNullOrEmpty() && !CheckCategory(avatarItems, category)) return false;
        }
        // With no optional categories, meeting the required ones is enough.
        if(categories.optional == null || categories.optional.Length < 1) return true;

        for (int i = 0; i < categories.optional.Length; i++) {
            string category = categories.optional[i].ToLower();
            // Example: with optional ["arms","legs"] and items covering only legs, this returns
            // true at "legs"; if no optional entry matches, the loop ends and false is returned.
            if (!category.IsNullOrEmpty() && CheckCategory(avatarItems, category)) return true;
        }

        return false;
    }

    /// <summary>
    /// Substring test: an optional entry matches any category whose lowercased name contains it.
    /// Unlike CheckCategory, the item's group is not checked.
    /// </summary>
    public bool IsItemOptional(AvatarItemLookupData avatarItem) {
        if(categories.optional == null || categories.optional.Length < 1) return false;
        string itemCat = avatarItem.PrimaryCategory.ToString().ToLower();
        if(categories.optional.Any(c => itemCat.Contains(c.ToLower()))) return true;
        return false;
    }
    
    /// <summary>
    /// Expects a lowercased category, as IsSetComplete passes it. An item counts only if its Group
    /// equals this record's id exactly, case included, and its lowercased category name contains
    /// the given text.
    /// </summary>
    public bool CheckCategory(List<AvatarItemLookupData> avatarItems, string category) {
        return avatarItems.Any(item => !item.Group.IsNullOrEmpty() && item.Group.Equals(id) && 
                item.PrimaryCategory.ToString().ToLower().Contains(category));
    }

    /// <summary>
    /// Checks whether the user owns an item of this set in every required category and,
    /// if the set has optional categories, in at least one of them.
    /// </summary>
    public bool OwnsCompleteSet() {
        // Uses the cached category lists, so it reflects the set items as they were on first read.
        List<AvatarCategory> required = RequiredCategories;
        List<AvatarCategory> optional = OptionalCategories;
        
        // Check for required
        for (int i = 0; i < required.Count; i++) {
            AvatarCategory category = required[i];
            // Any required category without an owned set item ends the check with false.
            if (AvatarItemManager.GetOwnedRoleplaySetItemsByCategory(id, category).Count < 1) return false;
        }

        // Check for optional
        for (int i = 0; i < optional.Count; i++) {
            AvatarCategory category = optional[i];
            // The first optional category with an owned item completes the set.
            if (AvatarItemManager.GetOwnedRoleplaySetItemsByCategory(id, category).Count > 0) return true;
        }

        // Reached when there are no optional categories, which counts as complete, or when no
        // optional item is owned, which does not.
        if(optional.Count < 1) return true;

        return false;
    }
}
