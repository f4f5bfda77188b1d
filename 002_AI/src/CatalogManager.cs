/*
 * Holds the in-memory avatar and dye catalogs and answers filtered, sorted queries about them for
 * the catalog UI. On Awake it starts a coroutine that builds empty per-category and per-tag
 * lookups, loads dye assets and then marks itself initialized. Avatar data is filled only when
 * UpdateAvatarData is called, reading whatever AvatarItemManager holds at that moment. Queries
 * combine the flat lists with the keyed lookups, and the validity filters weigh ownership, level
 * cap, user roles, admin status and SKU pricing. Roleplay set lists are cached per group id after
 * their first build.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EvviNex;
using EvviNex.TRoutines;
using UnityEngine;
using Daldatec.Catalog;

public class CatalogManager : SingleMonoBehaviour<CatalogManager>
{
    #region Catalog Data

    /// <summary>
    /// Flat list of every avatar item kept by the last UpdateAvatarData call; the property hands
    /// out this same list, not a copy.
    /// </summary>
    private List<CatalogItemData> allAvatarData = new List<CatalogItemData>();
    public  List<CatalogItemData> AllAvatarData { get { return allAvatarData; } }

    /// <summary>
    /// Flat dye list rebuilt by UpdateDyeData, exposed by reference like AllAvatarData.
    /// </summary>
    private List<CatalogDyeData> allDyeData = new List<CatalogDyeData>();
    public  List<CatalogDyeData> AllDyeData { get { return allDyeData; } }

    /// <summary>
    /// One inner dictionary per AvatarCategory value, created empty at initialization and keyed by
    /// item id, so a repeated id within a category holds only its latest data.
    /// </summary>
    private Dictionary<AvatarCategory, Dictionary<int, CatalogItemData>> categoryToKeyedAvatarData;
    /// <summary>
    /// Per-tag dye lookup with one bucket for each string in Dye.tags; dyes carrying other tags are
    /// not indexed under those tags.
    /// </summary>
    private Dictionary<string, Dictionary<int, CatalogDyeData>> tagToKeyedDyeData;
    /// <summary>
    /// Id-to-dye map filled by UpdateDyeData; it is created after the tag lookup and before the
    /// first update.
    /// </summary>
    private Dictionary<int, CatalogDyeData> idToDyeData;

    /// <summary>
    /// Per-group item lists built by GetRoleplaySetItemsSorted; this class only adds entries and
    /// never removes them.
    /// </summary>
    private Dictionary<string, List<CatalogItemData>> roleplaySetItems = new Dictionary<string, List<CatalogItemData>>();

    #endregion

    [HideInInspector] private bool isInitialized;
    /// <summary>
    /// False both before the Initialize coroutine finishes and when no instance exists, so callers
    /// can poll it without a null check.
    /// </summary>
    public static bool IsInitialized { get { return SingleMonoBehaviour<CatalogManager>.instance != null && SingleMonoBehaviour<CatalogManager>.instance.isInitialized; } }

    void Start()
    {
        SalonController salonController = SingleMonoBehaviourAuto<SalonController>.instance;
        // Casting to object makes this a plain reference check, bypassing Unity's overloaded null
        // test for destroyed objects.
        if ((object)salonController != null)
        {
            salonController.RefreshCatalogDisplay();
        }
    }

    protected override void Awake()
    {
        base.Awake();
        // Initialization runs as a coroutine, so the lookups are not ready during Awake itself;
        // check IsInitialized before querying.
        TRoutine.Start(Initialize(), true);
    }

    IEnumerator Initialize()
    {
        // Using a yield just to body our thread a bit so it doesn't choke from all the upcoming initialization.
        yield return null;

        // Both lookups must exist before UpdateDyeData runs, since it indexes into them; avatar
        // data is not loaded here.
        InitializeAvatarDataDictionary();
        InitializeDyeDataDictionary();
        idToDyeData = new Dictionary<int, CatalogDyeData>();

        // isInitialized is set only after the dye data is in place, so it says nothing about
        // whether avatar data has been loaded.
        UpdateDyeData(SendDyeDataRequest());
        isInitialized = true;
    }

    public void UpdateAvatarData()
    {
        UpdateAvatarData(SendAvatarDataRequest());
    }

    #region Initialization

    void InitializeAvatarDataDictionary()
    {
        categoryToKeyedAvatarData = new Dictionary<AvatarCategory, Dictionary<int, CatalogItemData>>();
        // Enum.GetValues yields every defined category, so a later lookup by any defined category
        // finds a dictionary.
        AvatarCategory[] avatarCategories = (AvatarCategory[])Enum.GetValues(typeof(AvatarCategory));
        if (avatarCategories != null)
        {
            avatarCategories.ForEach(v => categoryToKeyedAvatarData.Add(v, new Dictionary<int, CatalogItemData>()));
        }
    }

    void InitializeDyeDataDictionary()
    {
        tagToKeyedDyeData = new Dictionary<string, Dictionary<int, CatalogDyeData>>();
        // Only tags listed in Dye.tags get a bucket; UpdateDyeData skips any other tag without
        // error.
        foreach (string tag in Dye.tags)
        {
            tagToKeyedDyeData.Add(tag, new Dictionary<int, CatalogDyeData>());
        }
    }

    #endregion

    bool IsOwned(int id)
    {
        return SingleMonoBehaviour<MarketplaceController>.instance.IsVariantOwned(id);
    }

    /// <summary>
    /// True only when the item is not owned, has an entry in the SKU map and that SKU has no
    /// digital price; an id without a SKU counts as not limited.
    /// </summary>
    public bool IsPackLimited(int id)
    {
        if (IsOwned(id) || !SkuData.AvatarFriendlyIdToSku.ContainsKey(id))
        {
            return false;
        }

        return !SkuData.AvatarFriendlyIdToSku[id].HasDigitalPrice;
    }

    public CatalogItemData? GetValidAvatarItem(string friendlyId)
    {
        List<CatalogItemData> itemsCopy = new List<CatalogItemData>(AllAvatarData);
        // The variant id is mapped to a trait id and matched against the catalog item id; casting
        // each item to its nullable form lets FirstOrDefault yield null instead of a default item.
        int traitId = AvatarItemManager.GetTraitIdByVariantId(friendlyId);

        // Returns null if no item has the trait id.
        return itemsCopy.Cast<CatalogItemData?>().FirstOrDefault(item => item.Value.id == traitId);
    }

    /// <summary>
    /// Owned items always pass. Otherwise an item passes when its unlock level is within
    /// Config.levelCap or the user is admin, HasRole accepts its roles, and it is not pack limited
    /// or the user is admin. Example: unowned, unlockLevel 5, cap 10, role accepted, SKU with a
    /// digital price gives included; the same item at unlockLevel 12 for a non-admin is dropped.
    /// </summary>
    public List<CatalogItemData> GetAllValidAvatarItems()
    {
        var allAvatarItemData = GetAllAvatarDataSorted();
        var validItemData = new List<CatalogItemData>();

        for (int i = 0; i < allAvatarItemData.Count; i++)
        {
            CatalogItemData item = allAvatarItemData[i];

            if (item.IsOwned)
            {
                validItemData.Add(item);
                continue;
            }

            // Admins skip the level cap and pack limit but still go through the role check.
            if (LoginManager.isAdmin || item.unlockLevel <= Config.levelCap)
            {
                if (!SingleMonoBehaviourAuto<LoginManager>.instance.HasRole(item.userRoles))
                {
                continue;
                }

                if (LoginManager.isAdmin || !IsPackLimited(item.id) || item.IsOwned)
                {
                    validItemData.Add(item);
                }
            }
        }

        return validItemData;
    }

    /// <summary>
    /// Applies the same rules as GetAllValidAvatarItems to one category's sorted list, so the
    /// result keeps that category's sort order.
    /// </summary>
    public List<CatalogItemData> GetValidAvatarItems(AvatarCategory category)
    {
        List<CatalogItemData> categoryItems = SingleMonoBehaviour<CatalogManager>.instance.GetAvatarDataByCategory(category);
        List<CatalogItemData> validItemData = new List<CatalogItemData>();

        for (int i = 0; i < categoryItems.Count; i++)
        {
            CatalogItemData item = categoryItems[i];

            if (item.IsOwned)
            {
                validItemData.Add(item);
                continue;
            }

            if (LoginManager.isAdmin || item.unlockLevel <= Config.levelCap)
            {
                if (!SingleMonoBehaviourAuto<LoginManager>.instance.HasRole(item.userRoles))
                {
                continue;
                }

                if (LoginManager.isAdmin || !IsPackLimited(item.id) || item.IsOwned)
                {
                    validItemData.Add(item);
                }
            }
        }

        return validItemData;
    }

    /// <summary>
    /// Returns null for a category with no lookup. For HatFF with at least one item, the entry with
    /// id 900 from the flat list is appended before sorting, so it lands wherever the sort keys
    /// place it.
    /// </summary>
    public List<CatalogItemData> GetAvatarDataByCategory(AvatarCategory category)
    {
        if (!categoryToKeyedAvatarData.ContainsKey(category))
        {
            return null;
        }

        // ToList copies the dictionary values, so appending the extra entry below leaves the
        // lookup unchanged.
        List<CatalogItemData> data = categoryToKeyedAvatarData[category].Values.ToList();

        if (data.Count > 0 && category == AvatarCategory.HatFF)
        {
            CatalogItemData scarf = allAvatarData.Find(x => x.id == 900);
            data.Add(scarf);
        }

        // Sort item as we gather them so the catalog display is sorted
        return data.OrderBy(x => x.adminStatusForSorting)
            .ThenBy(x => x.emptyStatusForSorting)
            .ThenBy(x => x.newStatusForSorting)
            .ThenBy(x => x.ownedStatusForSorting)
            .ThenBy(x => x.unlockLevelForSorting)
            .ThenBy(x => x.crystalPrice)
            .ThenBy(x => x.creditPrice)
            .ThenBy(x => x.id)
            .ToList();
    }

    /// <summary>
    /// Uses fewer sort keys than the per-category query (no admin, empty or new status), so the two
    /// orders can differ for the same items.
    /// </summary>
    public List<CatalogItemData> GetAllAvatarDataSorted()
    {
        List<CatalogItemData> itemDataCopy = new List<CatalogItemData>(AllAvatarData);
        // Sort item as we gather them so the catalog display is sorted
        return itemDataCopy.OrderBy(x => x.ownedStatusForSorting)
            .ThenBy(x => x.unlockLevelForSorting)
            .ThenBy(x => x.crystalPrice)
            .ThenBy(x => x.creditPrice)
            .ThenBy(x => x.id)
            .ToList();
    }

    /// <summary>
    /// The first call for a group filters the sorted flat list and caches the result; later calls
    /// return that same list instance, even after UpdateAvatarData, and any change a caller makes
    /// to it changes the cache.
    /// </summary>
    public List<CatalogItemData> GetRoleplaySetItemsSorted(string groupId)
    {
        if (roleplaySetItems.ContainsKey(groupId))
        {
            return roleplaySetItems[groupId];
        }

        List<CatalogItemData> setItemData = new List<CatalogItemData>();
        List<CatalogItemData> allAvatarData = GetAllAvatarDataSorted();

        for (int i = 0; i < allAvatarData.Count; i++)
        {
            if (allAvatarData[i].group.Equals(groupId))
            {
                setItemData.Add(allAvatarData[i]);
            }
        }

        roleplaySetItems.Add(groupId, setItemData);
        return setItemData;
    }

    /// <summary>
    /// Keeps the cached set's sort order while narrowing it to one category.
    /// </summary>
    public List<CatalogItemData> GetRoleplaySetItemsOfCategory(string groupId, AvatarCategory avatarCategory)
    {
        List<CatalogItemData> setItemData = GetRoleplaySetItemsSorted(groupId);
        List<CatalogItemData> filteredItemData = new List<CatalogItemData>();

        for (int i = 0; i < setItemData.Count; i++)
        {
            if (setItemData[i].category == avatarCategory)
            {
                filteredItemData.Add(setItemData[i]);
            }
        }

        return filteredItemData;
    }

    /// <summary>
    /// Concatenates the per-category results in the order of OptionalCategories, so items come
    /// grouped by category rather than sorted as one list.
    /// </summary>
    public List<CatalogItemData> GetAllOptionalRoleplaySetItems(TraitGroupRecord traitGroupRecord)
    {
        string groupId = traitGroupRecord.id;
        List<AvatarCategory> optionalCategories = traitGroupRecord.OptionalCategories;
        List<CatalogItemData> optionslItemData = new List<CatalogItemData>();

        for (int i = 0; i < optionalCategories.Count; i++)
        {
            optionslItemData.AddRange(GetRoleplaySetItemsOfCategory(groupId, optionalCategories[i]));
        }

        return optionslItemData;
    }

    /// <summary>
    /// Null for a tag outside Dye.tags; otherwise a new list sorted by each dye's sort order for
    /// this tag, with ties broken by id.
    /// </summary>
    public List<CatalogDyeData> GetDyeDataByTag(string tag)
    {
        if (!tagToKeyedDyeData.ContainsKey(tag))
        {
            return null;
        }

        return tagToKeyedDyeData[tag].Values.OrderBy(data => data.GetSortOrder(tag)).ThenBy(data => data.id).ToList();
    }

    /// <summary>
    /// Throws KeyNotFoundException for an id that UpdateDyeData has not loaded.
    /// </summary>
    public CatalogDyeData GetDyeDataById(int id)
    {
        return idToDyeData[id];
    }

    #region Dummy Data

    /// <summary>
    /// Adds count entries with consecutive ids from startingId; for example, startingId 10 and
    /// count 3 give ids 10, 11 and 12, each label being the given label followed by its id.
    /// </summary>
    void AddToDummyList(List<Dictionary<string, string>> dummyList, int startingId, string label, string description, string section, string category, int count)
    {
        for (int i = startingId; i < startingId + count; i++)
        {
            dummyList.Add(new Dictionary<string, string>() {
                { "id", i.ToString() },
                { "label", label + i.ToString() },
                { "description", description },
                { "section", section },
                { "category", category }
            });
        }
    }

    /// <summary>
    /// Same id range as the other overload, plus colour fields and a comma-joined tag string: tags
    /// a and b become a,b, and an empty array gives an empty string.
    /// </summary>
    void AddToDummyList(List<Dictionary<string, string>> dummyList, int startingId, string label, string description, int r, int g, int b, float a, string[] tags, int count)
    {
        for (int i = startingId; i < startingId + count; i++)
        {
            dummyList.Add(new Dictionary<string, string>() {
                { "id", i.ToString() },
                { "label", label + i.ToString() },
                { "description", description },
                { "r", r.ToString() },
                { "g", g.ToString() },
                { "b", b.ToString() },
                { "a", a.ToString() }
            });
            string tagString = "";
            for (int j = 0; j < tags.Length; j++)
            {
                string tag = tags[j];
                tagString += tag;
                if (j != tags.Length - 1)
                {
                    tagString += ",";
                }
            }
            // The tag entry is added to the dictionary just appended, after its other fields.
            dummyList[dummyList.Count - 1].Add("tags", tagString);
        }
    }

    #endregion

    #region Server Requests

    /// <summary>
    /// Builds the list locally from the AvatarItemManager lookups, then appends one entry per body
    /// type; body types are added even when no manager instance exists.
    /// </summary>
    List<CatalogItemData> SendAvatarDataRequest()
    {
        List<CatalogItemData> tempList = new List<CatalogItemData>();

        AvatarItemManager itemManager = SerializedSingleMonoBehaviour<AvatarItemManager>.instance;
        if ((object)itemManager != null)
        {
            Dictionary<string, AvatarItemLookupData> itemDataLookups = itemManager.avatarItemDataLookups;
            if (itemDataLookups != null)
            {
                itemDataLookups.ForEach(item => tempList.Add(new CatalogItemData(item.Value)));
            }
        }

        foreach (var bodyType in AvatarItemManager.bodyTypes)
        {
            tempList.Add(new CatalogItemData(bodyType));
        }

        return tempList;
    }

    List<CatalogDyeData> SendDyeDataRequest()
    {
        List<CatalogDyeData> tempList = new List<CatalogDyeData>();

        // Loads every DyeItemData asset under the Resources path Data/DyeItems.
        UnityEngine.Object[] loadedAssets = Resources.LoadAll("Data/DyeItems", typeof(DyeItemData));
        foreach (var asset in loadedAssets)
        {
            DyeItemData item = asset as DyeItemData;

            string[] tags = new string[item.tags.Length];
            for (int i = 0; i < tags.Length; i++)
            {
                tags[i] = item.tags[i].ToString();
            }

            // Colour channels in 0 to 1 are scaled to 0 to 255 and truncated, so 0.5 becomes 127
            // (127.5 cut down); alpha stays a float, and label and description are empty.
            tempList.Add(new CatalogDyeData(item.friendlyId, "", "", (int)(item.color.r * 255), (int)(item.color.g * 255), (int)(item.color.b * 255), item.color.a, tags, item.sortOrder));
        }

        return tempList;
    }

    #endregion

    /// <summary>
    /// Only allAvatarData is reset. The category lookups keep earlier entries, and an existing id
    /// has its value replaced with the new data.
    /// </summary>
    public void UpdateAvatarData(List<CatalogItemData> requestData)
    {
        allAvatarData.Clear();

        for (int i = 0; i < requestData.Count; i++)
        {
            CatalogItemData data = requestData[i];
            // Items whose category has no lookup are dropped from both the lookup and the flat
            // list.
            if (categoryToKeyedAvatarData.ContainsKey(data.category))
            {
                Dictionary<int,CatalogItemData> keyedData = categoryToKeyedAvatarData[data.category];
                if (!keyedData.ContainsKey(data.id))
                {
                    keyedData.Add(data.id, data);
                }
                else
                {
                    keyedData[data.id] = data;
                }

                allAvatarData.Add(data);
            }
        }
    }

    public void UpdateDyeData(List<CatalogDyeData> requestData)
    {
        foreach (CatalogDyeData data in requestData)
        {
            // Dictionary.Add throws on an id already present, including ids loaded by an earlier
            // call.
            idToDyeData.Add(data.id, data);

            foreach (string tag in data.tags)
            {
                // Each dye is indexed under every one of its tags that has a bucket, so one dye
                // can appear in several tag lists.
                if (tagToKeyedDyeData.ContainsKey(tag))
                {
                    Dictionary<int, CatalogDyeData> keyedData = tagToKeyedDyeData[tag];
                    if (!keyedData.ContainsKey(data.id))
                    {
                        keyedData.Add(data.id, data);
                    }
                    else
                    {
                        keyedData[data.id].Equals(data);
                    }
                }
            }

            // This runs once per dye, each time replacing the flat list with all of requestData;
            // an empty request leaves the previous list in place.
            allDyeData.Clear();
            foreach (CatalogDyeData allData in requestData)
            {
                allDyeData.Add(allData);
            }
        }
    }
}
