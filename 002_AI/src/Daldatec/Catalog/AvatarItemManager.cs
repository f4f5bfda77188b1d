/*
 * Keeps the avatar item catalog for the running game: a serialized dictionary of lookup entries
 * keyed by friendly id, body type data, and roleplay set groups built from a server response.
 * Static accessors resolve integer or string ids to lookup entries and, on demand, load the full
 * item data either from the serialized item array or from asset bundles, linking each loaded item
 * and its lookup entry to one another. On Start a coroutine waits for login and requests traits
 * from the server. HandleTraitsResponse then rebuilds the groups and applies trait and variant
 * values to existing lookups, after which the catalog and salon display are refreshed. Bundles
 * used for loading are collected in a static list so the unload methods can release them, and
 * unloading item data also empties the lookup dictionary.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using static EvviNex.CollectionEx;
using EvviNex.TRoutines;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

namespace Daldatec.Catalog
{
    public class AvatarItemManager : SerializedSingleMonoBehaviour<AvatarItemManager>, ISupportsPrefabSerialization, IAssetBundleParser<AvatarItemData>
    {
        /// <summary>
        /// Static, so it is shared and outlives instances; each bundle a loader fetches is added
        /// here so UnloadBundleData or UnloadBundleDataRoutine can release it, after which the list
        /// is cleared.
        /// </summary>
        private static List<AssetBundle> loadedBundles = new List<AssetBundle>();
        /// <summary>
        /// Set to true only at the end of GetRecords, after the server traits were applied and the
        /// catalog and salon display were refreshed.
        /// </summary>
        [HideInInspector] public bool IsInitialized;

#region AvatarItemData
        /// <summary>
        /// Exposes the serialized array itself, not a copy.
        /// </summary>
        public AvatarItemData[] AvatarItemDataForScreenshots  => avatarItemData;
        [SerializeField] AvatarItemData[] avatarItemData;
        /// <summary>
        /// Main table keyed by the string friendly id. Entries are read, modified and stored back
        /// under the same key, so a change to a lookup must be written back into this dictionary to
        /// persist.
        /// </summary>
        [OdinSerialize] public Dictionary<string, AvatarItemLookupData> avatarItemDataLookups = new Dictionary<string, AvatarItemLookupData>();
#endregion AvatarItemData

#region BodyTypeData
        /// <summary>
        /// Source for the lazily built body type dictionary; changes made after it is built are not
        /// seen until PopulateBodyTypeDB runs again.
        /// </summary>
        public BodyTypeData[] avatarBodyData;
#endregion BodyTypeData

#region TraitGroup
        /// <summary>
        /// Both group dictionaries are keyed by group id and replaced wholesale by UpdateGroups, so
        /// references taken earlier through RoleplaySetItems keep pointing at the old contents.
        /// </summary>
        private Dictionary<string, TraitGroupRecord> roleplaySets = new Dictionary<string, TraitGroupRecord>();
        private Dictionary<string, List<AvatarItemLookupData>> roleplaySetItems = new Dictionary<string, List<AvatarItemLookupData>>();
        /// <summary>
        /// Builds a new list on each access; its order follows the dictionary's enumeration.
        /// </summary>
        public List<TraitGroupRecord> RoleplaySetList => roleplaySets.Values.ToList();
        public Dictionary<string, List<AvatarItemLookupData>> RoleplaySetItems => roleplaySetItems;
#endregion TraitGroup

        public static bool PlayerOwnsStarterPack => GetPlayerOwnsStarterPack();
        /// <summary>
        /// Reads ownership of one fixed lookup entry; returns false when there is no instance or
        /// the key is absent, for example after UnloadItemData has cleared the dictionary.
        /// </summary>
        private static bool GetPlayerOwnsStarterPack()
        {
            if(AvatarItemManager.instance != null && AvatarItemManager.instance.avatarItemDataLookups.ContainsKey("1118v1")) {
                return(AvatarItemManager.instance.avatarItemDataLookups["1118v1"].IsOwned);
            }
            return false;
        }

        public static void AvatarItemsLog(string message)
        {
        }
// =======================================================================================================
// UnloadAllData
// =======================================================================================================
        public static void UnloadAllData(bool unloadBundleWithItem) {
            // Bundles are released before the item objects are destroyed and the lookup dictionary
            // is cleared.
            UnloadBundleData(unloadBundleWithItem);
            UnloadItemData();
        }
        /// <summary>
        /// Destroys every item object held by a lookup immediately, then removes all lookup
        /// entries, so later id queries return null, default or -1 until the dictionary is filled
        /// again.
        /// </summary>
        public static void UnloadItemData() {
            if(AvatarItemManager.instance == null) {
                return;
            }
            if(AvatarItemManager.instance.avatarItemDataLookups == null) {
                return;
            }
            AvatarItemManager.instance.avatarItemDataLookups.ForEach(item => {
                if(item.Value.ItemData != null) {
                    DestroyImmediate(item.Value.ItemData);
                }
            });
            AvatarItemManager.instance.avatarItemDataLookups.Clear();
        }
        /// <summary>
        /// With true, AssetBundle.Unload also destroys objects loaded from each bundle; with false
        /// those objects stay in memory. UnloadUnusedAssets then frees assets that are no longer
        /// referenced.
        /// </summary>
        public static void UnloadBundleData(bool unloadBundleWithItem) {
            Debug.LogError("AvatarItemManager UnloadAllData: " + unloadBundleWithItem.ToString());
            loadedBundles?.ForEach(bundle => {
                if(bundle != null) {
                    bundle.Unload(unloadBundleWithItem);
                }
            });
            loadedBundles?.Clear();
            Resources.UnloadUnusedAssets();
        }
        /// <summary>
        /// Spreads the unloading over frames by waiting three frames before each bundle. The count
        /// is taken once at the start. If the game starts quitting, it stops at once, leaving the
        /// list uncleared and UnloadUnusedAssets uncalled.
        /// </summary>
        public static IEnumerator UnloadBundleDataRoutine(bool unloadBundleWithItem) {
            Debug.LogError("AvatarItemManager UnloadAllData: " + unloadBundleWithItem.ToString());
            if(loadedBundles.IsGreaterThanZero()) {
                int listLength = loadedBundles.Count;
                for(int i = 0; i < listLength; i++) {
                    if(StatisticsManager.isQuitting) {
                        yield break;
                    }
                    yield return TRoutine.WaitFrames(3);
                    if(StatisticsManager.isQuitting) {
                        yield break;
                    }
                    if(loadedBundles[i] != null) {
                        loadedBundles[i].Unload(unloadBundleWithItem);
                    }
                }
            }
            loadedBundles?.Clear();
            Resources.UnloadUnusedAssets();
        }
// =======================================================================================================
// AvatarItemData - Runtime Loaders
// =======================================================================================================
        private static AvatarItemData LoadAvatarItemDataAtRuntimeWithNoBundles(string friendlyId, bool isCategory = true) {
            if(!instance.avatarItemDataLookups.ContainsKey(friendlyId)) {
                AvatarItemsLog("3) AvatarItemData With No Bundles: " + friendlyId + " is not in Lookup Dictionary! No filename.");
            }
            else {
                string fileName = instance.avatarItemDataLookups[friendlyId].FileName;
                AvatarItemData itemData = instance.avatarItemDataLookups[friendlyId].ItemData;
                if(!instance.avatarItemDataLookups[friendlyId].IsLoaded) {
                    var lookup = instance.avatarItemDataLookups[friendlyId];
                    var bundle = instance?.avatarItemData?.Where(i => i.LookupData.FriendlyIdLookup == friendlyId).FirstElement();
                    if(bundle != null) {
                        itemData = bundle;
                        if(itemData != null) {
                            var newLookup = instance.avatarItemDataLookups[friendlyId];
                            // Item and lookup are linked both ways, and the updated lookup is
                            // stored back under the same key.
                            itemData.LookupData = newLookup;
                            newLookup.ItemData = itemData;
                            instance.avatarItemDataLookups[friendlyId] = newLookup;
                        }
                        if(itemData == null) {
                            AvatarItemsLog("1) AvatarItemData With No Bundles: " + friendlyId + " is not Loaded! Filename: " + fileName);
                        }
                        return itemData;
                    }
                    else {
                        AvatarItemsLog("2) AvatarItemData With No Bundles: " + friendlyId + " bundle is NULL! Filename: " + fileName);
                    }
                }
                else {
                    AvatarItemsLog("0) AvatarItemData With No Bundles: Is Already Loaded: " + friendlyId + ", Filename: " + fileName);
                    return itemData;
                }
            }
            AvatarItemsLog("4) AvatarItemData With No Bundles: " + friendlyId + " is not Loaded!");
            return null;
        }
        /// <summary>
        /// Loads from asset bundles. It first looks among the tracked bundles for one with the
        /// entry's bundle name; if none is there, it takes a bundle from AssetBundleDownloadManager
        /// and tracks it for later unloading. Already loaded entries return their stored item, and
        /// unknown ids return null.
        /// </summary>
        private static AvatarItemData LoadAvatarItemDataAtRuntimeFromBundles(string friendlyId, bool isCategory = true) {
            if(instance.avatarItemDataLookups.ContainsKey(friendlyId)) {
                string fileName = instance.avatarItemDataLookups[friendlyId].FileName;
                AvatarItemData itemData = instance.avatarItemDataLookups[friendlyId].ItemData;
                if(!instance.avatarItemDataLookups[friendlyId].IsLoaded) {
                    var bundleName = instance.avatarItemDataLookups[friendlyId].BundleName;
                    var bundle = loadedBundles.Where(b => b != null && b.name == bundleName).FirstElement();
                    var bundleLoaded = (bundle != null);
                    if(!bundleLoaded) {
                        AvatarItemsLog("1) AvatarItemData AssetBundle: " + friendlyId + "IsReadyToUnloadDefaultAvatarItemsAssetBundle: " + AssetBundleDownloadManager.IsReadyToUnloadDefaultAvatarItemsAssetBundle.ToString());
                        // When the download manager reports the default bundle can be unloaded,
                        // that bundle is released and the avatar items bundle is used; otherwise
                        // the default bundle is used.
                        if(AssetBundleDownloadManager.IsReadyToUnloadDefaultAvatarItemsAssetBundle) {
                            AssetBundleDownloadManager.instance.UnloadDefaultAvatarItemsAssetBundleFromMemory();
                            bundle = AssetBundleDownloadManager.instance.AvatarItemsAssetBundle;
                        }
                        else {
                            bundle = AssetBundleDownloadManager.instance.DefaultAvatarItemsAssetBundle;
                        }
                    }
                    if(bundle != null) {
                        if(!bundleLoaded) {
                            loadedBundles.Add(bundle);
                        }
                        // If the first load gives null, the same load is tried once more, and that
                        // result, possibly still null, is returned.
                        LoadAvatarItemDataFromBundle(out itemData, bundle, fileName, friendlyId);
                        if(itemData == null) {
                            AvatarItemsLog("2) AvatarItemData AssetBundle: " + friendlyId + " is not Loaded! Filename: " + fileName);
                            LoadAvatarItemDataFromBundle(out itemData, bundle, fileName, friendlyId);
                        }
                        return itemData;
                    }
                    else {
                        AvatarItemsLog("3) AvatarItemData AssetBundle: " + friendlyId + ", Bundle is null!");
                    }
                }
                else {
                    return itemData;
                }
            }
            AvatarItemsLog("4) AvatarItemData AssetBundle: " + friendlyId + " is not Loaded!");
            return null;
        }
        private static AvatarItemData LoadAvatarItemDataFromBundle(out AvatarItemData avatarItemData, AssetBundle bundle, string fileName, string friendlyId) {
            // LoadAssetWithSubAssets returns the named asset with its sub-assets of the requested
            // type, and the first is taken, or null if there are none. The id must already be a
            // dictionary key, since the indexer below reads it; both callers check this. The
            // result goes to the out parameter and to the return value.
            avatarItemData = bundle.LoadAssetWithSubAssets<AvatarItemData>(fileName).FirstOrDefault();
            if(avatarItemData != null) {
                var newLookup = instance.avatarItemDataLookups[friendlyId];
                avatarItemData.LookupData = newLookup;
                newLookup.ItemData = avatarItemData;
                instance.avatarItemDataLookups[friendlyId] = newLookup;
            }
            return avatarItemData;
        }
        public static AvatarItemData LoadAvatarItemData(string friendlyId, bool isCategory = true) {
            // Chooses the loader by whether the download manager uses avatar bundles; both routes
            // return null for unknown ids.
            if(AssetBundleDownloadManager.IsUsingAvatarBundles) {
                return LoadAvatarItemDataAtRuntimeFromBundles(friendlyId, isCategory);
            }
            return LoadAvatarItemDataAtRuntimeWithNoBundles(friendlyId, isCategory);
        }
// =======================================================================================================
// BodyTypeData - Runtime Loaders
// =======================================================================================================
        private static Dictionary<int, BodyTypeData> m_bodyTypeDB = null;
        /// <summary>
        /// Built lazily on first access by PopulateBodyTypeDB from the instance's avatarBodyData.
        /// </summary>
        private static Dictionary<int, BodyTypeData> BodyTypeDB
        {
            get {
                if(m_bodyTypeDB == null) {
                    PopulateBodyTypeDB();
                }
                return m_bodyTypeDB;
            }
        }
        /// <summary>
        /// Null when no instance exists; otherwise one element per lookup entry, holding that
        /// entry's ItemData as currently set.
        /// </summary>
        public static List<AvatarItemData> avatarItems => AvatarItemManager.instance?.avatarItemDataLookups.Values.Select(a => a.ItemData).ToList();
        /// <summary>
        /// Resolves each lookup through its integer FriendlyId, loading item data as needed; the
        /// output has one element per input, null where nothing could be found or loaded.
        /// </summary>
        public static AvatarItemData[] GetDataFromLookups(AvatarItemLookupData[] lookups) {
            var list = new List<AvatarItemData>();
            for(int index = 0; index < lookups.Length; index++) {
                list.Add(GetItemWithMeshData(lookups[index].FriendlyId));
            }
            return list.ToArray();
        }
        public static List<BodyTypeData> bodyTypes => BodyTypeDB.Values.ToList();
        /// <summary>
        /// A null id array yields an empty array. Ids with no entry give a default lookup at their
        /// position, so the output stays aligned with the input: for two ids where only the second
        /// exists, the result is a default value followed by that entry.
        /// </summary>
        public static AvatarItemLookupData[] GetItems(int[] ids) {
            var list = new List<AvatarItemLookupData>();
            if(ids == null) {
                return list.ToArray();
            }
            for(int i = 0; i < ids.Length; i++) {
                list.Add(GetItem(ids[i]));
            }
            return list.ToArray();
        }
        public static List<AvatarItemLookupData> GetItemsAsList(int[] ids) {
            var list = new List<AvatarItemLookupData>();
            if(ids == null) {
                return list;
            }
            for(int i = 0; i < ids.Length; i++) {
                list.Add(GetItem(ids[i]));
            }
            return list;
        }
        /// <summary>
        /// The integer id is turned into the string key by AvatarItemLookupData.GetFriendlyIdLookup
        /// before the dictionary is searched.
        /// </summary>
        public static AvatarItemLookupData GetItem(int index) {
            return GetItemByVariantId(AvatarItemLookupData.GetFriendlyIdLookup(index));
        }
        public static AvatarItemLookupData GetItemByVariantId(string id) {
            // Returns default for an unknown key instead of throwing.
            if(!instance.avatarItemDataLookups.ContainsKey(id)) {
                return default;
            }
            return instance.avatarItemDataLookups[id];
        }
        /// <summary>
        /// Loads item data for each id in order; null input yields an empty array, and ids that
        /// fail give null at their position.
        /// </summary>
        public static AvatarItemData[] GetItemsWithMeshData(int[] ids) {
            var list = new List<AvatarItemData>();
            if(ids == null) {
                return list.ToArray();
            }
            for(int i = 0; i < ids.Length; i++) {
                list.Add(GetItemWithMeshData(ids[i]));
            }
            return list.ToArray();
        }
        public static AvatarItemData GetItemWithMeshData(int index) {
            return GetItemByVariantIdWithMeshData(AvatarItemLookupData.GetFriendlyIdLookup(index));
        }
        /// <summary>
        /// Unknown keys give null, and a loaded entry returns its stored item without touching
        /// bundles; anything else goes through LoadAvatarItemData.
        /// </summary>
        public static AvatarItemData GetItemByVariantIdWithMeshData(string id) {
            if(!instance.avatarItemDataLookups.ContainsKey(id)) {
                return null;
            }
            if(instance.avatarItemDataLookups[id].IsLoaded) {
                return instance.avatarItemDataLookups[id].ItemData;
            }
            return LoadAvatarItemData(id);
        }
        /// <summary>
        /// Unlike GetItems, a null input returns null rather than an empty collection; unknown ids
        /// still give default entries.
        /// </summary>
        public static List<AvatarItemLookupData> GetItemsByVariantId(string[] ids) {
            if(ids == null) {
                return null;
            }
            var list = new List<AvatarItemLookupData>();
            foreach(string friendlyId in ids) {
                list.Add(GetItemByVariantId(friendlyId));
            }
            return list;
        }
        /// <summary>
        /// If the requested id gives no item, the default id for the doll part from
        /// AvatarItemLookupData.GetDefaultID is tried; that second lookup can itself return null.
        /// </summary>
        public static AvatarItemData GetItemOrDefaultWithMeshData(DollParts dollPart, int index) {
            AvatarItemData item = GetItemWithMeshData(index);
            if(item != null) {
                return item;
            }
            Debug.LogWarning("Couldn't find key '" + index + "' in avatar part DB! Loading default item.");
            return GetItemWithMeshData(AvatarItemLookupData.GetDefaultID(dollPart));
        }
// =======================================================================================================
// roleplaySetItems - Runtime Loaders
// =======================================================================================================
        public static List<AvatarItemLookupData> GetRoleplaySetItems(string groupId) {
            if(!instance.roleplaySetItems.ContainsKey(groupId)) {
                return new List<AvatarItemLookupData>();
            }
            return instance.roleplaySetItems[groupId];
        }
        public static List<AvatarItemLookupData> GetAbridgedRoleplaySetItems(string groupId) {
            if(!instance.roleplaySetItems.ContainsKey(groupId)) {
                return new List<AvatarItemLookupData>();
            }
            // Keeps one item per primary category, the first in list order: a group holding hat A,
            // hat B and shirt C returns hat A and shirt C.
            return instance.roleplaySetItems[groupId].GroupBy(x => x.PrimaryCategory)
                .Select(y => y.First()).ToList();
        }
        public static List<AvatarItemLookupData> GetRoleplaySetItemsByCategory(string groupId, AvatarCategory avatarCategory) {
            if(!instance.roleplaySetItems.ContainsKey(groupId)) {
                return new List<AvatarItemLookupData>();
            }
            List<AvatarItemLookupData> list = instance.roleplaySetItems[groupId];
            List<AvatarItemLookupData> newList = new List<AvatarItemLookupData>();
            for(int i = 0; i < list.Count; i++) {
                if(list[i].PrimaryCategory == avatarCategory) {
                    newList.Add(list[i]);
                }
            }
            return(newList);
        }
        /// <summary>
        /// Filters like GetRoleplaySetItemsByCategory but also drops items whose lookup is not
        /// owned.
        /// </summary>
        public static List<AvatarItemLookupData> GetOwnedRoleplaySetItemsByCategory(string groupId, AvatarCategory avatarCategory) {
            if(!instance.roleplaySetItems.ContainsKey(groupId)) {
                return new List<AvatarItemLookupData>();
            }
            List<AvatarItemLookupData> list = instance.roleplaySetItems[groupId];
            List<AvatarItemLookupData> newList = new List<AvatarItemLookupData>();
            for(int i = 0; i < list.Count; i++) {
                if(list[i].PrimaryCategory == avatarCategory) {
                    if(list[i].IsOwned) {
                        newList.Add(list[i]);
                    }
                }
            }
            return(newList);
        }
// =======================================================================================================
// BodyTypeData - Runtime Loaders
// =======================================================================================================
        public static BodyTypeData GetBodyType(int index) {
            // Unknown body type ids log a warning and return null.
            if(BodyTypeDB.ContainsKey(index)) {
                return BodyTypeDB[index];
            }
            Debug.LogWarning("Couldn't find key '" + index + "' in body type DB!");
            return null;
        }
// =======================================================================================================
// LookupData - Runtime Information
// =======================================================================================================
        public static int GetTraitIdByVariantId(string friendlyId) {
            if(!instance.avatarItemDataLookups.ContainsKey(friendlyId)) {
                return -1;
            }
            return instance.avatarItemDataLookups[friendlyId].FriendlyId;
        }
        /// <summary>
        /// Unknown ids count as not admin.
        /// </summary>
        public static bool IsVariantAdmin(string id) {
            if(!instance.avatarItemDataLookups.ContainsKey(id)) {
                return false;
            }
            return instance.avatarItemDataLookups[id].IsAdmin;
        }
// =======================================================================================================
// BodyTypeData - Database
// =======================================================================================================
        public static void PopulateBodyTypeDB() {
            // Rebuilds the dictionary from scratch on each call. m_bodyTypeDB is assigned before
            // the loop so the BodyTypeDB reads inside find it non-null and do not start another
            // population. A repeated id keeps the later entry: ids 1, 2, 1 leave two entries, with
            // the second 1 replacing the first.
            m_bodyTypeDB = new Dictionary<int, BodyTypeData>();
            foreach(BodyTypeData typeData in SerializedSingleMonoBehaviour<AvatarItemManager>.instance.avatarBodyData) {
                if(BodyTypeDB.ContainsKey(typeData.id)) {
                    Debug.LogWarning("Duplicate body type id found in Resources/BodyTypes. id=" + typeData.id + ", name=" + typeData.name + ". Overwriting existing type (name=" + BodyTypeDB[typeData.id] + ")");
                    BodyTypeDB[typeData.id] = typeData;
                    continue;
                }
                BodyTypeDB.Add(typeData.id, typeData);
            }
        }
// =======================================================================================================
// TraitGroup - Runtime Validation
// =======================================================================================================
        public static TraitGroupRecord FindCompleteSet(List<AvatarItemLookupData> avatarItemList) {
            // Returns the first group, in RoleplaySetList order, whose IsSetComplete accepts the
            // given items, or null if none does.
            List<TraitGroupRecord> setList = AvatarItemManager.instance.RoleplaySetList;
            for(int i = 0; i < setList.Count; i++) {
                TraitGroupRecord set = setList[i];
                bool isThisOurSet = set.IsSetComplete(avatarItemList);
                if(isThisOurSet) {
                    return set;
                }
            }
            return null;
        }
// =======================================================================================================
// TraitGroup - Runtime Validation & Information
// =======================================================================================================
        public static TraitGroupRecord GetTraitGroupForAvatarItem(AvatarItemLookupData avatarItem) {
            // Matches the item's integer FriendlyId against each group's SetItems and returns the
            // first group that contains it, or null.
            var setList = AvatarItemManager.instance.RoleplaySetList;
            for(int i = 0; i < setList.Count; i++) {
                if(setList[i].SetItems.Any(f => f.FriendlyId.Equals(avatarItem.FriendlyId))) {
                    return setList[i];
                }
            }
            return null;
        }
      
        public static TraitGroupRecord GetTraitGroupRecord(string groupId) {
            if(!AvatarItemManager.instance.roleplaySets.ContainsKey(groupId)) {
                return null;
            }
            return AvatarItemManager.instance.roleplaySets[groupId];
        }
        public bool OwnsCompleteSet(string groupId) {
            // Unknown group ids give false; otherwise the group record decides.
            TraitGroupRecord group = GetTraitGroupRecord(groupId);
            if(group == null) {
                return false;
            }
            return group.OwnsCompleteSet();
        }
// =======================================================================================================
// TraitGroup - HandleTraitsResponse
// =======================================================================================================
        private void UpdateGroups(TraitGroupRecord[] groupList) {
            // Replaces both group dictionaries, so items from an earlier response are dropped.
            // Each new group gets an empty item list for UpdateTraits to fill. A repeated group id
            // replaces the record but keeps the list already created for it.
            roleplaySets = new Dictionary<string, TraitGroupRecord>();
            roleplaySetItems = new Dictionary<string, List<AvatarItemLookupData>>();
            for(int i = 0; i < groupList.Length; i++) {
                TraitGroupRecord group = groupList[i];
                if(roleplaySets.ContainsKey(group.id)) {
                    Debug.LogError("Duplicate trait group id found; replacing.");
                    roleplaySets[group.id] = group;
                }
                else {
                    roleplaySets.Add(group.id, group);
                    roleplaySetItems.Add(group.id, new List<AvatarItemLookupData>());
                }
            }
        }
        private void UpdateTraits(TraitRecord[] traitList) {
            // Applies server trait values to matching lookup entries, and traits without a local
            // entry are logged and skipped. Unlock and grant levels of zero or less become 999, so
            // ff_unlock 0 gives 999 and ff_unlock 4 gives 4. A missing group becomes the empty
            // string. The modified lookup is stored back, and a loaded item gets the same updated
            // lookup.
            for(int i = 0; i < traitList.Length; i++) {
                TraitRecord trait = traitList[i];
                string friendlyId = AvatarItemLookupData.GetFriendlyIdLookup(trait.id);

                if(!avatarItemDataLookups.ContainsKey(friendlyId)) {
                    Debug.LogError("Trait data on server has no local data! <" + trait.id + ">");
                    continue;
                }
                AvatarItemLookupData avatarItemLookupData = avatarItemDataLookups[friendlyId];
                avatarItemLookupData.Group = trait.group.IsNullOrEmpty() ? "" : trait.group;
                avatarItemLookupData.UnlockLevel = trait.ff_unlock > 0 ? trait.ff_unlock : 999;
                avatarItemLookupData.GrantLevel = trait.ff_grant > 0 ? trait.ff_grant : 999;
                avatarItemLookupData.SortOrder = trait.meta.sort_order;
                avatarItemDataLookups[friendlyId] = avatarItemLookupData;
                if(avatarItemDataLookups[friendlyId].IsLoaded) {
                    avatarItemDataLookups[friendlyId].ItemData.LookupData = avatarItemLookupData;
                }
                // Build group-item lists
                if(!avatarItemLookupData.Group.IsNullOrEmpty()) {
                    if(!roleplaySetItems.ContainsKey(avatarItemLookupData.Group)) {
                        Debug.LogError("No group data for group with id <" + avatarItemLookupData.Group + ">");
                        continue;
                    }
                    roleplaySetItems[avatarItemLookupData.Group].Add(avatarItemLookupData);
                }
            }
        }
        private void UpdateVariants(VariantRecord[] variantList) {
            // Variants are keyed directly by their string id. A positive unlock level overrides
            // the one set by UpdateTraits; otherwise the earlier value stays. The grant level is
            // always replaced, with 999 when the value is zero or less, and the sort order is
            // replaced too.
            for(int i = 0; i < variantList.Length; i++) {
                VariantRecord variant = variantList[i];

                if(!avatarItemDataLookups.ContainsKey(variant.id)) {
                    Debug.LogWarning("Variant data on server has no local data! <" + variant.id + ">");
                    continue;
                }
                AvatarItemLookupData avatarItemLookupData = avatarItemDataLookups[variant.id];
                if(variant.ff_unlock > 0) {
                    avatarItemLookupData.UnlockLevel = variant.ff_unlock;
                }
                avatarItemLookupData.GrantLevel = variant.ff_grant > 0 ? variant.ff_grant : 999;
                avatarItemLookupData.SortOrder = variant.meta.sort_order;
                avatarItemDataLookups[variant.id] = avatarItemLookupData;
                if(avatarItemDataLookups[variant.id].IsLoaded) {
                    avatarItemDataLookups[variant.id].ItemData.LookupData = avatarItemLookupData;
                }
            }
        }
        private void HandleTraitsResponse(TraitsResponse response) {
            // Order matters: groups must exist before traits add items to them, and variants run
            // last so that, for an entry with the same key, their values override those the traits
            // set.
            UpdateGroups(response.groups);
            UpdateTraits(response.traits);
            UpdateVariants(response.variants);
        }
// =======================================================================================================
// GetRecords
// =======================================================================================================
        private IEnumerator GetRecords() {
            // Waits until login and scene loading finish and the player is loaded, then waits on
            // the GetTraits request, whose response is applied through HandleTraitsResponse. It
            // then polls each frame until the catalog manager is initialized and a salon
            // controller exists, refreshes both, and marks this manager initialized.
            yield return new WaitUntil(() => LoginManager.isLoggedInAndIsSceneLoaded && LoginManager.playerIsLoaded);
            yield return u.Server.GetTraits(HandleTraitsResponse, null);
            while(!CatalogManager.IsInitialized || SingleMonoBehaviourAuto<SalonController>.instance == null) {
                yield return null;
            }
            SingleMonoBehaviour<CatalogManager>.instance.UpdateAvatarData();
            SingleMonoBehaviourAuto<SalonController>.instance.RefreshCatalogDisplay();
            IsInitialized = true;
        }
// =======================================================================================================
// Start
// =======================================================================================================
        private void Start() {
            // Starts the initialization coroutine when the component starts.
            StartCoroutine(GetRecords());
        }
// =======================================================================================================
// IAssetBundleParser References
// =======================================================================================================
        public AssetBundleType GetAssetBundleType() {
            // Identifies this parser to the asset bundle system as the one for avatar items.
            return AssetBundleType.AvatarItem;
        }
        public void ParseDataFromAssetBundle(AvatarItemData[] assetBundleObjects) {
        }
        public void ParseDataFromAssetBundle(AssetBundle bundle) {
        }
    }
}
