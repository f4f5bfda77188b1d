/*
 * Runs the voxel building session: it places, removes, rotates, selects and eyedrops blocks from
 * touch or mouse input, and mirrors those edits to every client through Photon RPCs on one
 * singleton instance. Input flows from Update or the Process* entry points into
 * ProcessConstruction, which raycasts, picks a grid cell and calls SpawnConstructionPrefab or
 * Remove. Those go through Cmd* methods that broadcast the Rpc* handlers, and the handlers are
 * what instantiate or destroy the voxels. Static dictionaries hold per-type and per-category
 * counts, per-owner block records and, in build outposts, a placement queue and last-activity
 * times used to cap and expire each player's blocks. A further group of RPCs, most of them guarded
 * to the destruction state, syncs voxel physics, freezing, respawning and destruction across
 * clients.
 */
using System;
using System.Linq;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using Photon.Pun;
using DarkTonic.MasterAudio;
using Photon.Realtime;
using EvviNex.TRoutines;
using EvviNex;
using TMPro;
using Player = Photon.Realtime.Player;
using NewtonVR;


public class ConstructionManager : SingletonPhotonMonoBehaviour<ConstructionManager> {
	
	private const bool showBuildPostDebugStuff = false;
	/// <summary>
	/// Seconds of build or remove inactivity after which CheckExpirations deletes all of an owner's
	/// blocks in a build outpost.
	/// </summary>
	private const float expirationDuration = 600f;
	/// <summary>
	/// Seconds between the expiration sweeps that the master client runs from Update.
	/// </summary>
	private const float expirationRefresh = 60f;
	private const bool alignedToHalfGrid = false;

    internal static int lastVoxelCount;
    public static bool isInRotateMode;
    /// <summary>
    /// Subtracted from voxelIDCounter by GetSpawnedVoxelCount; RecalculateVoxelIdCounter resets it
    /// to 0 in build outposts.
    /// </summary>
    public static long voxelIDCounterAtLoadEnd;

	/// <summary>
	/// Per-player cost cap returned by GetMaxBlockCost in build outposts, where cost is summed only
	/// over the local player's blocks.
	/// </summary>
	private const int buildOutpostPersonalMax = 400;
	/// <summary>
	/// Returned by GetMaxBlockCost when the save-load manager exists and the level is a gizmo
	/// level.
	/// </summary>
	private const int gizmoBlockMax = 100000;// no limit on gizmos since had many off mem crashes due to count
	private const int INVALID_VOXEL_ID = 0;
	/// <summary>
	/// Ray length used by ProcessPaint and ProcessDelete; taps on the screen use the 256 unit
	/// default instead.
	/// </summary>
	private const float rayRange = 16f;

	/// <summary>
	/// Translucent preview of the selected type. Update hides it every frame, and
	/// ProcessConstruction shows it only when the current hit cell is placeable.
	/// </summary>
	public static GameObject placeholderBlock;
	/// <summary>
	/// Last valid placement cell; a newly created placeholder starts here.
	/// </summary>
	public static Vector3 placeholderBlockTarget;
	public static Quaternion placeholderBlockRotation = Quaternion.identity;
	[SerializeField] public GameObject descriptionPrefab;
	/// <summary>
	/// Cell of the last spawned block; drag-painting compares the hit object's position against it.
	/// </summary>
	private static Vector3 lastCreatedPosition;
	/// <summary>
	/// Screen position at press time, measured against dragThreshold while the button is held.
	/// </summary>
	private static Vector2 mouseDownPos;
	/// <summary>
	/// Object currently outlined as the hover target; ProcessConstruction clears its outline before
	/// outlining a different one.
	/// </summary>
	private static GameObject colorChanged;
	/// <summary>
	/// Set only by a press seen while the pointer is off UI and the camera is free, so a hold that
	/// began elsewhere is not measured as a drag.
	/// </summary>
	private static bool caughtMouseButtonDown;

	public static PortalVoxelData firstPlacedPortal;
	/// <summary>
	/// Incremented by every Spawn*Prefab call, before any network round trip or placement check.
	/// </summary>
	public static int voxelsPlaced;
	[NonSerialized] public static int voxelsRemoved;
	[NonSerialized] public static int sequentialVoxelsPlaced;
	[NonSerialized] public static MovingPlatformVoxel firstPlacedMovingPlatform;

	/// <summary>
	/// Pixels the pointer may travel after a press before the gesture counts as a drag; past this
	/// distance, releasing no longer places a block.
	/// </summary>
	public float dragThreshold = 32f;
	/// <summary>
	/// Next id handed out by AllocateVoxelId. It starts at 1 because 0 is INVALID_VOXEL_ID, and
	/// RPCSpawnVoxel raises it past any id it receives.
	/// </summary>
	public static long voxelIDCounter = 1;
	
	/// <summary>
	/// Tool modes. None makes ProcessConstruction do nothing, and SetBuildState(int) casts an index
	/// straight into this enum, so the order of members matters.
	/// </summary>
	public enum BuildState {
		Paint,
		Delete,
		Select,
		Move,
		Rotate,
		Eyedropper,
		None
	};

	/// <summary>
	/// Ease curve and duration in seconds of the scale-from-zero pop played on each spawned voxel.
	/// </summary>
	[SerializeField] private EvviNex.TRoutines.Curve voxelSpawnCurve = EvviNex.TRoutines.Curve.OutQuart;
	[SerializeField] private float voxelSpawnTime = 0.2f;
	
	/// <summary>
	/// Category totals kept in step with voxelCount; CalculateAllVoxelCount rebuilds both from the
	/// level's children.
	/// </summary>
	static Dictionary<VoxelCategories, int> voxelCategoryCount = new Dictionary<VoxelCategories, int>();
	/// <summary>
	/// Per-category adds minus removes since ResetUnsavedVoxelCount; this can drop below zero.
	/// </summary>
	static Dictionary<VoxelCategories, int> unsavedVoxelCategoryCount = new Dictionary<VoxelCategories, int>();

	/// <summary>
	/// Cached count of voxels per type. IncreaseVoxelCount bumps it on each spawn call, and
	/// CalculateAllVoxelCount rebuilds it from the scene.
	/// </summary>
	static Dictionary<VoxelType, int> voxelCount = new Dictionary<VoxelType, int>();
	/// <summary>
	/// Per-type adds minus removes since the last reset; decreasing a type with no entry stores -1.
	/// </summary>
	static Dictionary<VoxelType, int> unsavedVoxelCount = new Dictionary<VoxelType, int>();
    /// <summary>
    /// invalid means nothing is selected, which IsInRemoveMode treats as remove mode.
    /// </summary>
    [NonSerialized] public static VoxelType selectedConstructionType = VoxelType.invalid;
    private static ConstructionManager.BuildState buildState = BuildState.Paint;


	/// <summary>
	/// Serializable record of one placed block. RPCSpawnVoxel and RefreshBlockConfigurationList
	/// build these records, and the master sends them as a byte array to a requesting client.
	/// </summary>
	[Serializable]
	public struct BlockConfiguration {
		public VoxelType voxelType;
		public Vector3 pos;
		public Quaternion rot;
		public long blockId;
		public int userUgid;

		public BlockConfiguration(VoxelType _voxelType, Vector3 _pos, Quaternion _rot, long _blockId, int _userUgid) {
			voxelType = _voxelType;
			pos = _pos;
			rot = _rot;
			blockId = _blockId;
			userUgid = _userUgid;
		}
	}


	/// <summary>
	/// Maps an owner ugid to the Time.time of that owner's last spawn or removal in a build
	/// outpost; CheckExpirations reads it.
	/// </summary>
	static Dictionary<int, float> buildExpirationList = new Dictionary<int, float>();
	
	/// <summary>
	/// Struct wrapping a list of records. Copies share the same list, so AddBlock called through a
	/// dictionary indexer still changes the stored entry. A default instance has a null list, which
	/// only Count tolerates.
	/// </summary>
	public struct BlockConfigurationList  {
		public List<BlockConfiguration> blockConfigurationList;

		public int Count {
			get {
				if (blockConfigurationList == null) {
					return 0;
				}
				return blockConfigurationList.Count;
			}
		}
		/// <summary>
		/// The only constructor that allocates the list; it seeds the list with the first record.
		/// </summary>
		public BlockConfigurationList(BlockConfiguration blockConfig) {
			blockConfigurationList = new List<BlockConfiguration>();
			blockConfigurationList.Add(blockConfig);
		}
		public void AddBlock(VoxelType vt, Vector3 p,Quaternion r, long blockId, int userId) {
			blockConfigurationList.Add(new BlockConfiguration(vt,p,r,blockId,userId));
		}
		public void AddBlock(BlockConfiguration blockConfig) {
			blockConfigurationList.Add(blockConfig);
		}
		public int BlockTypecount(VoxelType _type) {
			int count = 0;
			for (int i=0; i<blockConfigurationList.Count; i++) {
				if (blockConfigurationList[i].voxelType == _type) {
					count++;
				}
			}
			return count;
		}
		public BlockConfiguration Get(int index) {
			return blockConfigurationList[index];
		}
	}

	/// <summary>
	/// Maps an owner ugid to every block record kept for that owner. RPCSpawnVoxel feeds it, and
	/// RefreshBlockConfigurationList rebuilds it from the scene.
	/// </summary>
	static Dictionary<int, BlockConfigurationList > allBlockConfigurations = new Dictionary<int, BlockConfigurationList >();

	/// <summary>
	/// Ids of the local player's own blocks in placement order; in build outposts the front id is
	/// evicted first when the cost cap is exceeded.
	/// </summary>
	static List<long> buildingQueue = new List<long>();

	/// <summary>
	/// Time.time at which the master's next expiration sweep is due.
	/// </summary>
	static float expirationTarget = 0f;

	/// <summary>
	/// Removes the local player's oldest queued blocks while the running total is over the cap.
	/// Example: with a cap of 400 and a total of 403, where each queued block costs 2, two removals
	/// bring the total to 399. This loop only reads the front id; RpcRemove is what takes an id out
	/// of buildingQueue.
	/// </summary>
	static void RemoveBlocksFromQueue(int blockCost, int totalCost) {
		int costMax = GetMaxBlockCost();
		while (totalCost > costMax && buildingQueue.Count > 0) {
			long deleteId = buildingQueue.ElementAt(0);
			VoxelData qVoxel = GameStateManager.GetVoxelData(deleteId);
			totalCost -= qVoxel.GetMeta().cost;
			CmdRemove(deleteId);
		}
	}

	static void RemoveBlocksInConfigurationList(BlockConfigurationList blockConfigList) {
		List<BlockConfiguration> configList = blockConfigList.blockConfigurationList;
		// A default list has no entries, so nothing is removed.
		if (configList == null) { return; }
		for (int j = 0; j < configList.Count; j++) {
			CmdRemove(configList[j].blockId);
		}
	}
	
	//Called by the MasterClient only.
	public static void RemoveBlocksBelongingToUserAdmin(int userUgid) {
		// Admin-gated form of RemoveBlocksBelongingToUser. Both send a removal for every recorded
		// block of the owner and then drop that owner's record.
		if (!LoginManager.isAdmin) { return; }
		if (!allBlockConfigurations.ContainsKey(userUgid)) { return; }
		RemoveBlocksInConfigurationList(allBlockConfigurations[userUgid]);
        allBlockConfigurations.Remove(userUgid);
	}
	static void RemoveBlocksBelongingToUser(int userUgid) {
		if (!allBlockConfigurations.ContainsKey(userUgid)) { return; }
        RemoveBlocksInConfigurationList(allBlockConfigurations[userUgid]);
        allBlockConfigurations.Remove(userUgid);
	}

	/// <summary>
	/// Works on a snapshot of buildExpirationList, because the removals it triggers reach
	/// RpcRemove, which writes to that dictionary. Expired keys are collected and deleted after the
	/// loop. Example: an owner last active at 100 s expires once Time.time passes 700 s.
	/// </summary>
	static void CheckExpirations() {
		List<int> keyDeleteList = new List<int>();
		var keyValuePairs = buildExpirationList.ToList();
		foreach (var kvp in keyValuePairs) {
			if (Time.time > kvp.Value + expirationDuration) {
				RemoveBlocksBelongingToUser(kvp.Key);
				keyDeleteList.Add(kvp.Key);
			}
		}
		for (int i = 0; i < keyDeleteList.Count; i++) {
			buildExpirationList.Remove(keyDeleteList[i]);
		}
	}


	/// <summary>
	/// Returns one FriendlyId per level child, duplicates included; it assumes every child has a
	/// VoxelData.
	/// </summary>
	public static List<string> GetAllBlockIds() {
		List<string> blockIds = new List<string>();
		GameObject level = ConstructionGameStateManager.level;
		if (level == null) { return blockIds; }
		foreach (Transform tr in level.transform) {
			VoxelData vd = tr.GetComponent<VoxelData>();
			blockIds.Add(vd.GetMeta().FriendlyId);
		}
		return blockIds;
    }
    
	/// <summary>
	/// The list can hold null entries for children that have no VoxelData.
	/// </summary>
	public static List<VoxelData> GetAllBlockVoxelData() {
		List<VoxelData> vdList = new List<VoxelData>();
		GameObject level = ConstructionGameStateManager.level;
		if (level == null) { return vdList; }
		foreach (Transform tr in level.transform) {
			vdList.Add(tr.GetComponent<VoxelData>());
		}
		return vdList;
	}
	/// <summary>
	/// Collects the level children created by the given ugid; a child without VoxelData is logged
	/// and skipped.
	/// </summary>
	public static List<GameObject> GetAllBlockObjectsForUser(int ugid) {
		List<GameObject> blockIds = new List<GameObject>();
		GameObject level = ConstructionGameStateManager.level;
		if (level == null) { return blockIds; }
		foreach (Transform tr in level.transform) {
			VoxelData vd = tr.GetComponent<VoxelData>();
			if (vd) {
				if (vd.creatorUgid == ugid) {
					blockIds.Add(tr.gameObject);
				}
			} else {
				Debug.Log("InvalidVD");
			}
		}
		return blockIds;
	}

	/// <summary>
	/// Recounts the level, then keys the counts by FriendlyId. If two types share a FriendlyId, the
	/// result keeps the count of the type enumerated last, not their sum.
	/// </summary>
	public static Dictionary<string, int> GetAllBlockQuantities() {
        CalculateAllVoxelCount();

		var newBlocks = new Dictionary<string, int>();
		foreach (var item in voxelCount) {
			VoxelMetadata meta = VoxelMetadata.GetMeta(item.Key);


			if (newBlocks.ContainsKey(meta.FriendlyId)) {
				newBlocks[meta.FriendlyId] = item.Value;
			} else {
				newBlocks.Add(meta.FriendlyId, item.Value);
			}
		}

		return newBlocks;
	}

	/// <summary>
	/// Same as GetAllBlockQuantities but keyed by the metadata object, so types only merge when
	/// they return the same metadata instance.
	/// </summary>
	public static Dictionary<VoxelMetadata, int> GetAllVoxelQuantities() {
        CalculateAllVoxelCount();

        Dictionary<VoxelMetadata, int> newBlocks = new Dictionary<VoxelMetadata, int>();
        foreach (var item in voxelCount) {
            VoxelMetadata meta = VoxelMetadata.GetMeta(item.Key);

            if (newBlocks.ContainsKey(meta)) {
                newBlocks[meta] = item.Value;
            } else {
                newBlocks.Add(meta, item.Value);
            }
        }

        return newBlocks;
	}

    /// <summary>
    /// GETS ALL BLOCK QUANTITIES and sorts by their GRID LABELS (not their friend names)
    /// </summary>
    /// <returns></returns>
    public static SortedList<string,int> GetAllGizmoBlockQuantities() {
        // Keeps only gizmo blocks and re-keys them by grid label in a SortedList, so the result
        // enumerates in label order; labels shared by several types keep the last count seen.
        Dictionary<VoxelMetadata, int> gizmoBlocks = GetAllVoxelQuantities()
            .Where(item => item.Key.IsGizmoBlock).ToDictionary(t => t.Key, t => t.Value);
        SortedList<string, int> newBlocks = new SortedList<string, int>();
        gizmoBlocks.ForEach(item => {
            VoxelMetadata meta = item.Key;
            if (newBlocks.ContainsKey(meta.label)) {
                newBlocks[meta.label] = item.Value;
            } else {
                newBlocks.Add(meta.label, item.Value);
            }
        });
        return newBlocks;
    }

	public static bool ContainsVoxelType(VoxelType _type) {
        // Forces a full recount first, so the answer reflects the current level rather than the
        // cache.
        CalculateAllVoxelCount();

		return voxelCount.ContainsKey(_type) && voxelCount[_type]>0;
    }

	public static bool ContainsAnyVoxelOfTypes(VoxelType[] _types) {
        CalculateAllVoxelCount();

        for (int i=0; i<_types.Length; i++) {
			if (voxelCount.ContainsKey(_types[i]) && voxelCount[_types[i]]>0) {
				return true;
			}
		}
		return false;
    }

	/// <summary>
	/// Sums the cached category totals. A voxel whose type belongs to several of the requested
	/// categories is counted once per category.
	/// </summary>
	public static int GetVoxelCount(IEnumerable<VoxelCategories> _categories) {
		return GetVoxelCategoryCount(voxelCategoryCount, _categories);
	}

	/// <summary>
	/// Reads the cache without recounting, adding an unseen type with 0. A non-empty category list
	/// replaces the type count with the category sum, so the type argument is then ignored.
	/// </summary>
	public static int GetVoxelCount(VoxelType _type, List<VoxelCategories> _categories=null) {
		if (!voxelCount.ContainsKey(_type)) {
			voxelCount.Add(_type, 0);
		}
		int value = voxelCount[_type];

		if (_categories!=null && _categories.Count>0) {
			value = GetVoxelCount(_categories);
		}

		return value;
	}
	/// <summary>
	/// Recounts first, then reads the cache; IsUnderMaxQty relies on this for a current total.
	/// </summary>
	public static int GetVoxelCountBruteForce(VoxelType _type, List<VoxelCategories> _categories) {
		CalculateAllVoxelCount();
		return GetVoxelCount(_type,_categories);
	}

	/// <summary>
	/// Raises the type count and each of the type's categories by one, then returns the new type
	/// count.
	/// </summary>
	public static int IncreaseVoxelCount(VoxelType _type) {
		if (!voxelCount.ContainsKey(_type)) {
			voxelCount.Add(_type, 1);
		} else {
			voxelCount[_type]++;
		}

		AdjustVoxelCategoryCount(voxelCategoryCount, VoxelMetadata.GetMeta(_type).VoxelCategories, 1);

		return voxelCount[_type];
	}

	private static void AdjustVoxelCategoryCount(Dictionary<VoxelCategories, int> _store, VoxelCategories _category, int amount) {
		int origCount;
		// TryGetValue leaves origCount at 0 for a missing key, so the first adjustment creates the
		// entry.
		_store.TryGetValue(_category, out origCount);
		_store[_category] = origCount+amount;
	}
 
	private static void AdjustVoxelCategoryCount(Dictionary<VoxelCategories, int> _store, IEnumerable<VoxelCategories> _categories, int amount) {
		if (_categories==null) { return; }
		foreach (var cat in _categories) {
			AdjustVoxelCategoryCount(_store, cat, amount);
		}
	}

	/// <summary>
	/// Counts every direct child of the level, active or not.
	/// </summary>
	public static int GetAllVoxelCount() {
		int count = 0;
		GameObject level = ConstructionGameStateManager.level;
		if (level == null) { return 0; }
		foreach (Transform tr in  level.transform) {
			count++;
		}
		return count;
	}

	/// <summary>
	/// Counts only children whose own activeSelf is set; a child hidden only through an inactive
	/// parent is still counted.
	/// </summary>
	public static int GetAllActiveVoxelCount() {
		int count = 0;
		GameObject level = ConstructionGameStateManager.level;
		if (level == null) { return 0; }

		Transform levelTr = level.transform;
        int levelChildCount = levelTr.childCount;
        for (int i = 0; i < levelChildCount; i++) {
            if (levelTr.GetChild(i).gameObject.activeSelf) {
                count++;
            }
		}
		return count;
	}

    /// <summary>
    /// Returns 0 for an owner with no recorded blocks, even if the level holds some of theirs;
    /// otherwise it counts level children by creatorUgid.
    /// </summary>
    public static int GetAllVoxelCountByUserId(int playerUgid) {
		if (!allBlockConfigurations.ContainsKey(playerUgid)) { return 0; }
		GameObject level = ConstructionGameStateManager.level;
		if (level == null) { return 0; }
		int count = 0;
		foreach (Transform tr in level.transform ) {
			GameObject go = tr.gameObject;
			VoxelData vd = go.GetVoxelData();
			if (vd.creatorUgid == playerUgid) {
				count++;
			}
		}
		return count;
	}

	public static int GetAllMyVoxelCount() {
		return GetAllVoxelCountByUserId(LoginManager.ugid);
	}


	/// <summary>
	/// Clears both caches and rebuilds them by feeding each level child's type through
	/// IncreaseVoxelCount; with no level the caches stay empty.
	/// </summary>
	private static void CalculateAllVoxelCount() {
        voxelCount.Clear();
		voxelCategoryCount.Clear();
		GameObject level = ConstructionGameStateManager.level;
		if (level == null) { return; }
		foreach (Transform tr in level.transform) {
			IncreaseVoxelCount(tr.GetComponent<VoxelData>().GetMeta().voxelType);
		}
    }

    private static int GetVoxelCategoryCount(Dictionary<VoxelCategories, int> _store, VoxelCategories _category) {
		int count;
		_store.TryGetValue(_category, out count);
		return count;
	}

	public static int GetVoxelCategoryCount(Dictionary<VoxelCategories, int> _store, IEnumerable<VoxelCategories> _categories) {
		int count = 0;
		// A null category list yields 0.
		if (_categories==null) { return count; }
		foreach (var cat in _categories) {
			count += GetVoxelCategoryCount(_store, cat);
		}
		return count;
	}

	public static int GetUnsavedVoxelCount(IEnumerable<VoxelCategories> _categories) {
		return GetVoxelCategoryCount(unsavedVoxelCategoryCount, _categories);
	}

    /// <summary>
    /// Unlike GetVoxelCount, any non-null list replaces the type count, even an empty one. An empty
    /// list therefore yields 0.
    /// </summary>
    public static int GetUnsavedVoxelCount(VoxelType _type, List<VoxelCategories> _categories = null) {
		if (!unsavedVoxelCount.ContainsKey(_type)) {
			unsavedVoxelCount.Add(_type, 0);
		}
		int value = unsavedVoxelCount[_type];

		if (_categories!=null) {
			value = GetUnsavedVoxelCount(_categories);
		}

		return value;
	}

	public static int IncreaseUnsavedVoxelCount(VoxelType _type) {
		if (!unsavedVoxelCount.ContainsKey(_type)) {
			unsavedVoxelCount.Add(_type, 1);
		} else {
			unsavedVoxelCount[_type]++;
		}

		AdjustVoxelCategoryCount(unsavedVoxelCategoryCount, VoxelMetadata.GetMeta(_type).VoxelCategories, 1);

		return unsavedVoxelCount[_type];
	}

	/// <summary>
	/// Called from RpcRemove for every removed voxel, so removing a type not added since the last
	/// reset leaves -1.
	/// </summary>
	public static int DecreaseUnsavedVoxelCount(VoxelType _type) {
		if (!unsavedVoxelCount.ContainsKey(_type)) {
			unsavedVoxelCount.Add(_type, -1);
		} else {
			unsavedVoxelCount[_type]--;
		}

		AdjustVoxelCategoryCount(unsavedVoxelCategoryCount, VoxelMetadata.GetMeta(_type).VoxelCategories, -1);

		return unsavedVoxelCount[_type];
	}

	/// <summary>
	/// Restarts unsaved tracking from zero for both types and categories.
	/// </summary>
	public static void ResetUnsavedVoxelCount() {
		unsavedVoxelCount.Clear();
		unsavedVoxelCategoryCount.Clear();
	}

	/// <summary>
	/// Unsaved counts keyed by FriendlyId; shared ids keep the count enumerated last.
	/// </summary>
	public static Dictionary<string, int> GetUnsavedVoxelQuantities() {
		Dictionary<string, int> newBlocks = new Dictionary<string, int>();
		foreach (var item in unsavedVoxelCount) {
			VoxelMetadata meta = VoxelMetadata.GetMeta(item.Key);

			if (newBlocks.ContainsKey(meta.FriendlyId)) {
				newBlocks[meta.FriendlyId] = item.Value;
			} else {
				newBlocks.Add(meta.FriendlyId, item.Value);
			}
		}

		return newBlocks;
	}

    /// <summary>
    /// Both bounds start at the origin, so they always include it. Example: blocks at local x from
    /// 4 to 10 give 10 here and 0 from GetLowerBound. This method and GetLowerBound need the level
    /// to exist.
    /// </summary>
    public static Vector3 GetUpperBound() {
		Vector3 bound = Vector3.zero;
		foreach (Transform tr in (ConstructionGameStateManager.level).transform) {
			bound.x = (Mathf.Max(bound.x, tr.localPosition.x));
			bound.y = (Mathf.Max(bound.y, tr.localPosition.y));
			bound.z = (Mathf.Max(bound.z, tr.localPosition.z));
		}
		return bound;
	}

	public static Vector3 GetLowerBound() {
		Vector3 bound = Vector3.zero;
		foreach (Transform tr in (ConstructionGameStateManager.level).transform) {
			bound.x = (Mathf.Min(bound.x, tr.localPosition.x));
			bound.y = (Mathf.Min(bound.y, tr.localPosition.y));
			bound.z = (Mathf.Min(bound.z, tr.localPosition.z));
		}
		return bound;
	}
    
	protected override void Awake() {
        // Base singleton setup runs before every catalog metadata entry registers itself.
        base.Awake();

        foreach (var meta in Daldatec.Catalog.Voxels.Metadata) {
            meta.RegisterSelf();
        }
    }
    
    void Start() {
    }

    public static BuildState GetBuildState() {
        return buildState;
    }

    public static bool isPaintState {
        get {
            return GetBuildState() == BuildState.Paint;
        }
    }

    public static bool isDeleteState {
        get {
            return GetBuildState() == BuildState.Delete;
        }
    }
    public static bool isSelectState {
        get {
            return GetBuildState() == BuildState.Select;
        }
    }

    public static bool isMoveState {
        get {
            return GetBuildState() == BuildState.Move;
        }
    }

    public static bool isRotateState {
        get {
            return GetBuildState() == BuildState.Rotate;
        }
    }

    public static bool isEyedropperState {
        get {
            return GetBuildState() == BuildState.Eyedropper;
        }
    }

    /// <summary>
    /// Casts without a range check, so the index must follow BuildState order: 0 is Paint through
    /// 6, which is None.
    /// </summary>
    public static void SetBuildState(int index) {
        SetBuildState((BuildState)index);
    }

    /// <summary>
    /// Entering Select moves the selection manager to its select phase. Any other state drops the
    /// current selection, returns to the menu phase and hides the selection panel.
    /// </summary>
    public static void SetBuildState(BuildState bState) {
        buildState = bState;
        if (bState == BuildState.Select) {
            SingleMonoBehaviour<SelectionStateManager>.instance.SetPhaseSelect();
        } else {
            DeselectAll();
            SingleMonoBehaviour<SelectionStateManager>.instance.SetPhaseMenu();
            SingleMonoBehaviour<BuildSelectionController>.instance.Hide(true);
        }
    }

    public static void SetPaintState(){
        SetBuildState(BuildState.Paint);
    }

    public static void SetDeleteState() {
        SetBuildState(BuildState.Delete);
    }
    public static void SetSelectState() {
        SetBuildState(BuildState.Select);
    }

    public static void SetMoveState() {
        SetBuildState(BuildState.Move);
    }

    public static void SetEyedropperState() {
        SetBuildState(BuildState.Eyedropper);
    }

    public static void SetRotateState() {
        SetBuildState(BuildState.Rotate);
    }


    /// <summary>
    /// 0.2 s while a long press is flagged, otherwise 0.4 s. It sets both the hold-to-delete wait
    /// and how soon a release must come to still count as a tap.
    /// </summary>
    static float delTimeThreshold {
        get {
            return isInLongPress ? quickDeleteTimeThreshold : normalDeleteTimeThreshold;
        }
    }

    /// <summary>
    /// Defaults the selection to cube1 only when nothing is selected, then recounts the level.
    /// </summary>
    public static void Reset() {
        if (selectedConstructionType == VoxelType.invalid) {
            SelectConstructionPrefab(VoxelType.cube1);
        }
        CalculateAllVoxelCount();
    }

    /// <summary>
    /// Ids allocated since loading ended; in build outposts the base is 0, so this equals the raw
    /// counter.
    /// </summary>
    public static long GetSpawnedVoxelCount() {
        return voxelIDCounter - voxelIDCounterAtLoadEnd;
    }

    public static int GetMaxBlockCost() {
        // Gizmo levels take precedence over build outposts; every other level is capped at 9000.
        if (SingleMonoBehaviour<SaveLoadManager>.instance && SaveLoadManager.isLevelGizmo) {
			return gizmoBlockMax;
		} else if (GameStateManager.IsBuildOutpost) {
			return buildOutpostPersonalMax;
		} else {
            return 9000;
        }
    }
    public static bool isInDeleteMode {
        get {
            return m_isInDeleteMode;
        }
    }

    /// <summary>
    /// Reading SelectedBlockList purges destroyed entries before counting.
    /// </summary>
    public static bool HasSelectedBlocks {
        get {
            return SelectedBlockList.Count > 0;
        }
    }

    /// <summary>
    /// Checked by IsBlockWithinLimits: a fifth team marker is refused.
    /// </summary>
    private const int maxTeamMarkerVoxels = 4;

    /// <summary>
    /// Backing list; read it through SelectedBlockList, which strips destroyed objects.
    /// </summary>
    static List<GameObject> selectedBlockList = new List<GameObject>();

	/// <summary>
	/// Reports whether every selected block has one type and returns that type in the out value. An
	/// empty selection returns false with VoxelType.ammoFire in the out value.
	/// </summary>
	public static bool SelectedBlocksAreSameType(out VoxelType selectedVoxelType) {
		selectedVoxelType = VoxelType.ammoFire;
		if (selectedBlockList.Count<1) {
			return false;
		} else if(selectedBlockList.Count==1) {
			selectedVoxelType = selectedBlockList[0].GetVoxelType();
			return true;
        }
		selectedVoxelType = selectedBlockList[0].GetVoxelType();
		for (int i = 1; i < selectedBlockList.Count; i++) {
			if (selectedBlockList[i].GetVoxelType() != selectedVoxelType) {
                return false;
            }
			selectedVoxelType = selectedBlockList[0].GetVoxelType();
        }
		return true;		
	}

	public static List<GameObject> SelectedBlockList {
		get {
			// Unity objects that have been destroyed compare equal to null, so RemoveAll drops
			// blocks removed since the last read.
			selectedBlockList.RemoveAll(x => x == null);
			return selectedBlockList;
		}
	}

	/// <summary>
	/// PlayerPrefs keys that RPCSpawnVoxel writes during the placement tutorial step.
	/// </summary>
	public static string placedGunMount = "placedGunMountKey";
	public static string placedBlock = "placedBlockKey";

    /// <summary>
    /// The getter reads the game state; the setter writes m_inBuildMode, which the getter does not
    /// read.
    /// </summary>
    public static bool inBuildMode {
		get {
			return GameStateManager.isStateConstruction;
		}
		set {
			m_inBuildMode = value;
		}
	}
    /// <summary>
    /// With Config.disableBlockCosts, each non-free block counts 1 and free blocks count 0.
    /// Otherwise every block adds its metadata cost, or 1 when forceBlockCostOne is set, and free
    /// blocks are included.
    /// </summary>
    public static int ComputeBlockCost(GameObject go) {
		int tally = 0;
		if (Config.disableBlockCosts) { // costs only count baesd on flag
			foreach (Transform child in go.transform) {
				if (!IsFreeBlock(child.GetComponent<VoxelData>().voxelType)) {
					tally++;
				}
			}			
		} else {
			foreach (Transform child in go.transform) {
				VoxelData vd = child.GetComponent<VoxelData>();
				tally += forceBlockCostOne ? 1 :  vd.GetMeta().cost;
			}
		}
		return tally;
    }

    /// <summary>
    /// Same rules as ComputeBlockCost, limited to blocks whose creatorUgid matches.
    /// </summary>
    public static int ComputeBlockCostByUgid(GameObject go, int playerUgid) {
		int tally = 0;		
		if (Config.disableBlockCosts) { // costs only count baesd on flag
			foreach (Transform child in go.transform) {
				VoxelData vd = child.GetComponent<VoxelData>();
				if (!IsFreeBlock(vd.voxelType)) {
					if (vd.creatorUgid == playerUgid) {
						tally++;
					}
				}
			}			
		} else {
			foreach (Transform child in go.transform) {
				VoxelData vd = child.GetComponent<VoxelData>();
				if (vd.creatorUgid == playerUgid) {
					tally += forceBlockCostOne ? 1 :  vd.GetMeta().cost;
				}
			}
		}
		return tally;
    }

    /// <summary>
    /// Sums cost over an explicit list and ignores Config.disableBlockCosts; entries without
    /// VoxelData are logged and skipped.
    /// </summary>
    public static int ComputerBlockCost(List<GameObject> blockList) {
        int tally = 0;
        for (int i = 0; i < blockList.Count; i++) {
			VoxelData data = blockList[i].GetComponent<VoxelData>();
            if (data == null) {
                Debug.LogError("Selected block has no voxel data!!");
                continue;
            }
			tally += forceBlockCostOne ? 1 :  data.GetMeta().cost;
        }
        return tally;
    }

    /// <summary>
    /// Returns 0 until the construction state manager exists. When the cache flag is clear it
    /// recomputes over the whole level and calls UpdateBlockCount, which clears the flag again one
    /// frame later.
    /// </summary>
    public static int GetCostedBlockCount() {
        if (SingleMonoBehaviour<ConstructionGameStateManager>.instance == null) { return 0; }
        if (!costedBlockCountCached) {
			if (ConstructionGameStateManager.level) {
				costedBlockCount = ComputeBlockCost(ConstructionGameStateManager.level);
				UpdateBlockCount();
			}
        }
        return costedBlockCount;
    }

    /// <summary>
    /// Always recomputed; used for the per-player cap in build outposts.
    /// </summary>
    public static int GetCostedBlockCountByUgid(int playerUgid) {
	    if (!ConstructionGameStateManager.level) { return 0;}
		return ComputeBlockCostByUgid(ConstructionGameStateManager.level, playerUgid);
    }

	/// <summary>
	/// UpdateBlockCountRoutine clears this flag one frame after each spawn or removal.
	/// </summary>
	[NonSerialized] private static bool costedBlockCountCached = false;
	private static int costedBlockCount;
    
    /// <summary>
    /// When set, every block costs 1 in the cost functions, whatever its metadata says.
    /// </summary>
    internal static bool forceBlockCostOne = false;

	private static bool m_isInDeleteMode = false;
	private static bool m_inBuildMode = false;

	/// <summary>
	/// Replaces the placeholder. The old one is destroyed, and unless the type is invalid a new
	/// hidden preview is made at the last target, whose rotation becomes placeholderBlockRotation.
	/// With Config.blockLabels, a text label is parented under the preview at the inverse of its
	/// scale, so the text keeps the prefab's size.
	/// </summary>
	public static void SelectConstructionPrefab(VoxelType constructionPrefab) {
        inBuildMode = true;
        selectedConstructionType = constructionPrefab;
		if (placeholderBlock != null) {
			Destroy(placeholderBlock);
			placeholderBlock = null;
		}
		if (selectedConstructionType != VoxelType.invalid) {
			placeholderBlock = CreatePlaceholderBlock(constructionPrefab);
			placeholderBlock.SetActive(false);
			placeholderBlock.transform.position = placeholderBlockTarget;
			placeholderBlockRotation = placeholderBlock.transform.rotation;

			if (Config.blockLabels) {
                string label = constructionPrefab.GetDescription();
                GameObject description = Instantiate(SingletonPhotonMonoBehaviour<ConstructionManager>.instance.descriptionPrefab);
                description.transform.SetParent(placeholderBlock.transform, false);
				description.transform.localScale = placeholderBlock.transform.localScale.Inverse();
                description.GetComponentInChildren<TextMeshPro>().text = label;
			}
		}
		SingleMonoBehaviour<GameStateManager>.instance.TurnOffMenus();        
	}
	
	internal static GameObject CreatePlaceholderBlock(VoxelType constructionPrefab) {
		// Default preview: green outline, not forced.
		return CreatePlaceholderBlock(constructionPrefab, Color.green, false);
	}

		
	
	/// <summary>
	/// Makes every child renderer 0.625 transparent and adds a width-1 outline in the given colour.
	/// </summary>
	internal static GameObject CreatePlaceholderBlock(VoxelType constructionPrefab, Color outlineColor, bool forceOutline=false) {
		GameObject placeholderBlock = UGen.CreatePlaceholder(constructionPrefab);
		foreach (Renderer r in placeholderBlock.GetComponentsInChildren<Renderer>()) {
            r.SetTransparent(.625f);
		}
		placeholderBlock.SetOutline(1f, outlineColor, forceOutline);
		return placeholderBlock;
	}
    
    public static void EnablePlaceHolderBlock(bool enable) {

        if (placeholderBlock) {
            placeholderBlock.SetActive(enable);
        }

    }

    /// <summary>
    /// Refuses placement in three cases: the rotated collider bounds leave the build area, a box at
    /// the voxel offset touches the playspace bounds, or the box overlaps a building collider whose
    /// block disallows overlap while the placed type also disallows it. A hit on a block in
    /// compareList accepts at once. ignoreAllowOverlap makes any other building hit refuse.
    /// </summary>
    public static bool CanPlace(Vector3 worldC, Quaternion rotation, VoxelType voxelType, bool ignoreAllowOverlap, List<GameObject> compareList = null, VoxelMetadata myVMD = null) {
		Vector3 center = worldC;
		// The type is passed by ref, so the later lines use whatever value GetPrefabUpdate leaves
		// in it.
		GameObject go = SaveLoadManager.GetPrefabUpdate(ref voxelType);
		Bounds colliderBounds = UGen.GetColliderSize(go);
		// Bounds are turned by hand: the center and extents are multiplied by the rotation, x and
		// z are made non-negative, and the box is then moved to the world position.
		colliderBounds.center = rotation * colliderBounds.center;		
		Vector3 extents = rotation * colliderBounds.extents;
		extents.x = Mathf.Abs(extents.x);
		extents.z = Mathf.Abs(extents.z);
		colliderBounds.extents = extents;
		colliderBounds.center += worldC;

		if (!Grid.IsInBuildBounds(colliderBounds)) { return false; }

		VoxelData vd = go.GetComponent<VoxelData>();

		// The half-extents are voxelSize minus 0.125 on each axis, so a 1 x 1 x 1 voxel is tested
		// with 0.875 half-extents.
		Vector3 extentsAdj = (vd.voxelSize - Vector3.one * 0.125f) * 2 * 1/2f; // pad by 1/8 of a block hopefully avoid false collisions but prevent overlap
		Vector3 voxelOffset = vd.GetMeta().voxelOffset;
		bool clippingWithComponent = Physics.CheckBox(center + rotation * voxelOffset, extentsAdj, rotation, Layer.playspaceBoundMask);
		if (clippingWithComponent) return false;

        Collider[] hitColliders = Physics.OverlapBox(center + rotation * voxelOffset, extentsAdj, rotation, Layer.buildingMask);
		for (int i = 0; i < hitColliders.Length; i++) {
			Collider collider = hitColliders[i];

			// Building colliders sit on a child that UpdateBuildCollider creates, so the owning
			// VoxelData is on the parent; a hit with none there refuses placement.
			VoxelData constructedVD = collider.transform.parent.GetComponent<VoxelData>();
			if (constructedVD == null) { return false; }

			if (compareList != null && ObjMatchesList(constructedVD.gameObject, compareList)) {
				return true;
			}
			if ((!constructedVD.GetMeta().allowOverlap && ((myVMD == null) || !myVMD.allowOverlap)) || ignoreAllowOverlap) { return false; }
		}

		return true;
	}

	public static bool IsMine(VoxelData vd) {
		if (vd == null) { return false; }
        return vd.creatorUgid == LoginManager.ugid;
	}

	/// <summary>
	/// Admins may delete anything, and outside build outposts anyone may. Inside an outpost, only
	/// the creator may delete a block.
	/// </summary>
	public static bool CanDelete(VoxelData vd) {
		if (LoginManager.isAdmin) { return true; }
		if (!GameStateManager.IsBuildOutpost) {
			return true;
		}
	
		if (GameStateManager.IsBuildOutpost && IsMine(vd)) {
			return true;
		}

		return false;
	}


	/// <summary>
	/// Outlines the local user's blocks in yellow, or clears those outlines.
	/// </summary>
	public static void HightlightMyBlocks(bool show) {
		Color color = Color.yellow;
		var blocklist = GetAllBlockObjectsForUser(LoginManager.ugid);
		for (int i=0; i<blocklist.Count; i++) {
			if (show) {
                blocklist[i].SetOutline(1, color, true);
            } else {
                blocklist[i].ClearOutline();
            }
        }
	}

    public static void HighlightSelectedBlocks() {
        Color color = selectedOutlinecolor;
        List<GameObject> blocklist = SelectedBlockList;
        for (int i=0; i<blocklist.Count; i++) {
            blocklist[i].SetOutline(1, color, true);
        }
    }

	static bool ObjMatchesList(GameObject testObj, List<GameObject> checkList) {
        return checkList.Contains(testObj);
	}

	/// <summary>
	/// Passes when two checks hold: the recounted level total over the type's gizmo categories is
	/// under the metadata's maximum, and the unsaved count passes the metadata's IsUnderQty.
	/// </summary>
	public static bool IsUnderMaxQty(VoxelMetadata vm) {
		int vCnt = GetVoxelCountBruteForce(vm.voxelType, vm.GizmoBlockCategories);
		int uCnt = GetUnsavedVoxelCount(vm.voxelType);
		return (vm.IsUnderMaxQty(vCnt)) && (vm.IsUnderQty(uCnt));
	}

	/// <summary>
	/// Room members other than the master may place only in build outposts, and no one places in an
	/// outpost while it is being played.
	/// </summary>
	public static bool CanPlaceSelectedConstructionPrefab(Vector3 worldPos, Quaternion rotation) {
		if (selectedConstructionType == VoxelType.invalid) { return false; }
		VoxelMetadata vMeta = VoxelMetadata.GetMeta(selectedConstructionType);

		if (!IsUnderMaxQty(vMeta)) { return false; }

		if (IsObserverInBuildMode() && !GameStateManager.IsBuildOutpost) { return false; }
        if (GameStateManager.IsBuildOutpost && GameStateManager.isBuildPlaying) { return false; }

        return (CanPlace(worldPos, rotation, selectedConstructionType, false, myVMD:vMeta));
	}

    public static bool IsObserverInBuildMode() {
        // True for any room member other than the master client.
        return PhotonNetwork.InRoom && !PhotonNetwork.IsMasterClient;
    }



	/// <summary>
	/// Post-increment: returns the current value and then advances, so from 1 the ids run 1, 2, 3.
	/// </summary>
	public static long AllocateVoxelId() {
		return voxelIDCounter++;
	}

	/// <summary>
	/// Scans every voxel under the level, inactive ones included, and takes the largest id among
	/// voxels created by the level. A maximum of 120 sets the counter to 121.
	/// </summary>
	public static long RecalculateVoxelIdCounter() {
		// They've all already loaded so we can just look at the set of voxels.
		VoxelData[] voxels = ConstructionGameStateManager.levelTransform.GetComponentsInChildren<VoxelData>(true);
		
		long maxValue = 0;
		foreach (VoxelData vd in voxels) {
            if (vd.createdByLevel) {
                if (vd.id > maxValue) {
                    maxValue = vd.id;
                }
            }
		}

		if (GameStateManager.IsBuildOutpost) { // BUILD OUTPOST does not get a different number id for each voxel after save
			voxelIDCounterAtLoadEnd = 0;
		}
		voxelIDCounter = maxValue + 1;
		return voxelIDCounter;
	}
	
	/// <summary>
	/// Runs on whichever instance calls it, and SpawnConstructionPrefab calls it directly. The
	/// CanPlace check runs only when playerUgid is -1, and it uses the metadata of
	/// selectedConstructionType. The id is allocated here once, and every client receives that same
	/// id.
	/// </summary>
	[PunRPC]
	public void CmdSpawnVoxel(Vector3 c, Quaternion rotation, VoxelType type, int playerUgid) {
		VoxelMetadata vMeta = VoxelMetadata.GetMeta(selectedConstructionType);
		if (!(playerUgid != -1 || CanPlace(c, rotation, type, false, myVMD: vMeta))) {
			Debug.LogError("Failed to place");
            return;
		}
		photonView.RPC("RPCSpawnVoxel", RpcTarget.All, true, c, rotation, type, AllocateVoxelId(), playerUgid);
	}

	/// <summary>
	/// Master-side target of SpawnUndoAddPrefab. The master allocates the id, and the block is
	/// broadcast with no owner (-1).
	/// </summary>
	[PunRPC]
	void CmdSpawnUndoAddVoxel(Vector3 c, Quaternion rotation, VoxelType type) {
		photonView.RPC("RPCSpawnVoxel", RpcTarget.All, true, c, rotation, type, AllocateVoxelId(), -1);
	}

	/// <summary>
	/// Runs on every client. In the placement tutorial step, the block is forced to a fixed spot
	/// and rotation. Placement is re-checked locally unless the admin tool is open or the user is
	/// an admin, so a client that sees the cell as occupied skips the block. The remaining steps
	/// instantiate, register and count it.
	/// </summary>
	[PunRPC]
	void RPCSpawnVoxel(Vector3 position, Quaternion rotation, VoxelType type, long voxelId, int ownerId) {
        GameObject prefab = SaveLoadManager.GetPrefabUpdate(ref type);
		VoxelData voxelData = prefab.GetComponent<VoxelData>();

		if (NUXManager.instance.target == NUXTarget.VoxelPlacementAssociation) {
			position = new Vector3(0, 3, 2);
			rotation = Quaternion.Euler(0, 90, 0);
			SingleMonoBehaviour<QuickPalette>.instance.SelectQuickItemByIndex(0);
		}

		if (!CanPlace(position, rotation, type, false, myVMD: voxelData.GetMeta()) && !SingleWindow<AdminTool>.instance.IsOpen && !LoginManager.isAdmin) {
			return;
		}

		// Keeps local allocation ahead of ids received from others. Example: receiving id 57 while
		// the counter is 40 moves the counter to 58.
		if (voxelId + 1 > voxelIDCounter) {
			voxelIDCounter = voxelId + 1;
		}

		GameObject voxelGameObject = Instantiate(prefab, position, rotation);
		voxelData = voxelGameObject.GetComponent<VoxelData>();

		// Once the placement tutorial target is complete, each further placement logs a
		// multi-build event.
		if (NUXManager.instance.isActive && NUXManager.instance.HasCompletedTarget(NUXTarget.VoxelPlacementAssociation)) {
            UGen.GALogTutEvent("tut_BuildMulti");
            // Logs a uniqueness event when this type differs from the one stored during the
            // tutorial.
            if (PlayerPrefs.GetInt(placedBlock, 0) != (int)voxelData.voxelType) {
				UGen.GALogTutEvent("tut_BuildMultiUnique");
			}
		}

		// On the placement tutorial step, records whether a gun mount was placed, stores the type
		// and advances the tutorial with this block as its target.
		if (NUXManager.instance.target == NUXTarget.VoxelPlacementAssociation) {
			UGen.GALogEvent(AnalyticsEvents.GizmoTutGunMountPlaced);

			if (voxelData.voxelType == VoxelType.gizmoGunMount) {
				UGen.GALogTutEvent("tut_6_GunMountInstalled");
				PlayerPrefs.SetInt(placedGunMount, 1);
			} else {
                UGen.GALogTutEvent("tut_6B_NonGunMountInstalled");
            }
			PlayerPrefs.SetInt(placedBlock, (int)voxelData.voxelType);
			NUXManager.instance.TryAdvanceTarget(NUXTarget.VoxelPlacementAssociation);
			NUXManager.nuxVoxelTarget = voxelGameObject.transform;
			SingleMonoBehaviour<CameraWeatherManager>.instance.CheckWeatherCondition();
		}

		// The animation starts before parenting; SetParent with worldPositionStays true keeps the
		// world pose.
		VoxelSpawnAnim(voxelGameObject.transform);
        voxelGameObject.transform.SetParent(GameStateManager.isStateConstruction ? ConstructionGameStateManager.level.transform : DestructionGameStateManager.levelTransform, true);
        VoxelMetadata meta = voxelData.GetMeta();
        // Adds the enlarged building-layer collider that CanPlace, selection and deletion raycasts
        // hit.
        UpdateBuildCollider(voxelGameObject, meta);

		RotationMode rotationMode = meta.rotationMode;  //unfortunate that this is not the same enumeration as in vox editor - take time to sync them?
		// Random rotation modes override the requested rotation with random 90 degree steps;
		// randomZ composes onto the existing rotation instead of replacing it.
		if (rotationMode == RotationMode.random) {
			voxelGameObject.transform.localRotation = u.Quat.RandomRotation90();
		} else if (rotationMode == RotationMode.randomY) {
			voxelGameObject.transform.localRotation = u.Quat.RandomRotationY90();
		} else if (rotationMode == RotationMode.randomZ) {
            voxelGameObject.transform.localRotation = voxelGameObject.transform.localRotation * u.Quat.RandomRotationZ90();
        }

		voxelData.SetId(voxelId);
		voxelData.SetOwner(ownerId);

		voxelData.OnPlaced();
		voxelData.ModeChanged(GameState.invalid);

		// Before outpost play starts, each client outlines its own blocks in yellow.
		if (GameStateManager.IsBuildOutpost && !GameStateManager.isBuildPlaying) {
			if (ownerId == LoginManager.ugid) {
                voxelGameObject.SetOutline(1, Color.yellow, true);
			}
		}

		AddToBlockConfiguration(ownerId, new BlockConfiguration(type, position, rotation, voxelId, ownerId));
		// Outpost only. The local player's ids join the eviction queue, and the owner's activity
		// time is refreshed for expiration. If the local player's cost now exceeds the cap, the
		// oldest queued blocks are removed.
		if (GameStateManager.IsBuildOutpost && allowBlockQueueReplacement) {
			if (ownerId == LoginManager.ugid) {
				buildingQueue.Add(voxelId);
			}
			if (!buildExpirationList.ContainsKey(ownerId)) {
				buildExpirationList.Add(ownerId, 0f);
			}
			buildExpirationList[ownerId] = Time.time;
			int ugid = LoginManager.ugid;
			int blockCost = GameStateManager.IsBuildOutpost ? GetCostedBlockCountByUgid(ugid) : GetCostedBlockCount();
			if (blockCost > GetMaxBlockCost()) {
				RemoveBlocksFromQueue(meta.cost, blockCost);
			}
		}

		if (GameStateManager.isGizmoBuild) {
            SingleMonoBehaviour<ConstructionGameStateManager>.instance.UpdateGizmoStats();
        }

        // The unsaved count and the delayed reset of the cost cache run for every spawned voxel,
        // including records replayed on a requesting client.
        IncreaseUnsavedVoxelCount(type);
        UpdateBlockCount();
	}

    /// <summary>
    /// Each axis of the metadata size is raised to at least 1 and then scaled by 1.9. Example: a
    /// size of (0.5, 2, 1) gives a box of (1.9, 3.8, 1.9), centred on the voxel offset.
    /// </summary>
    public static void UpdateBuildCollider(GameObject obj, VoxelMetadata meta) {
		GameObject voxelCollider = new GameObject();
		BoxCollider boxCollider = voxelCollider.AddComponent<BoxCollider>();
		Vector3 voxelSize = new Vector3(Mathf.Max(1,meta.voxelSize.x),Mathf.Max(1,meta.voxelSize.y),Mathf.Max(1,meta.voxelSize.z));
		boxCollider.size = voxelSize * 1.90f;//This makes it a little more constrained so easier to build around w/o to much hassle
		boxCollider.center = meta.voxelOffset;
		voxelCollider.transform.SetParent(obj.transform, false);
		voxelCollider.SetLayer(Layer.building, true);
	}

	static void UpdateBlockCount() {
		SingletonPhotonMonoBehaviour<ConstructionManager>.instance.StartCoroutine(UpdateBlockCountRoutine());
	}

	/// <summary>
	/// In a Unity coroutine, yielding an int waits one frame before the flag clears.
	/// </summary>
	static IEnumerator UpdateBlockCountRoutine() {
		yield return 2;
		costedBlockCountCached = false;
	}

	/// <summary>
	/// Stores the chosen block's scale before growing it to 1.2 times over one second. EndWobble
	/// restores exactly that stored scale, so the two calls must pair.
	/// </summary>
	public static void StartWobble() {
		if (chosenDeleteBlock == null) { return; }
		chosenDeleteBlockScale = chosenDeleteBlock.transform.localScale;
		var curveMove = chosenDeleteBlock.transform.ScaleTo(chosenDeleteBlockScale*1.2f, 1f, Axis.XYZ);
		curveMove.Ease(EvviNex.TRoutines.Curve.InSine);
		wobbleRoutine = curveMove.Start(true);
	}

	public static void EndWobble() {
		if (chosenDeleteBlock == null) { return; }
		wobbleRoutine.Stop();
		chosenDeleteBlock.transform.localScale = chosenDeleteBlockScale;
	}

	static TRoutine wobbleRoutine = TRoutine.Null;

    /// <summary>
    /// Scales from zero back to the stored scale over voxelSpawnTime with voxelSpawnCurve.
    /// </summary>
    void VoxelSpawnAnim(Transform tr) {
		Vector3 localScaleStore = tr.localScale;
		tr.localScale = Vector3.zero;
		var curveMove = tr.ScaleTo(localScaleStore, voxelSpawnTime, Axis.XYZ);
		curveMove.Ease(voxelSpawnCurve);
		curveMove.Start(true);
	}

	/// <summary>
	/// Bypasses the network and CmdSpawnVoxel: identity rotation, no owner, and an id supplied by
	/// the caller.
	/// </summary>
	public static void SpawnVoxelLocal(VoxelType type, Vector3 position, long id) {
		SingletonPhotonMonoBehaviour<ConstructionManager>.instance.RPCSpawnVoxel(position, Quaternion.identity, type, id, -1);
	}

	/// <summary>
	/// The local counters rise before the broadcast, whether or not placement later succeeds.
	/// </summary>
	public static void SpawnConstructionPrefab(Vector3 position, Quaternion rotation, VoxelType type, int playerUgid=-1) {
		voxelsPlaced++;
        IncreaseVoxelCount(type);
		SingletonPhotonMonoBehaviour<ConstructionManager>.instance.CmdSpawnVoxel(position, rotation, type, playerUgid);
	}

	/// <summary>
	/// Replays a recorded block on this client only, keeping its original id and owner.
	/// </summary>
	public static void SpawnConstructionPrefabLocal(BlockConfiguration blockConfig, int playerUgid=-1) {
		voxelsPlaced++;
		IncreaseVoxelCount(blockConfig.voxelType);
		SingletonPhotonMonoBehaviour<ConstructionManager>.instance.RPCSpawnVoxel(blockConfig.pos, blockConfig.rot, blockConfig.voxelType, blockConfig.blockId,playerUgid);
	}

    /// <summary>
    /// Sent to the master, so ids for undo re-adds are allocated on one machine.
    /// </summary>
    public static void SpawnUndoAddPrefab(Vector3 position, Quaternion rotation, VoxelType type) {
		voxelsPlaced++;
        IncreaseVoxelCount(type);
        SingletonPhotonMonoBehaviour<ConstructionManager>.instance.photonView.RPC("CmdSpawnUndoAddVoxel", RpcTarget.MasterClient, true, position, rotation, type);
	}

	/// <summary>
	/// Runs on every client. Non-admins cannot remove portal or commons portal blocks. The object
	/// is deactivated and unparented before Destroy, because Unity destroys at the end of the frame
	/// and a scan of the level's children later in the same frame would otherwise still see it.
	/// </summary>
	[PunRPC]
	public void RpcRemove(long id) {
		VoxelData vd = GameStateManager.GetVoxelData(id);
		if (vd==null) { return; }
        if (!LoginManager.isAdmin && (vd.GetMeta().voxelType==VoxelType.portal || vd.GetMeta().voxelType==VoxelType.commonsPortal)) { return; }
        MasterAudio.PlaySound3DAtVector3AndForget("removeBlock", vd.transform.position);
        // The destruction state keeps its own id table, and this entry is cleared in it.
        if (GameStateManager.isStateDestruction) {
			u.VoxelLevel.voxels[id] = null;
		}
		VoxelType type = vd.voxelType;
        vd.gameObject.SetActive(false);
		vd.transform.SetParent(null);
		Destroy(vd.gameObject);

        // Outpost only: the local player's id leaves the eviction queue, and the creator's
        // activity time is refreshed.
        if (GameStateManager.IsBuildOutpost && allowBlockQueueReplacement) {
			if (vd.creatorUgid == LoginManager.ugid) {
				buildingQueue.Remove(id);
			}
			if (!buildExpirationList.ContainsKey(vd.creatorUgid)) {
				buildExpirationList.Add(vd.creatorUgid, 0f);
			}
			buildExpirationList[vd.creatorUgid] = Time.time;
        }

		UpdateBlockCount();
		DecreaseUnsavedVoxelCount(type);

		// The remaining team markers recolour after one is removed.
		if (type == VoxelType.teamMarker)
			TeamMarkerVoxel.UpdateAllTeamMarkerColors();

		if (GameStateManager.isGizmoBuild) {
            SingleMonoBehaviour<ConstructionGameStateManager>.instance.UpdateGizmoStats();
        }
	}
	static void CmdRemove(long id) {
		SingletonPhotonMonoBehaviour<ConstructionManager>.instance.photonView.RPC("RpcRemove", RpcTarget.All, true, id);
	}
	/// <summary>
	/// Deletes a block and any linked partner: a moving platform's other end when otherPlatformId
	/// is non-zero, or a portal's paired portal, each through its own removal RPC. The palette tab
	/// refresh waits one frame.
	/// </summary>
	public static void Remove(GameObject constructionObj) {
		VoxelData vd = constructionObj.GetComponent<VoxelData>();
		if (vd) {
			voxelsRemoved++;
			EndWobble();
			if (vd.voxelType==VoxelType.movingPlatform || vd.voxelType==VoxelType.stickyMovingPlatform) {
				MovingPlatformVoxel platform = ((MovingPlatformVoxel)vd);
				if (platform.otherPlatformId != 0) {
					CmdRemove(platform.otherPlatformId);
				}
			} 
            if (vd.voxelType==VoxelType.portal) {
                PortalVoxelData platform = ((PortalVoxelData)vd);
                if (platform._otherPortal) {
                    CmdRemove(platform._otherPortal.id);
                }
            } 
            CmdRemove(vd.id);
            SingleMonoBehaviour<MobileConstructionController>.instance.TriggerBlockDestroyEffect(constructionObj.transform.position);
            SingletonPhotonMonoBehaviour<ConstructionManager>.instance.StartCoroutine(UpdateQuantities(vd));
            SingleMonoBehaviour<CameraWeatherManager>.instance.CheckWeatherCondition();
        } else {
			Debug.Log("Trying to remove <" + constructionObj.name + "> but no VoxelData!");
		}
	}
    static IEnumerator UpdateQuantities(VoxelData vd) {
        yield return 2;
        SingleMonoBehaviour<BuildPaletteController>.instance.UpdateTabState();
        
    }

	/// <summary>
	/// Update consumes this flag on its next frame, cancelling any placement or long delete begun
	/// by the dismissing tap.
	/// </summary>
	public static void SetJustDismissedPalette(bool justDismissed) {
		justDismissedPalette = justDismissed;
	}

	public static void ForceCanPlaceBlock(bool canPlace) {
		// Also cancels any long-press delete in progress.
		canPlaceBlock = canPlace;
		EndLongDelete();
	}

	public static void SetChosenDeleteBlock(GameObject _chosen) {
		chosenDeleteBlock = _chosen;
	}

    public static bool IsChosenDeleteBlock(VoxelData vd) {
        return vd && (vd.gameObject == chosenDeleteBlock);
    }

	/// <summary>
	/// Resets the whole long-press delete: flag, wobble, meter and chosen block. EndWobble runs
	/// before the chosen block is cleared, because it needs the block to restore its scale.
	/// </summary>
	public static void EndLongDelete() {
		canLongDelete = false;
		EndWobble();
		SingleMonoBehaviour<LongPressDeleteMeter>.instance.EndFill();
		chosenDeleteBlock = null;
	}

	/// <summary>
	/// Cancels a pending long delete once the pointer no longer rests on the chosen block.
	/// </summary>
	public static void CheckPickedForDelete() {
		if (chosenDeleteBlock == null) { return; }
		VoxelData picked = PickBlock(SingleMonoBehaviour<CameraManager>.instance.ScreenPointToRay(Input.mousePosition));
		if (picked == null || picked.gameObject != chosenDeleteBlock) {
			EndLongDelete();
		}
	}

	static bool IsPointerOverUIObject() {
		PointerEventData eventData = new PointerEventData(EventSystem.current);
		eventData.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
		List<RaycastResult> results = new List<RaycastResult>();
		EventSystem.current.RaycastAll(eventData, results);
		return results.Count > 0;
	}

	public static bool preventLongPress {
		get {
			// Long-press deletion is off in the select, delete and eyedropper tools.
			return isSelectState || isDeleteState || isEyedropperState;
		}
	}

	/// <summary>
	/// Each frame hides the preview, lets the master expire idle outpost builders, then runs the
	/// touch gesture. A press records the position and time and may arm hold-to-delete on the
	/// pressed block. Moving past dragThreshold cancels placement, and holding past
	/// delTimeThreshold on the same block deletes it with an undo entry. A release that may still
	/// place either eyedrops or places through ProcessConstruction.
	/// </summary>
	void Update() {
		EnablePlaceHolderBlock(false);
		// Only the master sweeps expirations, so removal RPCs for idle builders come from one
		// client.
		if (GameStateManager.IsBuildOutpost && PhotonNetwork.IsMasterClient && Time.time > expirationTarget) {
			CheckExpirations();
			expirationTarget = Time.time + expirationRefresh;
		}
		if (!inBuildMode || isMoveState || !GameStateManager.isStateConstruction || CameraManager.isThirdPerson) { return; }

		if (justDismissedPalette) {
			justDismissedPalette = false;
			canPlaceBlock = false;
			EndLongDelete();
			return;
		}
		// With no active touch, any pending long delete and placement are dropped and the frame
		// ends; later branches read touch 0.
		if (Input.touchCount == 0) {
			EndLongDelete();
			canPlaceBlock = false;
			return;
		}
		// A touch over UI, tested three ways, cancels the gesture for this frame.
		if (EventSystem.current.IsPointerOverGameObject(Input.GetTouch(0).fingerId) || EventSystem.current.IsPointerOverGameObject(0) || EventSystem.current.IsPointerOverGameObject()) {
			canPlaceBlock = false;
			EndLongDelete();
			return;
		}
		CheckPickedForDelete();

		if (!UGen.IsMouseOverUI() && CameraManager.isFree) {
			if (Input.GetKeyDown(KeyCode.X) && !inBuildMode && GameStateManager.isStateConstruction) {
				inBuildMode = true;
			}
			if (Input.GetMouseButtonDown(0)) {
				mouseDownPos = Input.mousePosition;
				caughtMouseButtonDown = true;
				canPlaceBlock = true;
				VoxelData pressedBlock = PickBlock(SingleMonoBehaviour<CameraManager>.instance.ScreenPointToRay(Input.mousePosition));
				// Only a press with fewer than two touches, landing on a block, arms the long
				// delete.
				if (!preventLongPress && Input.touchCount < 2 && pressedBlock) {
					SetChosenDeleteBlock(pressedBlock.gameObject);
					canLongDelete = true;
					deleteTimestamp = Time.time;
					StartWobble();
					SingleMonoBehaviour<LongPressDeleteMeter>.instance.StartFill(delTimeThreshold);
				}
				tapTimestamp = Time.time;
			}
			if (Input.GetMouseButton(0) && caughtMouseButtonDown) {
				// Example: with dragThreshold at 32, a pointer that moves 40 pixels from the press
				// point turns the tap into a drag and cancels placement.
				if (((Vector2)Input.mousePosition - mouseDownPos).magnitude > dragThreshold) {
					canPlaceBlock = false;
					if (!isInLongPress) {
						EndLongDelete();
					}
				} else if (canLongDelete && Time.time > deleteTimestamp + delTimeThreshold) {
					VoxelData heldBlock = PickBlock(SingleMonoBehaviour<CameraManager>.instance.ScreenPointToRay(Input.mousePosition));
					if (IsChosenDeleteBlock(heldBlock)) {
						UndoStack.PushUndo(new UndoStack.BoxAction(heldBlock.gameObject, false));
						Remove(heldBlock.gameObject);
						deleteTimestamp = Time.time;
					}
					canPlaceBlock = false;
					EndLongDelete();
				}
			}
			if (Input.GetMouseButtonUp(0)) {
				if (canPlaceBlock) {
					float releaseTime = Time.time;
					if (buildState == BuildState.Eyedropper) {
						VoxelData pickedBlock = PickBlock(SingleMonoBehaviour<CameraManager>.instance.ScreenPointToRay(Input.mousePosition));
						if (pickedBlock) {
							ProcessEyedropper(pickedBlock.GetMeta());
						}
					} else if (!canLongDelete || releaseTime < tapTimestamp + delTimeThreshold) {
						ProcessConstruction((Vector2)Input.mousePosition, true, false);
					}
				}
				isInLongPress = false;
				EndLongDelete();
			}
			// Shift plus scroll turns the preview in 90 degree steps. Example: yaw 90 with scroll
			// 1 becomes round(1 + 1) times 90, which is 180.
			if (UGen.IsShiftPressed() && placeholderBlock) {
				float scroll = Input.mouseScrollDelta.y;
				Vector3 euler = placeholderBlock.transform.rotation.eulerAngles;
				euler.y = Mathf.Round(euler.y / 90f + scroll) * 90f;
				placeholderBlockRotation = Quaternion.Euler(euler);
				placeholderBlock.transform.rotation = Quaternion.Euler(euler);
			}
		} else {
			// Losing the free camera or moving over UI forgets the press, so drag and hold checks
			// stop until the next press.
			caughtMouseButtonDown = false;
		}
	}

	public static void ProcessPaint() {
		SetBuildState(BuildState.Paint);
		// Aims along the build ray with the shorter 16 unit reach.
		ProcessConstruction(SingleMonoBehaviour<CameraManager>.instance.GetBuildRay(), true, false, rayRange);
	}

	public static void ProcessDelete() {
		SetBuildState(BuildState.Delete);
		ProcessConstruction(SingleMonoBehaviour<CameraManager>.instance.GetBuildRay(), true, false, rayRange);
	}

	public static void ProcessEyedropper() {
		SetBuildState(BuildState.Eyedropper);
		// A negative range such as -16 takes PickBlock's 256 unit default.
		VoxelData picked = PickBlock(SingleMonoBehaviour<CameraManager>.instance.GetBuildRay(), -16f);
		if (picked) {
			ProcessEyedropper(picked.GetMeta());
		}
	}

	/// <summary>
	/// Copies a block's type: shows it in the palette preview, selects it for painting and switches
	/// the mobile controller back to Paint.
	/// </summary>
	internal static void ProcessEyedropper(VoxelMetadata vd) {
		if (vd == null) {
			Debug.LogError("Incoming VoxelMetadata is null!");
			return;
		}
		SingleMonoBehaviour<BuildPaletteController>.instance.SetBlockPreview(vd);
		SelectConstructionPrefab(vd.voxelType);
		SingleMonoBehaviour<MobileConstructionController>.instance.SetBuildState(BuildState.Paint);
	}

	/// <summary>
	/// Any negative range falls back to 256 units. Returns the VoxelData on the hit collider's own
	/// object, or null.
	/// </summary>
	public static VoxelData PickBlock(Ray camRay, float range = -1f) {
		float maxDistance = range < 0f ? 256f : range;
		RaycastHit hit;
		if (Physics.Raycast(camRay, out hit, maxDistance, Layer.constructionLayersMask)) {
			return hit.collider.gameObject.GetComponent<VoxelData>();
		}
		return null;
	}

	/// <summary>
	/// Probes a sphere of radius 0.45 at the hit object. A single building hit selects that block,
	/// unless it belongs to someone else in an outpost. Several hits are added to the selection and
	/// listed in the overlap menu.
	/// </summary>
	static void DoSelectionLogic(GameObject _selectionObj) {
		int layerMask = Layer.buildingMask;
		Collider[] hits = Physics.OverlapSphere(_selectionObj.transform.position, 0.45f, layerMask);
		if (hits == null || hits.Length < 1) { return; }
		if (hits.Length == 1) {
			// In Paint state the collider itself is taken, otherwise its parent.
			GameObject go = buildState == BuildState.Paint ? hits[0].gameObject : hits[0].transform.parent.gameObject;
			VoxelData vd = go.GetComponent<VoxelData>();
			if (GameStateManager.IsBuildOutpost && !IsMine(vd)) { return; }
			if (go && go.layer != Layer.terrain) {
				if (SingleMonoBehaviour<SelectionStateManager>.instance.isPhaseSelect || SingleMonoBehaviour<SelectionStateManager>.instance.isPhaseMenu) {
					SelectBlock(go);
				}
			}
			return;
		}
		SelectBlocksAdditive(hits);
		SingleMonoBehaviour<SelectionOverlapMenu>.instance.Open(hits);
	}

	internal static void ProcessConstruction(Vector2 mouseC, bool trigger, bool isDragging, float range = -1f) {
		ProcessConstruction(SingleMonoBehaviour<CameraManager>.instance.ScreenPointToRay(mouseC), trigger, isDragging, range);
	}

	/// <summary>
	/// Single entry point for every tool. It raycasts against the construction layers while
	/// painting and against the enlarged building colliders otherwise, and derives a grid cell one
	/// unit out along the hit normal. It then dispatches on selection phase and tool: replace,
	/// select, eyedrop, rotate, remove or place. Unless an outpost ownership check returns early,
	/// hover outlines and palette tab state refresh on every call, hit or not.
	/// </summary>
	internal static void ProcessConstruction(Ray camRay, bool trigger, bool isDragging, float range = -1f) {
		if (buildState == BuildState.None) { return; }
		if (NetworkManager.isBuildObserver) { return; }

		GameObject highlightObj = null;
		newColor = Color.black;
		int layerMask = (buildState == BuildState.Paint && !IsInRemoveMode()) ? Layer.constructionLayersMask : Layer.buildingMask;
		float maxDistance = range < 0f ? 256f : range;
		bool shiftedPlacement = false;
		RaycastHit hit;
		if (Physics.Raycast(camRay, out hit, maxDistance, layerMask)) {
			Debug.DrawLine(camRay.origin, hit.point, Color.red);
			// Building colliders live on a child object, so its parent holds the VoxelData.
			GameObject hitObj = (buildState == BuildState.Paint && !IsInRemoveMode()) ? hit.collider.gameObject : hit.collider.transform.parent.gameObject;
			Vector3 placePos = Grid.GetWorldPosAlignedToGrid(hit.point + hit.normal * 1f);
			// When not removing or rotating, tries the cell itself and then its six neighbours two
			// units away, taking the first one CanPlace accepts; while dragging, only the cell
			// itself is tried. Example: if the hit cell is occupied but the one above is free, the
			// block goes to placePos + (0, 2, 0) and the placement is marked shifted.
			if (!IsInRemoveMode() && !IsInRotateMode()) {
				Vector3[] offsets = new Vector3[] {Vector3.zero, Vector3.up, Vector3.down, Vector3.back, Vector3.forward, Vector3.left, Vector3.right};
				foreach (Vector3 offset in offsets) {
					Vector3 candidate = placePos + offset * 2f;
					if (CanPlace(candidate, placeholderBlock.transform.rotation, selectedConstructionType, false, null, UGen.GetMeta(selectedConstructionType))) {
						if (offset != Vector3.zero) {
							shiftedPlacement = true;
						}
						placePos = candidate;
						break;
					}
					if (isDragging) { break; }
				}
			}

			if (hitObj) {
				if (GameStateManager.isStateConstruction || GameStateManager.isStateDestruction) {
					if (inBuildMode) {
						VoxelData hitVD = hitObj.GetComponent<VoxelData>();
						if (SingleMonoBehaviour<SelectionStateManager>.instance.isPhaseChoose) {
							// In the choose phase, tapping a selected block sets it as the block
							// to be replaced and builds the replace list from its type.
							if (trigger && hitObj && hitObj.layer != Layer.terrain && SelectedBlockList.Contains(hitObj)) {
								SingleMonoBehaviour<BuildSelectionConfirm>.instance.SetBeforeBlock(hitObj.GetComponent<VoxelData>().GetMeta());
								SingleMonoBehaviour<SelectionStateManager>.instance.SetReplaceList(hitObj.GetVoxelType());
							}
						} else if (IsInSelectMode()) {
							if (trigger && hitObj && hitObj.layer != Layer.terrain && (SingleMonoBehaviour<SelectionStateManager>.instance.isPhaseSelect || SingleMonoBehaviour<SelectionStateManager>.instance.isPhaseMenu)) {
								DoSelectionLogic(hitObj);
							}
						} else if (IsInEyedropperMode()) {
							if (trigger) {
								VoxelData pickedVD = hitObj.GetComponent<VoxelData>();
								if (pickedVD) {
									ProcessEyedropper(pickedVD.GetMeta());
								}
							}
						} else if (IsInRotateMode()) {
							// Outposts limit rotating and deleting to the user's own blocks; this
							// return skips the hover outline update.
							if (GameStateManager.IsBuildOutpost && !IsMine(hitVD)) { return; }
							if (hitObj && hitObj.layer != Layer.terrain) {
								highlightObj = hitObj;
								newColor = Color.blue;
							}
							if (trigger && hitObj && hitObj.GetComponent<VoxelData>()) {
								MasterAudio.PlaySound3DAtVector3AndForget("placeBlock", hitObj.transform.position);
								ApplyRotation(hitObj);
							}
						} else if (IsInRemoveMode() && SingleMonoBehaviour<SelectionStateManager>.instance.isPhaseMenu) {
							if (GameStateManager.IsBuildOutpost && !IsMine(hitVD)) { return; }
							if (hitObj && hitObj.layer != Layer.terrain) {
								highlightObj = hitObj;
								newColor = Color.red;
							}
							if (trigger && hitObj && hitVD && CanDelete(hitVD)) {
								UndoStack.PushUndo(new UndoStack.BoxAction(hitObj, false));
								Remove(hitObj);
							}
						} else if (placeholderBlock != null) {
							placeholderBlock.transform.rotation = OrientTowardCamera(placeholderBlockRotation, UGen.GetMeta(selectedConstructionType));
							if (CanPlaceSelectedConstructionPrefab(placePos, placeholderBlock.transform.rotation)) {
								placeholderBlock.transform.position = placePos;
								EnablePlaceHolderBlock(true);
								if (placeholderBlock) {
									placeholderBlockTarget = placePos;
								}
								// A tap places. A drag places only on the master client, only when
								// the hit object's position differs from the last spawned cell,
								// and only when the cell was not shifted to a neighbour.
								if (trigger || (isDragging && hitObj.transform.position != lastCreatedPosition && !shiftedPlacement && PhotonNetwork.IsMasterClient)) {
									// Over the limit, an undo sound plays and nothing spawns.
									if (!IsBlockWithinLimits(selectedConstructionType)) {
										MasterAudio.PlaySoundAndForget("undo");
									} else {
										Vibration.Vibrate(100);
										UndoStack.PushUndo(new UndoStack.BoxAction(placePos, placeholderBlock.transform.rotation, selectedConstructionType));
										// The placement tutorial step spawns with identity
										// rotation.
										Quaternion spawnRotation = NUXManager.instance.target == NUXTarget.VoxelPlacementAssociation ? Quaternion.Euler(0, 0, 0) : placeholderBlock.transform.rotation;
										SpawnConstructionPrefab(placePos, spawnRotation, selectedConstructionType, LoginManager.ugid);
										PlaceBlockAnalytics(selectedConstructionType);
										lastCreatedPosition = placePos;
									}
								}
							}
						}
					}
				}
			}
		}

		// Outlines move only when the hover target changes: the old target is cleared, and the new
		// one gets a width-4 outline in newColor.
		if (colorChanged != highlightObj) {
			if (colorChanged) {
				colorChanged.ClearOutline();
			}
			colorChanged = highlightObj;
			if (colorChanged) {
				colorChanged.SetOutline(4, newColor, true);
			}
		}
		BuildPaletteGroup.CurrentGroup.RefreshTabState();
	}

	/// <summary>
	/// Snaps the camera's heading to the nearest quarter turn, adds 180 degrees, then applies the
	/// metadata's rotation offset. Camera forward (0,0,1) gives yaw 180, and (1,0,0) gives 270.
	/// </summary>
	static Quaternion OrientTowardCamera(Quaternion rot, VoxelMetadata meta) {
		Vector3 camForward = SingleMonoBehaviour<CameraManager>.instance.transform.forward;
		float yaw = Mathf.Round((-Mathf.Atan2(camForward.z, camForward.x) * Mathf.Rad2Deg + 90f) / 90f) * 90f + 180f;
		return Quaternion.AngleAxis(yaw, Vector3.up) * Quaternion.Euler(meta.worldspaceRotationOffset);
	}

	/// <summary>
	/// Turns a block by 90 degrees and snaps it to a cardinal orientation. Rotating platforms turn
	/// about the horizontal axis nearest the camera's view direction; everything else turns about
	/// world up. The undo entry records the same position with the old and new rotations.
	/// </summary>
	static void ApplyRotation(GameObject hitObj) {
		VoxelType hitType = hitObj.GetVoxelType();
		bool isRotatingPlatform = hitType == VoxelType.rotatingPlatform;
		if (hitType == VoxelType.gizmoGunMount) {
			if (NUXManager.instance.target == NUXTarget.VoxelRotationAssociation) {
				UGen.GALogEvent("GizmoTutGunMountRotated", AnalyticsEventFlags.None);
			}
			NUXManager.instance.TryAdvanceTarget(NUXTarget.VoxelRotationAssociation);
		}

		Vector3 axis = Vector3.up;
		if (isRotatingPlatform) {
			Vector3 camForward = SingleMonoBehaviour<CameraManager>.instance.transform.forward;
			camForward.y = 0f;
			if (Mathf.Abs(camForward.z) > Mathf.Abs(camForward.x)) {
				camForward.x = 0f;
			} else {
				camForward.z = 0f;
			}
			axis = camForward.normalized;
		}
		Vector3 position = hitObj.transform.position;
		Quaternion oldRotation = hitObj.transform.rotation;
		Quaternion newRotation = u.Quat.AlignToCardinal(Quaternion.AngleAxis(90f, axis) * oldRotation);
		hitObj.transform.rotation = newRotation;
		UndoStack.PushUndo(new UndoStack.MoveAction(position, oldRotation, position, newRotation));
	}

    public static bool IsInRemoveMode() {
		// Remove mode applies when no type is selected, while X is held, or in the Delete state.
		return selectedConstructionType == VoxelType.invalid ||
			Input.GetKey(KeyCode.X) ||
			buildState == BuildState.Delete;
	}

    public static bool IsInRotateMode() {
        // Also true while the static isInRotateMode flag is set.
        return isInRotateMode || buildState == BuildState.Rotate;
    }

	public static bool IsInSelectMode() {
		return buildState == BuildState.Select;
    }

	public static bool IsInEyedropperMode() {
		return buildState == BuildState.Eyedropper;
	}

	public static void SelectBlock(GameObject _selectedBlock) {

        // Non-admins cannot select portal or commons portal blocks.
        if (!LoginManager.isAdmin && (_selectedBlock.GetComponent<VoxelData>().GetMeta().voxelType==VoxelType.portal || _selectedBlock.GetComponent<VoxelData>().GetMeta().voxelType==VoxelType.commonsPortal)) { return; }

        SingleMonoBehaviour<SelectionStateManager>.instance.SetPhaseMenu();
        // Tapping an unselected block selects it and opens a 0.25 s window. A second tap on the
        // same block inside that window floods the selection across touching blocks of the same
        // type and records the added blocks as one undo group. A later tap deselects the block.
        if (SelectedBlockList.Contains(_selectedBlock)) {
			if (lastSelectedBlock == _selectedBlock && Time.time < selectCooldown) {
				AddContiguousToSelectedBlockList(_selectedBlock);
				selectedUndoQueue.Push(new List<GameObject>(contiguousBlockList));
			} else {
				RemoveFromSelectedBlockList(_selectedBlock);
			}
			lastSelectedBlock = null;
		} else {
			AddToSelectedBlockList(_selectedBlock);
	        lastSelectedBlock = _selectedBlock;
			selectCooldown = Time.time + selectDoubleTapThreshold;
			searchedBlockList.Clear();
			contiguousBlockList.Clear();
		}
	}
	/// <summary>
	/// Replaces the selection with the given objects, skipping duplicates.
	/// </summary>
	public static void SelectBlocks(GameObject[] _selectedBlocks) {
		DeselectAll();
		for (int i = 0; i < _selectedBlocks.Length; i++) {
			if (!SelectedBlockList.Contains(_selectedBlocks[i])) {
				AddToSelectedBlockList(_selectedBlocks[i]);
			}
		}
	}

	/// <summary>
	/// The collider form selects the collider objects themselves, not their parents.
	/// </summary>
	public static void SelectBlocks(Collider[] _selectedBlocks) {
		DeselectAll();
		for (int i = 0; i < _selectedBlocks.Length; i++) {
            if (!SelectedBlockList.Contains(_selectedBlocks[i].gameObject)) {
				AddToSelectedBlockList(_selectedBlocks[i].gameObject);
			}
        }
	}

	/// <summary>
	/// Adds each hit's parent block through SelectBlock, skipping blocks already selected and, in
	/// outposts, blocks owned by others.
	/// </summary>
	public static void SelectBlocksAdditive(Collider[] hits) {
		for (int i = 0; i < hits.Length; i++) {
            GameObject go = hits[i].transform.parent.gameObject;
			VoxelData vd = go.GetComponent<VoxelData>();
            if (GameStateManager.IsBuildOutpost && !IsMine(vd)) { continue; }
            if (!SelectedBlockList.Contains(go)) {
                if (go && go.layer != Layer.terrain) {
                    if (SingleMonoBehaviour<SelectionStateManager>.instance.isPhaseSelect || SingleMonoBehaviour<SelectionStateManager>.instance.isPhaseMenu) {
                        SelectBlock(go);
                    }
                }
            }
        }
	}

    public static void AddToSelectedBlockListPublic(GameObject _selectedBlock) {
        AddToSelectedBlockList(_selectedBlock);
    }

    /// <summary>
    /// Each direct addition pushes its own one-block undo group. The contiguous flood fill passes
    /// false and pushes one group for the whole fill afterwards. The block also gets a cyan
    /// outline, and the selection panel opens.
    /// </summary>
    static void AddToSelectedBlockList(GameObject _selectedBlock, bool addToQueue = true) {
        if (SelectedBlockList.Contains(_selectedBlock)) { return; }

        if (addToQueue) {
            selectedUndoQueue.Push(new List<GameObject>() {_selectedBlock});
        }
        SelectedBlockList.Add(_selectedBlock);
        _selectedBlock.SetOutline(4, selectedOutlinecolor, true);

        SingleMonoBehaviour<BuildSelectionController>.instance.RefreshBlockCount();
        if (SingleMonoBehaviour<BuildSelectionController>.instance) { SingleMonoBehaviour<BuildSelectionController>.instance.ShowIfNotOpen(); }
    }

    /// <summary>
    /// Undo stack of groups of blocks added together; UndoSelection pops one group at a time.
    /// </summary>
    private static Stack<List<GameObject>> selectedUndoQueue = new Stack<List<GameObject>>();
    /// <summary>
    /// Blocks the current flood fill has visited, which stops it revisiting them; cleared on each
    /// fresh selection.
    /// </summary>
    private static List<GameObject> searchedBlockList = new List<GameObject>();
    /// <summary>
    /// Blocks the current flood fill newly added; they form its undo group.
    /// </summary>
    private static List<GameObject> contiguousBlockList = new List<GameObject>();
	private static GameObject lastSelectedBlock = null;
	private static float selectCooldown = 0f;
	/// <summary>
	/// Seconds within which a second tap on the same block triggers contiguous selection.
	/// </summary>
	private static float selectDoubleTapThreshold = 0.25f;
	private static Color selectedOutlinecolor = Color.cyan;
	private static bool justDismissedPalette = false;
	private static Color newColor = Color.black;
	private static GameObject chosenDeleteBlock = null;
	private static Vector3 chosenDeleteBlockScale = Vector3.one;
	private static bool canPlaceBlock = false;
	private static bool canLongDelete = false;
	private static bool isInLongPress = false;
	private static float tapTimestamp = 0f;
	private static float deleteTimestamp = 0f;
	/// <summary>
	/// Hold time for a long-press delete; quickDeleteTimeThreshold applies while isInLongPress is
	/// set.
	/// </summary>
	public static float normalDeleteTimeThreshold = 0.4f;
	public static float quickDeleteTimeThreshold = 0.2f;

	/// <summary>
	/// Recursive flood fill. It marks the block as searched and adds it, then probes spheres of
	/// radius 0.75 two units away along each axis on the cube layer and recurses into hits of the
	/// same voxel type. Blocks selected before the fill are walked through but left out of
	/// contiguousBlockList, so undoing the group keeps them selected.
	/// </summary>
	static void AddContiguousToSelectedBlockList(GameObject _selectedBlock) {
		if (searchedBlockList.Contains(_selectedBlock)) { return; }

		searchedBlockList.Add(_selectedBlock);

		if (!SelectedBlockList.Contains(_selectedBlock)) {
			contiguousBlockList.Add(_selectedBlock);
		}

		VoxelData vd = _selectedBlock.GetVoxelData();
        AddToSelectedBlockList(_selectedBlock, false);

        Vector3[] dir = new Vector3[] {Vector3.up, Vector3.down, Vector3.left, Vector3.right, Vector3.forward, Vector3.back};
        Vector3 targetPos = vd.transform.position;
        for (int i = 0; i < dir.Length; i++) {
            Collider[] hits = Physics.OverlapSphere(targetPos + (dir[i] * 2f), .75f, Layer.cubeMask);
			for (int j = 0; j < hits.Length; j++) {
				VoxelData hit = hits[j].GetComponent<VoxelData>();
                if (!hit || hit.voxelType!=vd.voxelType) { continue; }
                AddContiguousToSelectedBlockList(hit.gameObject);
            }
        }
	}

	public static void RemoveFromSelectedBlockListPublic(GameObject _selectedBlock) {
        RemoveFromSelectedBlockList(_selectedBlock);
    }

	/// <summary>
	/// When the last block is removed, the selection returns to its select phase and the panel
	/// hides without clearing its stack.
	/// </summary>
	static void RemoveFromSelectedBlockList(GameObject _selectedBlock) {
		SelectedBlockList.Remove(_selectedBlock);
		_selectedBlock.ClearOutline();

        SingleMonoBehaviour<BuildSelectionController>.instance.RefreshBlockCount();
        if (SingleMonoBehaviour<BuildSelectionController>.instance && SelectedBlockList.Count < 1) {
	        SingleMonoBehaviour<SelectionStateManager>.instance.ResetToPhaseSelect();
            SingleMonoBehaviour<BuildSelectionController>.instance.HideIfOpen(false); // pass false so the stack is not cleared.
        }
	}

	/// <summary>
	/// Deselects the most recent group pushed by a selection or a flood fill.
	/// </summary>
	public static void UndoSelection() {
		if (selectedUndoQueue.Count < 1) { return; }
		List<GameObject> removeList = selectedUndoQueue.Pop();
		for (int i = 0; i < removeList.Count; i++) {
            RemoveFromSelectedBlockList(removeList[i]);
		}
	}

	/// <summary>
	/// Clears the outlines, the selection and its undo history.
	/// </summary>
	public static void DeselectAll() {
		for (int i = 0; i < SelectedBlockList.Count; i++) {
			if (SelectedBlockList[i] != null) {
				SelectedBlockList[i].ClearOutline();
			}
		}
		

		SelectedBlockList.Clear();
        selectedUndoQueue.Clear();
        if (SingleMonoBehaviour<BuildSelectionController>.instance) { SingleMonoBehaviour<BuildSelectionController>.instance.HideIfOpen(false); }// pass false so the stack is not cleared.
    }

    public static int GetSelectedBlockCost() {
        return ComputerBlockCost(SelectedBlockList);
    }

	/// <summary>
	/// Move and copy both hand the selection manager a pivot at the grid-aligned centre of the
	/// selection.
	/// </summary>
	public static void MoveBlockSelection() {
		MasterAudio.PlaySoundAndForget("copy");

		Vector3 pivot = GetSelectedPivot();
		SingleMonoBehaviour<SelectionStateManager>.instance.StartMove(pivot, SelectedBlockList);
	}

	public static void CopyBlockSelection() {
		MasterAudio.PlaySoundAndForget("copy");

		Vector3 pivot = GetSelectedPivot();
		SingleMonoBehaviour<SelectionStateManager>.instance.StartPaste(pivot, SelectedBlockList);
	}

	public static void RotateBlockSelection(float direction=1f) {
	}

	public static void FillBlockSelection() {
	}

	/// <summary>
	/// Clears the replace previews and enters the choose phase, where ProcessConstruction picks the
	/// block to replace.
	/// </summary>
	public static void ReplaceBlockSelection() {
		SingleMonoBehaviour<BuildSelectionConfirm>.instance.ClearReplaceBlockPreviews();
		SingleMonoBehaviour<SelectionStateManager>.instance.SetPhaseChoose();
    }

	public static void SaveBlockSelection() {
	}

	/// <summary>
	/// Removes blocks from the end backwards, then records one undo entry for the whole selection
	/// before clearing it.
	/// </summary>
	public static void DeleteBlockSelection() {
        for (int i = SelectedBlockList.Count - 1; i >= 0; i--) {
            Remove(SelectedBlockList[i]);
        }
		UndoStack.PushUndo(new UndoStack.BoxAction(SelectedBlockList.ToArray(), false));
        DeselectAll();

        SingleMonoBehaviour<SelectionStateManager>.instance.ResetToPhaseSelect();
    }

	static Vector3 GetSelectedPivot() {
		return Grid.GetWorldPosAlignedToGrid(UGen.GetCenter(selectedBlockList));
	}
    
    /// <summary>
    /// Broadcast to every client; each one acts only in the destruction state, marking the ammo as
    /// fired and setting its durability to 1.
    /// </summary>
    public static void CmdCatapultAmmoFired(long voxelId) {
        SingletonPhotonMonoBehaviour<ConstructionManager>.instance.photonView.RPC("RPCCatapultAmmoFired", RpcTarget.All, false, voxelId);
    }

    [PunRPC]
    void RPCCatapultAmmoFired(long voxelId) {
        if (!GameStateManager.isStateDestruction) { return; }

        CatapultAmmoVoxel vd = DestructionGameStateManager.GetVoxelData(voxelId) as CatapultAmmoVoxel;
        if (!vd) return;

        vd.firedFromCatapult = true;
        vd.currentDurability = 1;
    }

    /// <summary>
    /// Applies a throw seen on another client: frees the voxel, copies its pose and velocities,
    /// wakes its body and credits the sender's actor number as the last hitter. Inactive voxels are
    /// ignored.
    /// </summary>
    [PunRPC]
	void RpcSyncVoxelRigidBody(long id, Vector3 position, Quaternion rotation, Vector3 velocity, Vector3 angularVelocity, PhotonMessageInfo mi) {
        if (!GameStateManager.isStateDestruction) { return; }

        VoxelData vd = DestructionGameStateManager.GetVoxelData(id);
		if (vd==null) { return; }
		GameObject vdGameObject = vd.gameObject;
		if (!vdGameObject.activeInHierarchy) return;

		vd.SetFree(false, false);
		Rigidbody rb = vd.rb;

		vdGameObject.transform.position = position;
		vdGameObject.transform.rotation = rotation;

		if (rb) {
			rb.velocity = velocity;
			rb.angularVelocity = angularVelocity;
			rb.WakeUp();
		}

		vd.lastHitBy = mi.Sender.ActorNumber;

        MasterAudio.PlaySound3DAtVector3AndForget("blockThrow", position);
    }

	/// <summary>
	/// Sends this client's physics state to the others. A voxel without a rigidbody is first freed,
	/// unless it is part of a gizmo; if it still has none, the sync is abandoned with an error.
	/// </summary>
	public static void CmdSyncVoxelRigidBody(VoxelData vd) {
        if (!GameStateManager.isStateDestruction) { return; }

        Rigidbody rb;
		if (vd==null) { return; }
		rb = vd.rb;
		if (rb==null) {
			if (vd.isInGizmo) { return; }
			vd.SetFreeInternal(false); //its really not part of the gizmo so take it out
			rb = vd.rb;
			if (rb==null) {
				Debug.LogError("Bad Kinematic flags");
				return;
			}
		}

		SingletonPhotonMonoBehaviour<ConstructionManager>.instance.photonView.RPC("RpcSyncVoxelRigidBody", RpcTarget.Others, false, vd.id, vd.transform.position, vd.transform.rotation, rb.velocity, rb.angularVelocity);
	}

	/// <summary>
	/// Pins a voxel at a pose on every client, first dropping it from the local VR hand;
	/// always-dynamic voxels keep their physics.
	/// </summary>
	[PunRPC]
	void RpcFreezeVoxel(long id, Vector3 position, Quaternion rotation) {
        if (!GameStateManager.isStateDestruction) { return; }

        VoxelData vd = DestructionGameStateManager.GetVoxelData(id);
		if (vd==null) { return; }
		GameObject vdGameObject = vd.gameObject;
		if (!vdGameObject.activeInHierarchy) return;
		NVRPlayer.Instance.DropIfHolding(vdGameObject);
		if (!vd.isAlwaysDynamic) {
			vd.SetFixed(false); //should we not fix set for things that are always dynamic? e.g. gun ammo, projectiles
		}
		vdGameObject.transform.position = position;
		vdGameObject.transform.rotation = rotation;

        MasterAudio.PlaySound3DAtVector3AndForget("blockGrab", position);
	}

	public static void CmdFreezeVoxel(VoxelData vd, Vector3 position, Quaternion rotation) {
        if (!GameStateManager.isStateDestruction) { return; }

        SingletonPhotonMonoBehaviour<ConstructionManager>.instance.photonView.RPC("RpcFreezeVoxel", RpcTarget.All, false, vd.id, position, rotation);		
	}

	[PunRPC]
	void RpcRespawnVoxel(long id) {
        if (!GameStateManager.isStateDestruction) { return; }

        VoxelData vd = DestructionGameStateManager.GetVoxelData(id);
		if (vd==null) { return; }
		vd.DoRespawnOnClient();
	}

    /// <summary>
    /// Respawns locally at once, then asks the other clients to do the same.
    /// </summary>
    public static void CmdRespawnVoxel(VoxelData vd) {
        if (!GameStateManager.isStateDestruction) { return; }

		vd.DoRespawnOnClient(); // immedidate local response
		SingletonPhotonMonoBehaviour<ConstructionManager>.instance.photonView.RPC("RpcRespawnVoxel", RpcTarget.Others, false, vd.id);		
	}

    /// <summary>
    /// Freezes the voxel through RpcFreezeVoxel, restores the saved mass and enlarges it four
    /// times. A voxel fired at 0.25 scale and then planted ends at its starting scale.
    /// </summary>
    [PunRPC]
	void RpcPlantBlockGunVoxel(long id, Vector3 position, Quaternion rotation, float savedMass) {
        if (!GameStateManager.isStateDestruction) { return; }

        VoxelData vd = DestructionGameStateManager.GetVoxelData(id);
		if (vd==null) { return; }
		GameObject vdGameObject = vd.gameObject;
		if (!vdGameObject.activeInHierarchy) return;

		RpcFreezeVoxel(id, position, rotation);
		if (vd.rb) {
			vd.rb.mass = savedMass;
		}
		vdGameObject.transform.localScale = vdGameObject.transform.localScale * 4; //making the one that's dropped "big", so the little one appearings like it's... inside?
	}


    public static void CmdPlantBlockGunVoxel(VoxelData vd, Vector3 position, Quaternion rotation, float savedMass) {
		SingletonPhotonMonoBehaviour<ConstructionManager>.instance.photonView.RPC("RpcPlantBlockGunVoxel", RpcTarget.All, false, vd.id, position, rotation, savedMass);
	}

	/// <summary>
	/// Launches a block-gun voxel: frees it, sets its pose and velocities, sets mass to 1, shrinks
	/// it to a quarter and activates it. A missing rigidbody is reported through UGen.Exception.
	/// </summary>
	[PunRPC]
	void RpcFireBlockGunVoxel(long id, Vector3 position, Quaternion rotation, Vector3 velocity, Vector3 angularVelocity, PhotonMessageInfo mi) {
        if (!GameStateManager.isStateDestruction) { return; }

        VoxelData vd = DestructionGameStateManager.GetVoxelData(id);
		if (vd==null) { return; }
		GameObject vdGameObject = vd.gameObject;
		vd.SetFree(false, false);
		Rigidbody rb = vd.rb;

		vdGameObject.transform.position = position;
		vdGameObject.transform.rotation = rotation;

		if (rb) {
			rb.velocity = velocity;
			rb.angularVelocity = angularVelocity;
			rb.mass = 1; //shrink it
		} else {
			UGen.Exception("missingRB:"+ vd, null);
		}
		vdGameObject.transform.localScale = vdGameObject.transform.localScale * .25f; //making the one that's dropped "big", so the little one appearings like it's... inside?
		vd.lastHitBy = mi.Sender.ActorNumber;

		vdGameObject.SetActive(true);
        MasterAudio.PlaySound3DAtVector3AndForget("blockThrow", position);
    }
    public static void EndBuildMode() {
		inBuildMode = false;
	}

    /// <summary>
    /// Team markers, team start blocks and both portal types are free: they skip the cost cap and
    /// count 0 when block costs are disabled.
    /// </summary>
    public static bool IsFreeBlock(VoxelType voxelType) {
		switch (voxelType) {
			case VoxelType.teamMarker: return true;
			case VoxelType.teamStartBlock: return true;
			case VoxelType.portal: return true;
			case VoxelType.commonsPortal: return true;
		}
		return false;
	}

	private static void PlaceBlockAnalytics(VoxelType _voxelType) {
		// No paint analytics in outposts; gizmo levels log gizmo paint events, and non-personal
		// maps log a map paint event.
		if (GameStateManager.IsBuildOutpost) {
			return;
		}
		if (SaveLoadManager.isLevelGizmo) {
			UGen.GALogEventWithCondition(AnalyticsEvents.GizmoPaint, SaveLoadManager.isLevelGizmo);
			UGen.GALogEventWithCondition(AnalyticsEvents.D0GizmoPaint, SaveLoadManager.isLevelGizmo && LoginManager.IsD0);
		} else if (!NetworkManager.isPersonalDaldatec) {
			UGen.GALogEvent(AnalyticsEvents.MapPaint);
		}
	}

	/// <summary>
	/// Queue eviction and expiration apply exactly when the level is a build outpost.
	/// </summary>
	private static bool allowBlockQueueReplacement {
		get { 
			return GameStateManager.IsBuildOutpost; 
		}
	}

    /// <summary>
    /// Refuses a fifth team marker; free blocks then pass. Otherwise the cost cap stops placement
    /// outside outposts unless bypassMax is set, while outposts evict old blocks instead. Finally
    /// the per-type quantity limits apply.
    /// </summary>
    public static bool IsBlockWithinLimits(VoxelType type, bool bypassMax=false) {
        if (type == VoxelType.teamMarker) {
            var levelTr = ConstructionGameStateManager.level.transform;
            int levelChildCount = levelTr.childCount;
            var teamMarkerCount = 0;
            for(int i = 0; i < levelChildCount; i++) {
                if(levelTr.GetChild(i).GetComponent<TeamMarkerVoxel>()) {
                    teamMarkerCount++;
                    if(teamMarkerCount >= maxTeamMarkerVoxels) {
                        return false;
                    }
                }
            }
        }

        if (IsFreeBlock(type)) return true;
        int ugid = LoginManager.ugid;
		int blockCost = GameStateManager.IsBuildOutpost ? GetCostedBlockCountByUgid(ugid) : GetCostedBlockCount();
		if (!bypassMax && blockCost >= GetMaxBlockCost() && !allowBlockQueueReplacement) return false;

		if (!IsUnderMaxQty(UGen.GetMeta(type))) {
			return false;
		}
		
		return true;
	}

    /// <summary>
    /// Rebuilds the owner map from the scene, skipping blocks whose creatorUgid is below 1.
    /// </summary>
    public void RefreshBlockConfigurationList() {
		allBlockConfigurations.Clear();
		GameObject level = ConstructionGameStateManager.level;
		if (level == null) { return; }
		foreach (Transform tr in level.transform) {
			VoxelData vd = tr.GetComponent<VoxelData>();
			if (vd.creatorUgid < 1) { continue; } // dont add unassigned blocks, typcically from default level.
			AddToBlockConfiguration(vd.creatorUgid, new BlockConfiguration(vd.voxelType, tr.position, tr.rotation, vd.id, vd.creatorUgid));
		}	
	}

	/// <summary>
	/// The first record for an owner creates that owner's list; later records append to it.
	/// </summary>
	public void AddToBlockConfiguration(int playerUgid, BlockConfiguration blockConfig) {
		if (!allBlockConfigurations.ContainsKey(playerUgid)) {
			allBlockConfigurations.Add(playerUgid, new BlockConfigurationList(blockConfig));
		} else {
			allBlockConfigurations[playerUgid].AddBlock(blockConfig);
		}
	}

	public BlockConfigurationList GetBlockConfigurationListByUgid(int _ugid) {
		if (!allBlockConfigurations.ContainsKey(_ugid)) { return new BlockConfigurationList(); }
		return allBlockConfigurations[_ugid];
	
	}

	/// <summary>
	/// Flattens every owner's list into one array and serializes it for
	/// RpcSpawnBlockConfigurationList.
	/// </summary>
	public byte[] GetAllBlockConfigurations() {
		List<BlockConfiguration> config = new List<BlockConfiguration>();
		foreach (KeyValuePair<int, BlockConfigurationList> kp in allBlockConfigurations) {
			for (int j = 0; j < kp.Value.blockConfigurationList.Count; j++) {
				BlockConfiguration thisBlocksConfig = kp.Value.Get(j);
				config.Add(thisBlocksConfig);
			}
		}
		return config.ToArray().SerializeToByteArray();
	}

	/// <summary>
	/// The requesting client empties its own queue and sends its ugid and Player to the master. The
	/// master rebuilds the map from its scene and sends the serialized records back only to that
	/// player, who spawns each one locally with its original id and owner.
	/// </summary>
	public void CmdRetrieveBlockConfigurationList() {
		buildingQueue.Clear();
		int ugid = LoginManager.ugid;
		Player p = PhotonNetwork.LocalPlayer;
		photonView.RPC("RpcRetrieveBlockConfigurationList", RpcTarget.MasterClient, true, ugid, p);
	}

	[PunRPC] // IS SENT ONLY TO MASTER
	void RpcRetrieveBlockConfigurationList(int playerUgid, Player receiver) {
		CmdSpawnBlockConfigurationList(playerUgid, receiver);
	}

	public void CmdSpawnBlockConfigurationList(int playerUgid, Player receiver) {
		RefreshBlockConfigurationList();
		byte[] blockBytes = GetAllBlockConfigurations();

		photonView.RPC("RpcSpawnBlockConfigurationList", receiver, true, blockBytes);
	}
	[PunRPC]
	void RpcSpawnBlockConfigurationList(byte[] blockBytes) {
		BlockConfiguration[] configList = blockBytes.DeserializeArrayFromByteArray<BlockConfiguration>();
		for (int i = 0; i < configList.Length; i++) {
			BlockConfiguration blockConfig = configList[i];
			SpawnConstructionPrefabLocal(blockConfig, blockConfig.userUgid);
		}
	}

	/// <summary>
	/// The weapon family travels as a byte and is cast back on receipt.
	/// </summary>
	public void CmdDestroyVoxelOnClients(long voxelId, int lastHitBy, WeaponFamily weaponId) {
        photonView.RPC("RpcDestroyVoxelOnClients", RpcTarget.All, false, voxelId, lastHitBy, (byte)weaponId);
    }

	/// <summary>
	/// Skips voxels that are inactive or already destroyed; hits by the local player also sync a
	/// blocks-destroyed metric.
	/// </summary>
	[PunRPC]
	internal void RpcDestroyVoxelOnClients(long voxelId, int lastHitBy, byte weaponId) {
        if (!GameStateManager.isStateDestruction) { return; }
        VoxelData vd = DestructionGameStateManager.GetVoxelData(voxelId);
        
		if (vd && vd.isActiveAndEnabled && !vd.hasDestroyBeenCalled) {
            vd.lastHitBy = lastHitBy;
            vd.DoDestructionOnClient((WeaponFamily)weaponId);
            if (lastHitBy == PlayerCharacter.localInstance.playerId) {
                ProgressionDataManager.SyncAggregateMetricWithServer(ProgressionMetric.BlocksDestroyed, 1);
            }
        }
	}

	/// <summary>
	/// Sent to the master only, which applies the game mode, preview flag and state, then refreshes
	/// the network settings.
	/// </summary>
	public void CmdSetGameState(GameState gameState, GameMode gameMode, bool isPreviewMode) {

		photonView.RPC("RpcSetGameState", RpcTarget.MasterClient, true, gameState, gameMode, isPreviewMode);
	}

	[PunRPC]//received only by master <- only required for going to levels because NetworkManager automayicalyl applies the right settings when connected
	public void RpcSetGameState(GameState gameState, GameMode gameMode, bool isPreviewMode) {
		ScoreManager.gameMode = gameMode;
        Team.teamMarkersDirty = true;
        GameStateManager.isPreviewMode = isPreviewMode;
        SingleMonoBehaviour<GameStateManager>.instance.SetGameState(gameState);
		NetworkManager.instance.UpdateGameStateSettings();
	}

	public void CmdSetSceneVoxelActive(VoxelData vd, bool active) {
		photonView.RPC("RpcSetSceneVoxelActive", RpcTarget.All, false, vd.id, active);
	}

    [PunRPC]
	void RpcSetSceneVoxelActive(long voxelId, bool active) {
        if (!GameStateManager.isStateDestruction) { return; }

        VoxelData vd = DestructionGameStateManager.GetVoxelData(voxelId);
		if (vd) {
			vd.gameObject.SetActive(active);
		}
	}

	/// <summary>
	/// Each client applies the delay by invoking InvokeSetActive on the voxel.
	/// </summary>
	public void CmdSetVoxelActiveDelayed(VoxelData vd, float delay) {
		photonView.RPC("RpcSetVoxelActiveDelayed", RpcTarget.All, false, vd.id, delay);
	}

    [PunRPC]
	void RpcSetVoxelActiveDelayed(long voxelId, float delay) {
        if (!GameStateManager.isStateDestruction) { return; }

		VoxelData vd = DestructionGameStateManager.GetVoxelData(voxelId);
		if (vd) {
			vd.Invoke("InvokeSetActive", delay);
		}
	}

	/// <summary>
	/// Rotates each voxel about the world origin and then translates it. Example: position (2,0,0)
	/// with 90 degrees about up and translation (0,0,4) ends at (0,0,2).
	/// </summary>
	[PunRPC]
	void RpcTransformVoxels(int[] voxelIds, Quaternion rotation, Vector3 translation) {
		for (int i = 0, count = voxelIds.Length; i < count; i++) {
			VoxelData vd = GameStateManager.GetVoxelData(voxelIds[i]);
			if (vd) {
				Transform tr = vd.transform;
				tr.position = rotation * tr.position + translation;
				tr.rotation = rotation * tr.rotation;
			} else {
				Debug.LogError("Missing " + voxelIds[i]);
			}
		}
	}

	/// <summary>
	/// Finds the voxel by its old position, not by id.
	/// </summary>
	[PunRPC]
	void RpcMoveVoxel(Vector3 cOld, Vector3 cNew, Quaternion rotation) {
		GameObject go = SingleMonoBehaviour<GameStateManager>.instance.FindVoxel(cOld);
        if (go) {
            go.transform.position = cNew;
            go.transform.localRotation = rotation;
		} else {
			Debug.LogError("Failed find voxel to move");
		}
	}

	/// <summary>
	/// Broadcast, so each client spawns loot from the same voxel id.
	/// </summary>
	public static void CmdSpawnLoot(long lootVoxelId) {
		SingletonPhotonMonoBehaviour<ConstructionManager>.instance.photonView.RPC("RpcSpawnLoot", RpcTarget.All, false, lootVoxelId);
	}

	[PunRPC]
	void RpcSpawnLoot(long lootVoxelId) {
		LootVoxelData vd = DestructionGameStateManager.GetVoxelData(lootVoxelId) as LootVoxelData;
		if (vd) {
			vd.SpawnLoot();
		}
	}


}
