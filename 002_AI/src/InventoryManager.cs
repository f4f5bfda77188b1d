/*
 * Keeps the client's gadget and gizmo inventory in static state: record caches, a three-slot
 * gadget loadout and a three-slot gizmo loadout, and small flags shared with the inventory UI. At
 * login the two server routines wait until the matching record cache is filled and the user is
 * activated. They then build a loadout from the server's loadout record, or create one on the
 * server, and write the result into the slot arrays. Edits go through the slot setters, and
 * SaveCurrentLoadouts posts the compacted loadouts back under the loadout ids learned at startup.
 * Lookups by id, friendly id or index read the caches directly, so most of them need the caches
 * assigned first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using EvviNex;
using EvviNex.TRoutines;
using UnityEngine;

/// <summary>
/// Static state and helpers only; all members are static, so every caller shares one inventory.
/// </summary>
public class InventoryManager
{
    public const int PlayerLevelMax = 20;
    public const int GadgetTierMax = 2;
    /// <summary>
    /// Length of both slot arrays, and the cap on how many records are copied into them from the
    /// server or from an array update.
    /// </summary>
    public const int DefaultLoadoutSize = 3;
    private const string GadgetLoadoutsPrefsKey = "GadgetLoadouts";
    private const string GizmoLoadoutsPrefsKey = "GizmoLoadouts";

    [NonSerialized]
    public static GadgetRecord[] GadgetRecordCache = null;
    [NonSerialized]
    public static GizmoRecord[] GizmoRecordCache = null;
    [NonSerialized]
    public static GizmoRecord[] DemoGizmoRecordCache = null;
    [NonSerialized]
    public static List<VoxelMetadata> GizmoBlocksCache = null;
    [NonSerialized]
    public static CurrencyRecord[] CurrencyRecordCache = null;
    [NonSerialized]
    public static List<VoxelMetadata> GizmoStatsBlocksCache = null;
    [NonSerialized]
    public static GadgetRecord[] NonFilteredGadgetRecordCache = null;
    [NonSerialized]
    public static GadgetRecord[] GadgetRecordWithDataItemsCache = null;
    [NonSerialized]
    public static Dictionary<int, string> GadgetRaritiesDictionary = new Dictionary<int, string>();
    [NonSerialized]
    public static Dictionary<int, string> GadgetTiersDictionary = new Dictionary<int, string>();
    [NonSerialized]
    public static Dictionary<string, int> StartingGizmoBlocksDictionary = new Dictionary<string, int>();

    /// <summary>
    /// Stays -1 until a startup routine sets it to 1, to the server's loadout number, or to the
    /// number in a create response; save posts send whatever it holds at the time.
    /// </summary>
    private static int currentGadgetLoadoutId = -1;
    private static int currentGizmoLoadoutId = -1;
    private static int[] GadgetLoadoutIds = null;
    private static int[] GizmoLoadoutIds = null;

    [NonSerialized]
    private static GadgetRecord[] currentGadgetLoadout = new GadgetRecord[DefaultLoadoutSize];
    [NonSerialized]
    private static GizmoRecord[] currentGizmoLoadout = new GizmoRecord[DefaultLoadoutSize];
    [NonSerialized]
    public static bool IsGoingToVendingMachine = false;
    [NonSerialized]
    public static bool IsReturningFromGizmoBuild = false;
    [NonSerialized]
    private static bool? isAllGadgetsUnlockedForAdmins = null;
    [NonSerialized]
    public static Dictionary<int, int> PlayerLevelToShowGadgetTierDictionary = new Dictionary<int, int>();

    private static TRoutine initializeEventsOnStartupTRoutine = TRoutine.Null;
    /// <summary>
    /// Each handle is passed to TRoutineEx.Restart together with a new routine, and the result is
    /// stored back here, so each kind of work goes through a single handle.
    /// </summary>
    private static TRoutine initializeGadgetLoadoutOnStartupTRoutine = TRoutine.Null;
    private static TRoutine initializeGizmoLoadoutOnStartupTRoutine = TRoutine.Null;
    private static TRoutine saveGadgetLoadoutOnStartupTRoutine = TRoutine.Null;
    private static TRoutine saveGizmoLoadoutOnStartupTRoutine = TRoutine.Null;

    /// <summary>
    /// Refreshed from ProgressionDataManager on every read of PlayerCurrentLevel, so a value
    /// written through the setter only lasts until the next read.
    /// </summary>
    private static int playerCurrentLevel = -1;
    [NonSerialized]
    private static int currentGizmoIndex = -1;
    private static List<VoxelMetadata> previousGizmoBlocksCache = null;
    public static bool GadgetsInitialized = false;
    /// <summary>
    /// Rental state: the gadget displaced by RentGadget, the slot it came from, and whether a
    /// rental is active.
    /// </summary>
    private static GadgetRecord cachedGadget = null;
    private static int cachedIndex = -1;
    private static bool isRenting = false;

    public static bool InventoryIsOpen
    {
        // False when no InventoryMenuController window exists; otherwise whether that window is
        // pushed. IsInventoryOpen below returns the same thing.
        get
        {
            if (SingleWindow<InventoryMenuController>.instance == null)
            {
                return false;
            }
            return SingleWindow<InventoryMenuController>.instance.isPushed;
        }
    }

    public static bool IsInventoryOpen
    {
        get
        {
            if (SingleWindow<InventoryMenuController>.instance == null)
            {
                return false;
            }
            return SingleWindow<InventoryMenuController>.instance.isPushed;
        }
    }

    /// <summary>
    /// Each read may seed an empty loadout and returns a new compacted array, so writing into the
    /// result does not change the slots.
    /// </summary>
    public static GadgetRecord[] CurrentGadgetLoadout => GetCurrentGadgetLoadout();

    public static GizmoRecord[] CurrentGizmoLoadout => GetCurrentGizmoLoadout();

    /// <summary>
    /// Builds the visible gadget loadout and, when every slot is empty, seeds slot 0 with cache
    /// entry 1 and slot 1 with cache entry 0. Example: slots [A, null, B] are returned as [A, B],
    /// so positions in the result need not match slot numbers.
    /// </summary>
    private static GadgetRecord[] GetCurrentGadgetLoadout()
    {
        // With no slot array the fallback is returned without being stored, and with an empty
        // cache it is a one-element array holding null.
        if (currentGadgetLoadout == null)
        {
            if (CollectionEx.IsGreaterThan(GadgetRecordCache, 1))
            {
                return new GadgetRecord[] { GadgetRecordCache[1], GadgetRecordCache[0] };
            }
            if (CollectionEx.IsGreaterThanZero(GadgetRecordCache))
            {
                return new GadgetRecord[] { GadgetRecordCache[0] };
            }
            return new GadgetRecord[1];
        }
        if (CollectionEx.AllElementsNull(currentGadgetLoadout))
        {
            if (CollectionEx.IsGreaterThan(GadgetRecordCache, 1))
            {
                currentGadgetLoadout[0] = GadgetRecordCache[1];
                currentGadgetLoadout[1] = GadgetRecordCache[0];
            }
            else if (CollectionEx.IsGreaterThanZero(GadgetRecordCache))
            {
                currentGadgetLoadout[0] = GadgetRecordCache[0];
            }
        }
        // Nulls are dropped here, which is why callers that need real slot positions use
        // UnfilteredGadgetLoadout instead.
        return currentGadgetLoadout.Where(item => item != null).ToArray();
    }

    /// <summary>
    /// Builds the visible gizmo loadout and first fills empty slots from the cache. Records are
    /// compared by id.
    /// </summary>
    private static GizmoRecord[] GetCurrentGizmoLoadout()
    {
        if (currentGizmoLoadout == null)
        {
            if (CollectionEx.IsGreaterThanZero(GizmoRecordCache))
            {
                return new GizmoRecord[] { GizmoRecordCache[0] };
            }
            return new GizmoRecord[1];
        }
        if (CollectionEx.AllElementsNull(currentGizmoLoadout) && CollectionEx.IsGreaterThanZero(GizmoRecordCache))
        {
            currentGizmoLoadout[0] = GizmoRecordCache[0];
        }
        // For each empty slot, every cache record not in any slot is written in turn, so the slot
        // keeps the last one. Example: cache [G1,G2,G3] and slots [G1,null,null]: slot 1 takes G2,
        // then G3; slot 2 then takes G2, giving [G1,G3,G2].
        if (GizmoRecordCache != null)
        {
            for (int slot = 0; slot < currentGizmoLoadout.Length; slot++)
            {
                if (currentGizmoLoadout[slot] != null)
                {
                    continue;
                }
                foreach (GizmoRecord cachedRecord in GizmoRecordCache)
                {
                    bool isInLoadout = false;
                    foreach (GizmoRecord loadoutRecord in currentGizmoLoadout)
                    {
                        if (loadoutRecord != null && loadoutRecord.id == cachedRecord.id)
                        {
                            isInLoadout = true;
                            break;
                        }
                    }
                    if (!isInLoadout)
                    {
                        currentGizmoLoadout[slot] = cachedRecord;
                    }
                }
            }
        }
        return currentGizmoLoadout.Where(item => item != null).ToArray();
    }

    /// <summary>
    /// These return the backing arrays themselves, so writing into them changes the loadout
    /// directly.
    /// </summary>
    public static GadgetRecord[] UnfilteredGadgetLoadout => currentGadgetLoadout;

    public static GizmoRecord[] UnfilteredGizmoLoadout => currentGizmoLoadout;

    public static GizmoRecord CurrentGizmoRecord => GetCurrentGizmoRecord();

    public static int TotalGadgetRecordCount
    {
        get
        {
            if (GadgetRecordCache == null)
            {
                return 0;
            }
            return GadgetRecordCache.Length;
        }
    }

    /// <summary>
    /// Null when no GizmoInspector window instance exists.
    /// </summary>
    public static Sprite DefaultGizmoThumbnail => SingleWindow<GizmoInspector>.instance?.DefaultGizmoThumbnail;

    public static bool IsAllGadgetsUnlockedForAdmins => GetAllGadgetsUnlockedForAdmins();

    /// <summary>
    /// Non-admins always get false, whatever is stored in preferences.
    /// </summary>
    private static bool GetAllGadgetsUnlockedForAdmins()
    {
        if (!LoginManager.isAdmin)
        {
            return false;
        }
        if (!isAllGadgetsUnlockedForAdmins.HasValue)
        {
            isAllGadgetsUnlockedForAdmins = PlayerPrefsX.GetBool("isAllGadgetsUnlockedForAdmins", false);
        }
        return isAllGadgetsUnlockedForAdmins.Value;
    }

    /// <summary>
    /// Updates the in-memory value and the stored preference together; it does not check the admin
    /// flag, which is only applied when reading.
    /// </summary>
    public static void SetAllGadgetsUnlockedForAdmins(bool isUnlocked)
    {
        isAllGadgetsUnlockedForAdmins = isUnlocked;
        PlayerPrefsX.SetBool("isAllGadgetsUnlockedForAdmins", isAllGadgetsUnlockedForAdmins.Value);
    }

    public static int TotalBlockQuantityToUnlock => GetTotalBlockQuantityToUnlock();

    public static int PlayerCurrentLevel
    {
        get
        {
            playerCurrentLevel = ProgressionDataManager.PlayerLevel;
            return playerCurrentLevel;
        }
        set
        {
            playerCurrentLevel = value;
        }
    }

    public static int CurrentGizmoIndex
    {
        get
        {
            return Mathf.Max(0, currentGizmoIndex);
        }
        set
        {
            // Negative values are stored as 0 (setting -3 stores 0), and the index is written to
            // PlayerPrefs right away.
            currentGizmoIndex = Mathf.Max(0, value);
            SaveCurrentGizmoIndex();
        }
    }

    /// <summary>
    /// Counts catalog voxel entries whose unlock level is above 1; it counts entries, not
    /// quantities.
    /// </summary>
    private static int GetTotalBlockQuantityToUnlock()
    {
        if (Daldatec.Catalog.Voxels.Metadata != null && CollectionEx.IsGreaterThanZero(Daldatec.Catalog.Voxels.Metadata))
        {
            return Daldatec.Catalog.Voxels.Metadata.Where(item => item.unlockLevel > 1).ToArray().Length;
        }
        return 0;
    }

    public static void GetCurrentGadgetLoadoutFromServer(InventoryLoadoutRecord[] records)
    {
        // While a rental is active the server loadout is ignored, so the rented slot and the
        // cached original are not overwritten.
        if (isRenting)
        {
            return;
        }
        initializeGadgetLoadoutOnStartupTRoutine = TRoutineEx.Restart(initializeGadgetLoadoutOnStartupTRoutine, GetCurrentGadgetLoadoutFromServerRoutine(records), false);
    }

    /// <summary>
    /// Waits one frame at a time until the gadget cache is non-empty and the user is activated,
    /// then resolves the loadout and writes it into the slots.
    /// </summary>
    public static IEnumerator GetCurrentGadgetLoadoutFromServerRoutine(InventoryLoadoutRecord[] records)
    {
        while (UGen.IsNullOrEmpty(GadgetRecordCache) || !LoginManager.user.isActivated)
        {
            yield return null;
        }
        // The default takes cache entries 1 and 0, so the cache needs at least two records by this
        // point.
        GadgetRecord[] loadout = new GadgetRecord[DefaultLoadoutSize];
        loadout[0] = GadgetRecordCache[1];
        loadout[1] = GadgetRecordCache[0];
        currentGadgetLoadoutId = 1;
        if (CollectionEx.IsGreaterThanZero(GadgetRecordCache) && !UGen.IsNullOrEmpty(records))
        {
            // Takes the first server record that has a positive loadout number and at least one
            // object.
            InventoryLoadoutRecord serverLoadout = CollectionEx.FirstElement(
                records.Where(item => item != null && item.loadout > 0 && !UGen.IsNullOrEmpty(item.objects)),
                null);
            if (serverLoadout != null)
            {
                string[] friendlyIds = serverLoadout.objects;
                // Friendly ids with no matching cache record are dropped, and at most three
                // records are kept. A shorter result only overwrites the leading slots when it is
                // applied at the end.
                GadgetRecord[] serverRecords = friendlyIds?
                    .Select(item => GetGadgetRecordByFriendlyId(item))
                    .Where(item => item != null)
                    .ToArray();
                loadout = serverRecords.Take(DefaultLoadoutSize).ToArray();
                currentGadgetLoadoutId = serverLoadout.loadout;
            }
        }
        // A first record with a loadout number below 1 means the server has no loadout yet, so one
        // is posted. The yield waits for the post, and a successful response replaces both the
        // loadout and its id.
        if (CollectionEx.IsGreaterThanZero(records) && records[0] != null)
        {
            if (records[0].loadout < 1)
            {
                // This reads slots 0 and 1 of the loadout. After the server branch above, the
                // loadout may hold fewer than two records, so only the slots present are sent.
                string[] ids = loadout.Take(2).Where(item => item != null).Select(item => item.friendlyId).ToArray();
                yield return u.Server.PostUpdateGadgetLoadout(currentGadgetLoadoutId, ids, lr =>
                {
                    Debug.LogError("PostCreateGadgetLoadout returned with Success");
                    if (lr != null && lr.loadout != null)
                    {
                        Debug.LogError("PostCreateGadgetLoadout loadout not null");
                        loadout = InventoryGadgetLoadoutData.ConvertToGadgetRecords(lr.loadout);
                        currentGadgetLoadoutId = lr.loadout.loadout;
                    }
                }, error =>
                {
                    Debug.LogError("PostCreateGadgetLoadout returned with Error");
                });
            }
            else
            {
                // The server already has a loadout, so only its number is adopted; the records
                // resolved above are kept.
                currentGadgetLoadoutId = records[0].loadout;
            }
        }
        // Applied even when the post failed, in which case the default or server-resolved records
        // are used.
        UpdateCurrentGadgetLoadout(loadout);
    }

    /// <summary>
    /// Unlike the gadget path, this is not skipped during a rental.
    /// </summary>
    public static void GetCurrentGizmoLoadoutFromServer(InventoryLoadoutRecord[] records)
    {
        initializeGizmoLoadoutOnStartupTRoutine = TRoutineEx.Restart(initializeGizmoLoadoutOnStartupTRoutine, GetCurrentGizmoLoadoutFromServerRoutine(records), false);
    }

    /// <summary>
    /// Same sequence as the gadget routine, but the default holds only cache entry 0, the server
    /// objects are parsed into integer ids, and one id is posted when a loadout is created.
    /// </summary>
    public static IEnumerator GetCurrentGizmoLoadoutFromServerRoutine(InventoryLoadoutRecord[] records)
    {
        while (UGen.IsNullOrEmpty(GizmoRecordCache) || !LoginManager.user.isActivated)
        {
            yield return null;
        }
        GizmoRecord[] loadout = new GizmoRecord[DefaultLoadoutSize];
        loadout[0] = GizmoRecordCache[0];
        currentGizmoLoadoutId = 1;
        if (CollectionEx.IsGreaterThanZero(GizmoRecordCache) && !UGen.IsNullOrEmpty(records))
        {
            InventoryLoadoutRecord serverLoadout = CollectionEx.FirstElement(
                records.Where(item => item != null && item.loadout > 0 && !UGen.IsNullOrEmpty(item.objects)),
                null);
            if (serverLoadout != null)
            {
                int[] ids = GizmoRecord.ConvertStringsToIntIds(serverLoadout.objects);
                GizmoRecord[] serverRecords = ids?
                    .Select(item => GetGizmoRecordById(item))
                    .Where(item => item != null)
                    .ToArray();
                loadout = serverRecords.Take(DefaultLoadoutSize).ToArray();
                currentGizmoLoadoutId = serverLoadout.loadout;
            }
        }
        if (CollectionEx.IsGreaterThanZero(records) && records[0] != null)
        {
            if (records[0].loadout < 1)
            {
                int[] ids = loadout.Take(1).Where(item => item != null).Select(item => item.id).ToArray();
                yield return u.Server.PostUpdateGizmoLoadout(currentGizmoLoadoutId, ids, lr =>
                {
                    Debug.LogError("PostCreateGIzmoLoadout returned with Success");
                    if (lr != null && lr.loadout != null)
                    {
                        Debug.LogError("PostCreateGIzmoLoadout loadout not null");
                        loadout = InventoryGizmoLoadoutData.ConvertToGizmoRecords(lr.loadout);
                        currentGizmoLoadoutId = lr.loadout.loadout;
                    }
                }, error =>
                {
                    Debug.LogError("PostCreateGIzmoLoadout returned with Error");
                });
            }
            else
            {
                currentGizmoLoadoutId = records[0].loadout;
            }
        }
        UpdateCurrentGizmoLoadout(loadout);
    }

    /// <summary>
    /// Writes entries 0..n-1 of the array into the same slots, up to three. Slots past the array's
    /// length keep their contents, and a null entry empties its slot; nothing is posted.
    /// </summary>
    public static void UpdateCurrentGadgetLoadout(GadgetRecord[] newGadgetRecords)
    {
        CollectionEx.For(newGadgetRecords.Take(DefaultLoadoutSize).ToList(), (int index, GadgetRecord item) =>
        {
            UpdateCurrentGadgetLoadout(index, item);
        });
    }

    public static void UpdateCurrentGizmoLoadout(GizmoRecord[] newGizmoRecords)
    {
        // The capped list only bounds the loop. Values are read from the original array at the
        // same indexes, which hold the same records because Take keeps order.
        List<GizmoRecord> records = newGizmoRecords.Take(DefaultLoadoutSize).ToList();
        for (int i = 0; i < records.Count; i++)
        {
            UpdateCurrentGizmoLoadout(i, newGizmoRecords[i]);
        }
    }

    /// <summary>
    /// Ignored for null or when every slot is filled. Otherwise it fills the first empty slot and
    /// posts both loadouts to the server.
    /// </summary>
    public static void UpdateFirstAvailableGizmoLoadoutSlot(GizmoRecord newGizmoRecord)
    {
        if (newGizmoRecord == null)
        {
            return;
        }
        for (int i = 0; i < UnfilteredGizmoLoadout.Length; i++)
        {
            if (UnfilteredGizmoLoadout[i] == null)
            {
                UnfilteredGizmoLoadout[i] = newGizmoRecord;
                SaveCurrentLoadouts();
                return;
            }
        }
    }

    /// <summary>
    /// Writes the slot without posting; an index outside 0..2 throws.
    /// </summary>
    public static void UpdateCurrentGadgetLoadout(int index, GadgetRecord newGadgetRecord)
    {
        currentGadgetLoadout[index] = newGadgetRecord;
    }

    /// <summary>
    /// Silently does nothing when all three slots are filled, and posts nothing.
    /// </summary>
    public static void UpdateCurrentGadgetLoadoutFirstAvailable(GadgetRecord newGadgetRecord)
    {
        for (int i = 0; i < currentGadgetLoadout.Length; i++)
        {
            if (currentGadgetLoadout[i] == null)
            {
                currentGadgetLoadout[i] = newGadgetRecord;
                return;
            }
        }
    }

    public static void UpdateCurrentGizmoLoadout(int index, GizmoRecord newGizmoRecord)
    {
        currentGizmoLoadout[index] = newGizmoRecord;
    }

    public static void SaveCurrentLoadouts()
    {
        SaveCurrentGadgetLoadouts();
        SaveCurrentGizmoLoadouts();
    }

    /// <summary>
    /// The ids come from the compacted loadout, so the gizmo filling step and null removal run
    /// first. They are captured before the routine starts, so later slot edits do not change this
    /// post.
    /// </summary>
    private static void SaveCurrentGadgetLoadouts()
    {
        string[] ids = CurrentGadgetLoadout.Select(item => item.friendlyId).ToArray();
        saveGadgetLoadoutOnStartupTRoutine = TRoutineEx.Restart(saveGadgetLoadoutOnStartupTRoutine, SaveCurrentGadgetLoadoutRoutine(ids), false);
    }

    private static void SaveCurrentGizmoLoadouts()
    {
        int[] ids = CurrentGizmoLoadout.Select(item => item.id).ToArray();
        saveGizmoLoadoutOnStartupTRoutine = TRoutineEx.Restart(saveGizmoLoadoutOnStartupTRoutine, SaveCurrentGizmoLoadoutRoutine(ids), false);
    }

    private static IEnumerator SaveCurrentGadgetLoadoutRoutine(string[] ids)
    {
        yield return u.Server.PostUpdateGadgetLoadout(currentGadgetLoadoutId, ids, response =>
        {
            if (response != null)
            {
                Debug.Log("Gadget Loadout Success");
            }
        }, error =>
        {
            Debug.LogError("Gadget Error: " + error);
        });
    }

    private static IEnumerator SaveCurrentGizmoLoadoutRoutine(int[] ids)
    {
        yield return u.Server.PostUpdateGizmoLoadout(currentGizmoLoadoutId, ids, response =>
        {
            if (response != null)
            {
                Debug.Log("Gizmo Loadout Success");
            }
        }, error =>
        {
            Debug.LogError("Gizmo Error: " + error);
        });
    }

    /// <summary>
    /// Mesh prefabs are taken in loadout order with nulls removed, so the result can be shorter
    /// than the loadout and its positions need not match it.
    /// </summary>
    public static GameObject[] GetGadgetLoadoutsGadgetPrefabs()
    {
        List<GameObject> loadoutObjects = new List<GameObject>();
        CollectionEx.ForEach(CurrentGadgetLoadout, (GadgetRecord item) =>
        {
            loadoutObjects.Add(item.Prefabs.GadgetMeshPrefab);
        });
        loadoutObjects = loadoutObjects.Where(item => item != null).ToList();
        return loadoutObjects.ToArray();
    }

    public static GameObject[] GetGadgetLoadoutsProjectilePrefabs()
    {
        List<GameObject> loadoutObjects = new List<GameObject>();
        CollectionEx.ForEach(CurrentGadgetLoadout, (GadgetRecord item) =>
        {
            loadoutObjects.Add(item.Prefabs.GadgetAmmoPrefab);
        });
        loadoutObjects = loadoutObjects.Where(item => item != null).ToList();
        return loadoutObjects.ToArray();
    }

    /// <summary>
    /// Each tuple pairs the mesh and ammo prefab of one loadout entry in loadout order; either
    /// member may be null.
    /// </summary>
    public static Tuple<GameObject, GameObject>[] GetGadgetLoadoutPrefabs()
    {
        List<Tuple<GameObject, GameObject>> loadoutObjects = new List<Tuple<GameObject, GameObject>>();
        CollectionEx.ForEach(CurrentGadgetLoadout, (GadgetRecord item) =>
        {
            loadoutObjects.Add(new Tuple<GameObject, GameObject>(item.Prefabs.GadgetMeshPrefab, item.Prefabs.GadgetAmmoPrefab));
        });
        loadoutObjects = loadoutObjects.Where(item => item != null).ToList();
        return loadoutObjects.ToArray();
    }

    /// <summary>
    /// Any exception from the lookup, for example one caused by a null cache, is logged and turned
    /// into null.
    /// </summary>
    public static GadgetRecord GetGadgetRecordByFriendlyId(string friendlyId)
    {
        try
        {
            return CollectionEx.FirstElement(GadgetRecordCache.Where(item => item != null && item.friendlyId == friendlyId));
        }
        catch (Exception)
        {
            Debug.LogError("Missing Gadget " + friendlyId);
            return null;
        }
    }

    public static bool AreAnyGadgetsUnowned => GetAreAnyGadgetsUnowned();

    private static bool GetAreAnyGadgetsUnowned()
    {
        return GadgetRecordCache.Any(record => record.IsUnowned);
    }

    /// <summary>
    /// Pushes each record's WeaponId and stats onto the Weapon component of its mesh prefab and the
    /// Bullet of its ammo prefab. Instances spawned later from those prefabs carry these values.
    /// </summary>
    public static void UpdateGadgetRuntimeData()
    {
        foreach (GadgetRecord record in GadgetRecordCache)
        {
            GadgetRecord.GadgetRecordPrefabs prefabs = record.Prefabs;
            WeaponId weaponId = (WeaponId)record;
            GadgetStats stats = record.stats;
            if (prefabs != null)
            {
                GameObject ammoPrefab = prefabs.GadgetAmmoPrefab;
                Weapon weapon = prefabs.GadgetMeshPrefab?.GetComponent<Weapon>();
                if (weapon)
                {
                    weapon.weaponId = weaponId;
                    weapon.SetStats(stats);
                }
                if (ammoPrefab)
                {
                    PhotonView photonView = ammoPrefab.GetComponent<PhotonView>();
                    Bullet bullet = ammoPrefab.GetComponent<Bullet>();
                    if (photonView && bullet)
                    {
                        bullet.weaponId = weaponId;
                        // Photon syncs the projectile unreliably only when the bullet reports that
                        // it synchronizes in flight; otherwise syncing is turned off.
                        photonView.Synchronization = bullet.SynchronizeInFlight() ? ViewSynchronization.Unreliable : ViewSynchronization.Off;
                        bullet.SetStats(stats);
                    }
                }
            }
            else
            {
                Debug.LogError(string.Format("Prefabs missing: {0}", record));
            }
        }
    }

    /// <summary>
    /// Calls the getter only to seed an all-empty loadout, then indexes the raw slots so the index
    /// matches slot positions. Gives null for an empty slot or an index past the end.
    /// </summary>
    public static GadgetRecord GetGadgetRecordByLoadoutIndex(int loadoutIndex)
    {
        GetCurrentGadgetLoadout();
        if (CollectionEx.IsGreaterThan(UnfilteredGadgetLoadout, loadoutIndex))
        {
            return UnfilteredGadgetLoadout[loadoutIndex];
        }
        return null;
    }

    public static Sprite GetGadgetSpriteByFriendlyId(string friendlyId)
    {
        return CollectionEx.FirstElement(GadgetRecordCache.Where(item => item != null && item.friendlyId == friendlyId))?.GadgetSprite;
    }

    public static GameObject GetGadgetMeshByFriendlyId(string friendlyId, bool isUIElement, Transform parent = null)
    {
        return CollectionEx.FirstElement(GadgetRecordCache.Where(item => item != null && item.friendlyId == friendlyId)).GetGadgetMeshInstance(isUIElement, parent);
    }

    public static GameObject GetProjectileMeshByFriendlyId(string friendlyId, bool isUIElement, Transform parent = null)
    {
        return CollectionEx.FirstElement(GadgetRecordCache.Where(item => item != null && item.friendlyId == friendlyId)).GetProjectileMeshInstance(isUIElement, parent);
    }

    public static bool DemoCacheIsReady()
    {
        return DemoGizmoRecordCache != null;
    }

    public static GizmoRecord GetDemoGizmoRecordById(int id)
    {
        return CollectionEx.FirstElement(DemoGizmoRecordCache.Where(item => item != null && item.id == id));
    }

    public static GizmoRecord GetDemoGizmoRecordByName(string name)
    {
        return CollectionEx.FirstElement(DemoGizmoRecordCache.Where(item => item != null && item.GizmoName == name));
    }

    public static GizmoRecord GetDemoGizmoRecordByIndex(int index)
    {
        if (CollectionEx.IsGreaterThan(DemoGizmoRecordCache, index))
        {
            return DemoGizmoRecordCache[index];
        }
        return null;
    }

    /// <summary>
    /// Gives the position of the first record whose id matches, or 0 when none matches. A missing
    /// record therefore looks the same as a match at position 0.
    /// </summary>
    public static int GetDemoGizmoRecordCacheIndex(GizmoRecord gizmoRecord)
    {
        int index = CollectionEx.FirstElement(
            DemoGizmoRecordCache
                .Select((s, i) => new { i, s })
                .Where(t => t.s != null && t.s.id == gizmoRecord.id)
                .Select(t => t.i),
            -1);
        if (index != -1)
        {
            return index;
        }
        return 0;
    }

    /// <summary>
    /// List.Remove matches by Equals rather than by id. The cache is replaced with a new array, and
    /// it stays null if it was null.
    /// </summary>
    public static void RemoveDemoGizmoFromDemoGizmoRecordCache(GizmoRecord gizmoRecord)
    {
        List<GizmoRecord> records = DemoGizmoRecordCache?.ToList();
        records?.Remove(gizmoRecord);
        DemoGizmoRecordCache = records?.ToArray();
    }

    public static GizmoRecord GetGizmoRecordById(int id)
    {
        return CollectionEx.FirstElement(GizmoRecordCache.Where(item => item != null && item.id == id));
    }

    public static GizmoRecord GetGizmoRecordByName(string name)
    {
        return CollectionEx.FirstElement(GizmoRecordCache.Where(item => item != null && item.GizmoName == name));
    }

    public static GizmoRecord GetGizmoRecordByIndex(int index)
    {
        if (CollectionEx.IsGreaterThan(GizmoRecordCache, index))
        {
            return GizmoRecordCache[index];
        }
        return null;
    }

    public static GizmoRecord GetGizmoRecordByLoadoutIndex(int loadoutIndex)
    {
        GetCurrentGizmoLoadout();
        if (CollectionEx.IsGreaterThan(UnfilteredGizmoLoadout, loadoutIndex))
        {
            return UnfilteredGizmoLoadout[loadoutIndex];
        }
        return null;
    }

    public static int GetGizmoRecordCacheIndex(GizmoRecord gizmoRecord)
    {
        int index = CollectionEx.FirstElement(
            GizmoRecordCache
                .Select((s, i) => new { i, s })
                .Where(t => t.s != null && t.s.id == gizmoRecord.id)
                .Select(t => t.i),
            -1);
        if (index != -1)
        {
            return index;
        }
        return 0;
    }

    /// <summary>
    /// Goes through the CurrentGizmoIndex setter, so the index is saved to PlayerPrefs; an unknown
    /// record selects index 0.
    /// </summary>
    public static void UpdateCurrentGizmoIndexFromGizmoRecord(GizmoRecord gizmoRecord)
    {
        CurrentGizmoIndex = GetGizmoRecordCacheIndex(gizmoRecord);
    }

    /// <summary>
    /// Logs and returns null when the cache is missing or too short for the clamped index.
    /// </summary>
    private static GizmoRecord GetCurrentGizmoRecord()
    {
        if (GizmoRecordCache == null || GizmoRecordCache.Length <= CurrentGizmoIndex)
        {
            Debug.LogError("No gizmo record cache data! -- index: " + CurrentGizmoIndex);
            return null;
        }
        return GizmoRecordCache[CurrentGizmoIndex];
    }

    public static int GetNewGizmoId()
    {
        return 0;
    }

    /// <summary>
    /// Increments the per-user counter and saves it before formatting, so every call uses a new
    /// number. Example: ugid 7 and counter 12 give "__gizmo_007_012".
    /// </summary>
    public static string GetNewGizmoName()
    {
        LoginManager.user.meta.GizmoNameIndex++;
        LoginManager.SaveUserMetaData();
        long nameIndex = LoginManager.user.meta.GizmoNameIndex;
        return string.Format("{0}{1:D03}_{2:D03}", "__gizmo_", LoginManager.ugid, nameIndex);
    }

    /// <summary>
    /// Uses a fresh ShortGuid in place of the counter, so no user metadata is changed or saved.
    /// </summary>
    public static string GetNewGizmoNameGuid()
    {
        ShortGuid guid = ShortGuid.NewGuid();
        return string.Format("{0}{1:D03}_{2:D03}", "__gizmo_", LoginManager.ugid, guid);
    }

    /// <summary>
    /// Reading CurrentGizmoLoadout runs the filling step first. The loadout is posted whether or
    /// not the id was found.
    /// </summary>
    public static void RemovedUnusedGizmosFromGizmoLoadouts(int id)
    {
        int index = UGen.FindIndex(CurrentGizmoLoadout.Select(item => item.id).ToArray(), id);
        if (index != -1)
        {
            currentGizmoLoadout[index] = null;
        }
        SaveCurrentGizmoLoadouts();
    }

    public static void RemovedUnusedGizmosFromGizmoLoadouts()
    {
    }

    /// <summary>
    /// The record is removed from the cache before the loadout is cleared. This way the filling
    /// step inside the loadout getter cannot put the removed gizmo back into the freed slot.
    /// </summary>
    public static void RemoveGizmoFromGizmoRecordCache(int id)
    {
        GizmoRecord gizmoRecord = GetGizmoRecordById(id);
        if (gizmoRecord != null)
        {
            RemoveGizmoFromGizmoRecordCache(gizmoRecord);
            RemovedUnusedGizmosFromGizmoLoadouts(id);
        }
    }

    /// <summary>
    /// Only the cache is changed here; loadout slots still holding the record are left as they are.
    /// </summary>
    public static void RemoveGizmoFromGizmoRecordCache(GizmoRecord gizmoRecord)
    {
        List<GizmoRecord> records = GizmoRecordCache?.ToList();
        records?.Remove(gizmoRecord);
        GizmoRecordCache = records?.ToArray();
    }

    /// <summary>
    /// Gives the owned quantity of the first block whose friendly id matches, or 0 when the cache
    /// is null or the lookup gives null.
    /// </summary>
    public static int GetGizmoBlockQty(string friendlyId)
    {
        if (GizmoBlocksCache == null)
        {
            return 0;
        }
        VoxelMetadata block = CollectionEx.FirstElement(GizmoBlocksCache.Where(item => item.FriendlyId.Equals(friendlyId)));
        if (block != null)
        {
            return block.ownedQuantity;
        }
        return 0;
    }

    public static VoxelMetadata GetGizmoBlockByFriendlyId(string friendlyId)
    {
        if (GizmoBlocksCache == null)
        {
            return null;
        }
        return CollectionEx.FirstElement(GizmoBlocksCache.Where(item => item.FriendlyId.Equals(friendlyId)), null);
    }

    /// <summary>
    /// A null list returns early; otherwise the same refresh as the parameterless overload runs.
    /// </summary>
    public static void UpdateGizmoBlocksCache(BlocksResponse.BlockRecord[] blockList)
    {
        if (blockList == null)
        {
            return;
        }
        UpdateGizmoBlocksCache();
    }

    /// <summary>
    /// Updates the stored block preferences first, then forces the inventory window to rebuild both
    /// block views.
    /// </summary>
    public static void UpdateGizmoBlocksCache()
    {
        VoxelMetadata.UpdateGizmoBlocksPrefs();
        UpdateInventory(InventoryType.GizmoBlocks, true);
        UpdateInventory(InventoryType.GizmoStatsBlocks, true);
    }

    /// <summary>
    /// Subscribed to onLevelChanged at startup; it forces an inventory update of type None.
    /// </summary>
    public static void UpdatePlayerLevel(int newPlayerLevel)
    {
        UpdateInventory(InventoryType.None, true);
    }

    /// <summary>
    /// Does nothing when no InventoryMenuController window exists, and then onComplete is not
    /// called either.
    /// </summary>
    public static void UpdateInventory(InventoryType type = InventoryType.UpdateAll, bool forceUpdate = false, Action onComplete = null)
    {
        SingleWindow<InventoryMenuController>.instance?.UpdateInventory(type, forceUpdate, onComplete);
    }

    public static void UpdateGizmosCache()
    {
        UpdateInventory(InventoryType.Gizmos, true);
    }

    /// <summary>
    /// Built only while the dictionary is empty. It uses gadgets whose index within their tier is
    /// 1, keyed by tier; ToDictionary throws if two such gadgets share a tier.
    /// </summary>
    private static void SetupPlayerLevelToShowGadgetTierDictionary()
    {
        if (CollectionEx.IsNullOrEmpty(PlayerLevelToShowGadgetTierDictionary))
        {
            PlayerLevelToShowGadgetTierDictionary = new Dictionary<int, int>();
            PlayerLevelToShowGadgetTierDictionary = GadgetRecordCache
                .Where(item => item != null && GadgetItemData.FriendlyIdToTierAndIndex(item.friendlyId).Second == 1)
                .ToArray()
                .Select(item => new { item.tier, item.LevelToShowAt })
                .ToDictionary(item => item.tier, item => item.LevelToShowAt);
        }
    }

    /// <summary>
    /// Also serves as the error callback with null, which sets the pip price to 1.
    /// </summary>
    public static void UpdateGadgetCrystalPips(SkuResponse response)
    {
        if (response != null && response.skuRecord != null)
        {
            GadgetRecord.GadgetPipPrice = response.skuRecord.DiscountedPrice;
            return;
        }
        GadgetRecord.GadgetPipPrice = 1;
    }

    public static void InitalizeEventsOnStartup()
    {
        // Removing before adding keeps a single subscription even if startup runs more than once.
        ProgressionDataManager.onLevelChanged -= UpdatePlayerLevel;
        ProgressionDataManager.onLevelChanged += UpdatePlayerLevel;
    }

    public static void InitializeGizmosOnStartup()
    {
        // Defaults to 0 when nothing has been saved.
        currentGizmoIndex = PlayerPrefs.GetInt("currentGizmoIndex", 0);
    }

    public static void InitializeGadgetsOnStartup()
    {
        u.Server.GetPipsSku(LoginManager.settingsRecord.gadgetPipPriceSku, UpdateGadgetCrystalPips, error => UpdateGadgetCrystalPips(null));
        // The gadgets are initialized only through this window callback, so without an
        // InventoryMenuController window InitializeGadgets is not reached from here.
        SingleWindow<InventoryMenuController>.instance?.GetPlayersGadgets(InitializeGadgets);
    }

    /// <summary>
    /// Runs after the gadget cache is available: SKU data for each record, the tier dictionary,
    /// then a non-forced gadget view update, and only then the initialized flag.
    /// </summary>
    public static void InitializeGadgets()
    {
        CollectionEx.ForEach(GadgetRecordCache, (GadgetRecord item) =>
        {
            item.InitializeSkuData();
        });
        SetupPlayerLevelToShowGadgetTierDictionary();
        UpdateInventory(InventoryType.Gadgets, false);
        GadgetsInitialized = true;
    }

    public static void SaveCurrentGizmoIndex()
    {
        PlayerPrefs.SetInt("currentGizmoIndex", CurrentGizmoIndex);
    }

    /// <summary>
    /// Uses the equality operator defined between WeaponId and GadgetRecord and returns the first
    /// match; it logs and returns null when none matches.
    /// </summary>
    public static GadgetRecord GetGadgetRecord(WeaponId weaponId)
    {
        foreach (GadgetRecord record in GadgetRecordCache)
        {
            if (weaponId == record)
            {
                return record;
            }
        }
        Debug.LogError(string.Format("Missing Gadget {0} {1} {2}", weaponId.id, weaponId.tier, weaponId.index));
        return null;
    }

    /// <summary>
    /// Scans for the record whose item data matches both tier and index in tier, and falls back to
    /// WeaponId.Default. The log prints the index before the tier.
    /// </summary>
    public static WeaponId WeaponIdFromTierAndIndex(int tier, int indexInTier)
    {
        foreach (GadgetRecord record in GadgetRecordCache)
        {
            GadgetItemData itemData = record.GadgetItemData;
            if (itemData != null && itemData.Tier == tier && itemData.IndexInTier == indexInTier)
            {
                return (WeaponId)itemData;
            }
        }
        Debug.LogError(string.Format("Missing Gadget {0} {1}", indexInTier, tier));
        return WeaponId.Default;
    }

    /// <summary>
    /// Only one rental exists at a time: an active one is undone first. The rental takes the first
    /// empty slot, with nothing cached, or else displaces slot 0 and caches its gadget. Example:
    /// [A,B,null] puts the rental in slot 2; [A,B,C] caches A. Nothing is posted to the server.
    /// </summary>
    public static void RentGadget(GadgetRecord rentalGadget)
    {
        if (isRenting)
        {
            RestoreCachedGadget();
        }
        for (int i = 0; i < currentGadgetLoadout.Length; i++)
        {
            if (currentGadgetLoadout[i] == null)
            {
                cachedGadget = null;
                cachedIndex = i;
                currentGadgetLoadout[i] = rentalGadget;
                isRenting = true;
                return;
            }
        }
        cachedGadget = currentGadgetLoadout[0];
        cachedIndex = 0;
        UpdateCurrentGadgetLoadout(0, rentalGadget);
        isRenting = true;
    }

    /// <summary>
    /// Puts the cached gadget back into its slot; in the empty-slot case that writes null, so the
    /// slot is emptied again.
    /// </summary>
    public static void RestoreCachedGadget()
    {
        if (!isRenting)
        {
            return;
        }
        UpdateCurrentGadgetLoadout(cachedIndex, cachedGadget);
        cachedIndex = -1;
        cachedGadget = null;
        isRenting = false;
    }
}
