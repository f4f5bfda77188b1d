/*
 * Loads, saves and tracks levels (arenas) and gizmos for a singleton component. Static caches hold
 * the server's level records, their owners, the player's personal home records and the downloaded
 * starter and AI gizmo bytes; home records are stored with negated ids, so a negative id sends a
 * lookup to them. SelectLevel and SelectGizmo set the shared static active reference and start a
 * coroutine that fills remoteLevelData. LoadCurrentLevel or LoadCurrentLevelIntoConstructionLevel
 * later parse and clear those bytes, and Apply sets up the grid and background scene from the
 * archive's scene metadata. Arena submissions, tag updates and deletions all end by reloading the
 * level list before their callback runs. DeployGizmo spawns gizmos over Photon, while SubmitGizmo
 * and LoadGizmosFromServerCoroutine use submittedGizmo to keep the gizmo cache, block stock and
 * build metrics in step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Photon.Pun;
using EvviNex.TRoutines;
using UnityEngine;
using Util;
using Debug = UnityEngine.Debug;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using u;
using Daldatec.Catalog;
using System.Linq;
using Firebase.Storage;
using Photon.Pun.UtilityScripts;
using Daldatec.UI;
using Task = System.Threading.Tasks.Task;
using EvviNex;

/// <summary>
/// Most state is static, so static helpers such as DeployGizmo and LoadCurrentLevel can reach the
/// caches and the active level without the instance. Work that needs a coroutine, or Invoke by
/// method name, goes through SingleMonoBehaviour&lt;SaveLoadManager&gt;.instance.
/// </summary>
public class SaveLoadManager : SingleMonoBehaviour<SaveLoadManager>
{
	/// <summary>
	/// Carries no data beyond its type.
	/// </summary>
	public class ArenaMissingException : Exception
	{

	}

	/// <summary>
	/// Payload shape for a list of arenas together with the records of their owners.
	/// </summary>
	[Serializable]
	[ResponseGET]
	[ResponseFastParse]
	[ResponseInventory]
	public struct LevelResponse
	{
		public LevelRecord[] arenas;

		public ArenaOwnerRecord[] owners;
	}

	/// <summary>
	/// Single-arena form of LevelResponse: one arena and its one owner record.
	/// </summary>
	[Serializable]
	[ResponseGET]
	[ResponseFastParse]
	[ResponseInventory]
	public struct SingleLevelResponse
	{
		public LevelRecord arena;

		public ArenaOwnerRecord owner;
	}

	/// <summary>
	/// Parsed by CheckIfLevelNameIsFree. When errors is empty, data.arena is the existing arena
	/// with the asked title, and its owner decides the answer.
	/// </summary>
	[Serializable]
	private struct CheckIfLevelNameIsFreeResult
	{
		[Serializable]
		public struct Data
		{
			public LevelRecord arena;
		}

		public int status;

		public ErrorMap errors;

		public Data data;
	}

	/// <summary>
	/// Parsed after arena submissions and batch tag updates; only errors is read, and only to log
	/// it on failure.
	/// </summary>
	[Serializable]
	private struct SubmitLevelResponse
	{
		public int status;

		public ErrorMap errors;
	}

	/// <summary>
	/// Reply to the gizmo list requests in LoadDemoGizmosFromServer and
	/// LoadGizmosFromServerCoroutine. Only gizmos is read there.
	/// </summary>
	[ResponseGET]
	[ResponseInventory]
	[Serializable]
	private struct GizmoResponse
	{
		public GizmoRecord[] gizmos;

		public PlayerResponse player;

		public BlocksResponse.BlockRecord[] blocks;
	}

	/// <summary>
	/// Reply type for the gizmo save POST in SubmitGizmo. The callback ignores the body and reloads
	/// the whole gizmo list instead.
	/// </summary>
	[ResponseInventory]
	[Serializable]
	private struct GizmoResponsePOST
	{
		public GizmoRecord[] gizmos;

		public PlayerResponse player;

		public BlocksResponse.BlockRecord[] blocks;
	}

	/// <summary>
	/// Rolling counter for the network ids built in DeployGizmo. Only its low 10 bits are used, and
	/// it advances on every try, including ids that were already taken.
	/// </summary>
	private static int gizmoIdOffset;

	/// <summary>
	/// Level thumbnails are grabbed at 256 by 144 pixels, a 16:9 frame.
	/// </summary>
	private const int iconWidth = 256;

	private const int iconHeight = 144;

	/// <summary>
	/// Name given to an unsaved new level. isLevelNew treats it like "New", and DeleteLevelBackup
	/// removes the files saved under it.
	/// </summary>
	public static string newLevelString = "~NewLevel";

	public static string emptyGizmoString = "~EmptyGizmo";

	/// <summary>
	/// Starts as an empty array rather than null. LoadLevelsFromServerCoroutine replaces it
	/// wholesale, and GetLevelRecordAsync appends single arenas fetched by id.
	/// </summary>
	[NonSerialized]
	public static LevelRecord[] levelRecordCache = new LevelRecord[0];

	[NonSerialized]
	public static LevelRecord[] galleryLevelRecordCache;

	/// <summary>
	/// The four quickmatch caches start null and are reached by tag through GetQuickmatchCache and
	/// SetQuickmatchCache.
	/// </summary>
	[NonSerialized]
	public static LevelRecord[] playgroundLevelRecordCache = null;

	[NonSerialized]
	public static LevelRecord[] rampageLevelRecordCache = null;

	[NonSerialized]
	public static LevelRecord[] rankedLevelRecordCache = null;

	[NonSerialized]
	public static LevelRecord[] raceLevelRecordCache = null;

	/// <summary>
	/// Personal home records. LoadPersonalQuirks stores each with its id negated, so GetLevelRecord
	/// and GetLevelRecordAsync send negative ids here instead of to levelRecordCache.
	/// </summary>
	[NonSerialized]
	internal static List<LevelRecord> personalQuirks = new List<LevelRecord>();

	/// <summary>
	/// Owner records keyed by ugid; a later record for the same ugid replaces the earlier one.
	/// </summary>
	[NonSerialized]
	public static Dictionary<int, ArenaOwnerRecord> userRecordCache = new Dictionary<int, ArenaOwnerRecord>();

	[NonSerialized]
	public static ArenaOwnerRecord[] galleryUserRecordCache;

	/// <summary>
	/// Set when a save, rename or level submission starts.
	/// </summary>
	[NonSerialized]
	public bool recentlySaved;

	/// <summary>
	/// Id of the gizmo being saved or deleted: -1 when there is none, 0 when a new gizmo was just
	/// POSTed. LoadGizmosFromServerCoroutine reads it to choose which record gets metrics and block
	/// updates, then resets it.
	/// </summary>
	private int submittedGizmo = -1;

	/// <summary>
	/// Starter gizmo id is 0, and AI gizmo ids count down from -1. With aiGimoCount at 4, ids -1 to
	/// -4 map through GetAiGizmoId to cachedAiGizmo slots 0 to 3.
	/// </summary>
	internal const int starterGizmoId = 0;

	internal const int aiGizmoStart = -1;

	internal const int aiGimoCount = 4;

	/// <summary>
	/// Indexed by the numeric value of VoxelType. It stays null until SetBlockPrefabs, which
	/// HasPrefabs and AreBlocksLoaded report.
	/// </summary>
	internal static GameObject[] prefabs;

	/// <summary>
	/// Unsaved block quantities captured by SubmitGizmo. When subGizmoQty is set, the next gizmo
	/// list reply subtracts them from the player's stock.
	/// </summary>
	private Dictionary<string, int> gizmoBlockChangeList = new Dictionary<string, int>();

	/// <summary>
	/// Default weapons index this array by WeaponId.data, and slot 6 is the fallback when a gadget
	/// has no record.
	/// </summary>
	[NonSerialized]
	public static GameObject[] weaponPrefabs;

	public GameObject coinPrefab;

	public GameObject coinBuffFX;

	public Texture2D[] commonsThumbnails;

	public GameObject bowlingManager;

	/// <summary>
	/// The running fetch of level bytes, kept so AbortLoadLevel can stop it.
	/// </summary>
	internal static Coroutine loadLevelCoroutine;

	[NonSerialized]
	public Action levelRecordsCachedEvent;

	/// <summary>
	/// The level or gizmo currently selected. Paths, names and the isLevelNew, isLevelGizmo and
	/// isStarterGizmo flags all derive from it, and several members read it without a null check.
	/// </summary>
	[NonSerialized]
	internal static LevelRef active;

	/// <summary>
	/// Set by LoadPersonalDaldatec(LevelRecord); GetCurrentPersonalDaldatec returns it before any
	/// lookup.
	/// </summary>
	internal static LevelRecord currentPQ = null;

	/// <summary>
	/// Scene metadata written into every archive on save. Apply, SetSceneData and SetLargeScene set
	/// it; null stands for the default small scene.
	/// </summary>
	internal static u.UGWMeta ugwMeta = null;

	/// <summary>
	/// Bytes of the selected level, filled by LoadLevelCoroutine. LoadCurrentLevel or
	/// LoadCurrentLevelIntoConstructionLevel read them and set this back to null, so each download
	/// is parsed at most once.
	/// </summary>
	[NonSerialized]
	public static byte[] remoteLevelData = null;

	/// <summary>
	/// SelectLevel copies this from its argument; SelectGizmo always sets it true.
	/// </summary>
	[NonSerialized]
	public static bool loadIntoConstructionMode = false;

	/// <summary>
	/// Cleared by DeleteLevelBackup.
	/// </summary>
	[NonSerialized]
	public bool loadedWithBackup = false;

	/// <summary>
	/// Set by SaveLevelBackup and cleared by ResetChanges. SubmitGizmo reads it through
	/// LevelHasChanges.
	/// </summary>
	private bool levelHasChanges = false;

	internal const string gizmoPrefabName = "gizmoPhoton";

	/// <summary>
	/// While true, SubmitLevel ignores new calls; the success callback, the failure callback and
	/// the failed-conversion path each clear it.
	/// </summary>
	private bool isSubmitting;

	private static byte nextAiGizmoId;

	/// <summary>
	/// Set by SubmitGizmo so that the next gizmo list reply subtracts gizmoBlockChangeList instead
	/// of copying the block quantities of the updated record.
	/// </summary>
	private bool subGizmoQty;

	/// <summary>
	/// SaveStarterGizmo and SaveAiGizmo name their files with this prefix.
	/// </summary>
	internal const string gizmoPrefix = "__gizmo_";

	/// <summary>
	/// isStarterGizmo checks whether active.name starts with this, and EditStarterGizmo uses it as
	/// the level name.
	/// </summary>
	internal const string starterGizmoPrefix = "__starter_gizmo";

	/// <summary>
	/// 131072 bytes is 128 KiB, the download cap for the home template archive.
	/// </summary>
	private const int maxTemplateSize = 131072;

	/// <summary>
	/// Serialized ghost archives keyed by their full storage path, filled by both downloads and
	/// uploads.
	/// </summary>
	private Dictionary<string, byte[]> _rachingGhostArchiveCache = new Dictionary<string, byte[]>();

	/// <summary>
	/// The background-scene unload or load in flight. While it is non-null, SetBackgroundScene
	/// chains new requests onto its completion instead of starting another.
	/// </summary>
	private static AsyncOperation sceneLoadOperation;

	/// <summary>
	/// Maps AI gizmo ids to cache slots: -1 becomes 0, -2 becomes 1, -4 becomes 3. The mapping is
	/// its own inverse, since -1 - (-1 - id) equals id.
	/// </summary>
	internal static int GetAiGizmoId(int id)
	{
		return -1 - id;
	}

	public static bool HasPrefabs
	{
		get
		{
			return (prefabs != null);
		}
	}

	public static void SetBlockPrefabs(GameObject[] newPrefabs)
	{
		prefabs = newPrefabs;
	}

	/// <summary>
	/// Compiled in only for the editor, because the Conditional attribute drops calls elsewhere.
	/// GetVoxelType is called on each non-null prefab for its side effects, and the result is
	/// discarded.
	/// </summary>
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	static void ValidateBlockPrefabs(GameObject[] blockPrefabs)
	{
		if (blockPrefabs == null)
		{
			return;
		}

		for (int i = 0; i < blockPrefabs.Length; ++i)
		{
			GameObject go = blockPrefabs[i];
			if (go == null)
			{
				continue;
			}

			go.GetVoxelType();
		}
	}

	/// <summary>
	/// Tags other than "race", "playground" and "rampage" all get the ranked cache, unknown tags
	/// included. A null tag throws, because Equals is called on it.
	/// </summary>
	public static LevelRecord[] GetQuickmatchCache(string tag)
	{
		if (tag.Equals("race"))
		{
			return raceLevelRecordCache;
		}
		else if (tag.Equals("playground"))
		{
			return playgroundLevelRecordCache;
		}
		else if (tag.Equals("rampage"))
		{
			return rampageLevelRecordCache;
		}
		else
		{
			return rankedLevelRecordCache;
		}
	}

	/// <summary>
	/// Uses the same tag mapping as GetQuickmatchCache, so a cache set under an unknown tag lands
	/// in the ranked cache.
	/// </summary>
	public static void SetQuickmatchCache(LevelRecord[] lvls, string tag)
	{
		if (tag.Equals("race"))
		{
			raceLevelRecordCache = lvls;
		}
		else if (tag.Equals("playground"))
		{
			playgroundLevelRecordCache = lvls;
		}
		else if (tag.Equals("rampage"))
		{
			rampageLevelRecordCache = lvls;
		}
		else
		{
			rankedLevelRecordCache = lvls;
		}
	}
 
	/// <summary>
	/// Searches the prefab and its children, inactive ones included. Returns null when the type has
	/// no prefab.
	/// </summary>
	public VoxelData GetVoxelData(VoxelType type)
	{
		VoxelData result = null;
		var prefab = GetPrefab(type);
		if (prefab != null)
		{
			result = prefab.GetComponentInChildren<VoxelData>(true);
		}

		return result;
	}

	/// <summary>
	/// A VoxelData already collected is not added again, so the result has no repeats and keeps the
	/// order in which each was first found.
	/// </summary>
	public VoxelData[] GetVoxelDatas(params VoxelType[] types)
	{
		var datas = new List<VoxelData>(types.Length);
		VoxelData vd = null;
		if (types != null)
		{
			types.ForEach(t =>
			{
				vd = GetVoxelData(t);
				if (vd != null && !datas.Contains(vd))
				{
					datas.Add(vd);
				}
			});
		}

		return datas.ToArray();
	}

	/// <summary>
	/// Indexes the table directly with no range check, unlike GetPrefabUpdate.
	/// </summary>
	public GameObject GetPrefab(VoxelType t)
	{
		return prefabs[((int)t)];
	}

	/// <summary>
	/// Editor-only pass over voxel types from cube1 up to, but not including, 465. For each type
	/// with both metadata and a prefab, it clears cached render data and makes the layer, dynamics,
	/// merge and collider flags agree with each other.
	/// </summary>
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	public static void CheckAndUpdatePrefabs()
	{
		for (VoxelType t = VoxelType.cube1; (int)t < 465; t = t + 1)
		{
			GameObject prefab = prefabs[((int)t)];
			VoxelMetadata md = t.GetMeta();

			if (md == null || prefab == null)
			{
				continue;
			}

			// Clearing the cached material and mesh and stamping version 2 makes the metadata
			// rebuild from the current prefab.
			md.material = null;
			md.meshCache = null;

			md.version = 2;

			int layer = prefab.layer;

			// Blocks on the no-path layer cannot be climbable.
			if (layer == Layer.noPathCube && md.isClimable)
			{
				md.isClimable = false;
			}
			// Destructible blocks are moved to the dynamic layer unless they are pickups. The
			// local layer is updated too, so the switch below sees the new value.
			if (!md.isIndestructible)
			{
				if(layer != Layer.dynamicCube && layer != Layer.pickup)
				{
					prefab.layer = Layer.dynamicCube;
					layer = Layer.dynamicCube;
				}
			}
			switch (md.dynamics) 
			{
				case VoxelDynamics.kinematic:
				{
					// Kinematic blocks already on the kinematic, no-path, portal or pickup layer
					// are left alone. Destructible ones were moved to the dynamic layer above, so
					// only an indestructible block on some other layer is moved to the kinematic
					// layer here.
					if(layer == Layer.kinematicCube || layer == Layer.noPathCube 
					|| layer == Layer.portal || layer == Layer.pickup)
					{
						break;
					}
					if(layer != Layer.dynamicCube || md.isIndestructible)
					{
						if(md.isIndestructible)
						{
							prefab.layer = Layer.kinematicCube;
						}
					}
					break;
				}
				case VoxelDynamics.mixed:
				{
					// A mixed block that is not on the dynamic layer is demoted to kinematic
					// dynamics.
					if(layer != Layer.dynamicCube)
					{
						md.dynamics = VoxelDynamics.kinematic;
					}
					break;
				}
				case VoxelDynamics.@dynamic:
				{
					if(layer != Layer.dynamicCube)
					{
						layer = Layer.dynamicCube;
					}
					break;
				}
			}

			//migrate replicators and mergies
			if(md.canMerge && prefab.transform.childCount > 0)
			{
				// A mergeable block whose prefab has child objects gets merging disabled.
				md.disableMerge = true;
			}

			// Collider opacity stays set only for a single BoxCollider larger than 1.875 on every
			// axis. A size of (2,2,2) keeps the flag, (2,1.5,2) clears it, more than one collider
			// clears it, and no collider leaves it untouched.
			if(md.canBlockTogetherColliders)
			{
				Collider[] colls = prefab.GetComponents<Collider>();
				if(colls.Length > 1)
				{
					md.isOpaqueCollider = false;
				}
				else if(colls.Length == 1)
				{
					BoxCollider box = colls[0] as BoxCollider;
					if(box == null || box.size.x <= 1.875f || box.size.y <= 1.875f || box.size.z <= 1.875f)
					{
						md.isOpaqueCollider = false;
					}
				}
			}
		}
    }

	/// <summary>
	/// Types past the end of the table are replaced with blockBlue through the ref parameter, so
	/// the caller's value changes too. For example, a type value equal to prefabs.Length comes back
	/// as blockBlue with its prefab.
	/// </summary>
	public static GameObject GetPrefabUpdate(ref VoxelType t)
	{
		if((int)t < prefabs.Length)
		{
			return prefabs[((int)t)];
		}
		t = VoxelType.blockBlue;
		return prefabs[((int)t)];
	}

	/// <summary>
	/// Tier 0 with index 0 marks a default weapon whose data field indexes weaponPrefabs. Any other
	/// id uses the gadget record's mesh, or slot 6 when no record is found.
	/// </summary>
	public static GameObject GetPrefab(WeaponId t)
	{
		if(t.tier == 0 && t.index == 0)
		{
			return weaponPrefabs[t.data];
		}
        else
        {
			GadgetRecord record = InventoryManager.GetGadgetRecord(t);
			if(record != null)
			{
				return record.Prefabs.GadgetMeshPrefab;
			}
			return weaponPrefabs[6];
        }
    }

	public bool   LevelHasChanges{get { return levelHasChanges;}}

	public void ResetChanges()
	{
		levelHasChanges = false;
	}

	/// <summary>
	/// Reads active.name with no null check, so an active reference must be set first.
	/// </summary>
	public string GetActiveLevelPath(bool isCommons = false)
	{
		return FileLocations.LevelNameToFilePath(GetLevelNameWithoutInst(), isCommons);
	}

	/// <summary>
	/// With no active level, GetLevelName gives an empty name, and the backup path is built from
	/// that.
	/// </summary>
	public string GetBackupLevelPath()
	{
		return FileLocations.LevelNameToBackupFilePath(GetLevelName());
	}

	public string GetActiveLevelPathForWWW(bool isCommons)
	{
		string s = GetActiveLevelPath(isCommons);

		return s.Contains(@"://") ? s : "file://" + s;
	}

	public string GetBackupLevelPathForWWW()
	{
		string s = GetBackupLevelPath();

		return s.Contains(@"://") ? s : ("file://" + s);
	}

	/// <summary>
	/// Id 0 resolves to the starter gizmo file. Any other id is taken as an AI id: -2, for example,
	/// opens the AI file for slot 1.
	/// </summary>
	public string GetSpecialGizmoPathForWWW(int id)
	{
		string s = id == starterGizmoId ? FileLocations.starterGizmoPath : FileLocations.AiGizmoPath(GetAiGizmoId(id));

		return s.Contains(@"://") ? s : ("file://" + s);
	}

	public string GetDemoGizmoPathForWWW(int index)
	{
		string s = FileLocations.GetDemoGizmoPath(index);

		return s.Contains(@"://") ? s : ("file://" + s);
	}

	/// <summary>
	/// Same value as GetLevelName, but without the null guard.
	/// </summary>
	public string GetLevelNameWithoutInst()
	{
		return active.name;
	}

	public string GetLevelName()
	{
		if(active == null)
		{
			return string.Empty;
		}
		return active.name;
	}



	/// <summary>
	/// The logged-in user's record is built fresh from login data, never taken from the cache, and
	/// its name is "Error" while no player is loaded. Other users come from userRecordCache, or
	/// null when absent.
	/// </summary>
	public ArenaOwnerRecord GetUserRecord(int ugid)
	{
		if(ugid == LoginManager.user.ugid)
		{
			return new ArenaOwnerRecord{name = LoginManager.player != null ? LoginManager.player.name : "Error", ugid = LoginManager.user.ugid};
		}
		if(userRecordCache == null)
		{
			return null;
		}

		if(!userRecordCache.ContainsKey(ugid))
			return null;
		else
			return userRecordCache[ugid];
	}

	/// <summary>
	/// Returns the literal "error" when no record is known.
	/// </summary>
	public string GetUserName(int ugid)
	{
		var user = GetUserRecord(ugid);
		if(user != null)
		{
			return user.name;
		}
		return "error";
	}

	/// <summary>
	/// Looks up the owner of the active level's record; the result is "error" when that owner has
	/// no known record.
	/// </summary>
	public string GetActiveLevelUserName()
	{
		var user = GetUserRecord(GetActiveLevelRecord().owner);
		if(user != null)
		{
			return user.name;
		}
		return "error";
	}

    /// <summary>
    /// Selects loadout slot 0, then loads the starter gizmo under its prefix name and id 0.
    /// </summary>
    public void EditStarterGizmo()
    {
		InventoryManager.CurrentGizmoIndex = 0;
		LevelId starterGizmoLevelId = new LevelId(starterGizmoPrefix, starterGizmoId);
		GameStateManager.instance.LoadGizmo(starterGizmoLevelId);
    }

    public LevelRecord GetGizmoRecord(LevelRef gizmo)
    {
	    if(gizmo == null)
	    {
		    return null;
	    }
	    return GetGizmoRecord(gizmo.id);
    }
	
    /// <summary>
    /// Linear scan of the inventory gizmo cache. Returns null when the cache is null or no id
    /// matches.
    /// </summary>
    public LevelRecord GetGizmoRecord(int id)
    {
	    if(InventoryManager.GizmoRecordCache == null)
	    {
		    return null;
	    }
		
	    foreach (GizmoRecord r in InventoryManager.GizmoRecordCache)
	    {
		    if (id == r.id)
			    return r;
	    }
	    return null;
    }

	/// <summary>
	/// Inserts or replaces by ugid, so the newest record for an owner wins; null records are
	/// ignored.
	/// </summary>
	public void AddUserToArenaCache(ArenaOwnerRecord r)
	{
		if(r == null)
		{
			return;
		}
		if(userRecordCache.ContainsKey(r.ugid))
		{
			userRecordCache[r.ugid] = r;
		}
		else
		{
			userRecordCache.Add(r.ugid, r);
		}
	}

	public void AddUsersToArenaCache(ArenaOwnerRecord[] owners)
	{
		if(owners == null)
		{
			return;
		}
		for(int i = 0; i < owners.Length; ++i)
		{
			AddUserToArenaCache(owners[i]);
		}
	}

	/// <summary>
	/// Coroutine that resolves a record and hands it to onComplete. Negative ids are first looked
	/// up in the home records; a miss falls through to levelRecordCache and then to a server fetch.
	/// The fetched arena is appended to the cache and its owner cached before the callback. A null
	/// level ends the coroutine without calling onComplete.
	/// </summary>
	public IEnumerator GetLevelRecordAsync(LevelId level, Action<LevelRecord> onComplete)
	{
        if (level == null)
        {
            yield break;
        }
        if (level.id < 0)
		{
			foreach (LevelRecord lr in personalQuirks)
			{
				if (level.id == lr.id)
				{
					onComplete(lr);
					yield break;
				}
			}
        }
		LevelRecord lvr = FindLevelRecord(level.id);

		if (lvr == null)
		{
			yield return Server.GetArenaById(level.id, (response) =>
			{
				UGen.Add(ref levelRecordCache, response.arena);
				AddUserToArenaCache(response.owner);
				onComplete(response.arena);
			});
		}
		else
		{
			onComplete(lvr);
		}
	}

    public LevelRecord GetLevelRecord(LevelRef level)
    {
	    if(level == null)
	    {
		    return null;
	    }
	    return GetLevelRecord(level.id);
    }


    /// <summary>
    /// Negative ids are searched only among home records and non-negative ids only in
    /// levelRecordCache, so a home id never matches an arena.
    /// </summary>
    public LevelRecord GetLevelRecord(int id)
    {
	    if (id < 0)
	    {
		    foreach (LevelRecord lr in personalQuirks)
		    {
			    if (id == lr.id)
			    {
				    return lr;
			    }
		    }
	    }
	    else
	    {
		    if (levelRecordCache == null)
		    {
			    return null;
		    }

		    foreach (LevelRecord r in levelRecordCache)
		    {
			    if (id == r.id)
				    return r;
		    }
	    }

	    return null;
    }


    /// <summary>
    /// First activated record whose title matches exactly.
    /// </summary>
    public LevelRecord GetApprovedLevelRecord(string title)
	{
		if (levelRecordCache == null)
		{
			return null;
		}

		foreach (LevelRecord r in levelRecordCache)
		{
			if (r.title == title && r.isActivated)
				return r;
		}
		return null;
	}

	/// <summary>
	/// Searches only levelRecordCache, so negative home ids are never found here, unlike
	/// GetLevelRecord.
	/// </summary>
	public static LevelRecord FindLevelRecord(int _id)
	{
		if (levelRecordCache == null)
		{
			return null;
		}

		foreach (LevelRecord r in levelRecordCache)
		{
			if (r.id == _id)
				return r;
		}

		return null;
	}

    /// <summary>
    /// First record with a matching title, approved or not.
    /// </summary>
    public static LevelRecord FindLevelRecord(string title)
    {
	    if(levelRecordCache == null)
	    {
		    return null;
	    }

	    foreach(LevelRecord r in levelRecordCache)
	    {
		    if(r.title == title)
			    return r;
	    }
	    
	    return null;
    }

    /// <summary>
    /// First record with the title that is not yet activated, that is, a pending submission.
    /// </summary>
    public LevelRecord GetUnapprovedLevelRecord(string title)
	{
		if (levelRecordCache == null)
		{
			return null;
		}

		foreach (LevelRecord r in levelRecordCache)
		{
			if (r.title == title && !r.isActivated)
				return r;
		}
		return null;
	}



	/// <summary>
	/// Online levels are resolved by id. Offline ones are matched by title against the name without
	/// its instance part. A null cache returns null in both cases.
	/// </summary>
	public LevelRecord FindActiveLevelRecord()
	{
		if (levelRecordCache == null)
		{
			return null;
		}

		if (!active.isOffline)
		{
			return GetActiveLevelRecord();
		}

		string n = active.nameWithoutInst;
		foreach (LevelRecord r in levelRecordCache)
		{
			if (r.title == n)
				return r;
		}
		return null;
	}



	/// <summary>
	/// Gizmos have no level record, so null is returned while a gizmo is active.
	/// </summary>
	public LevelRecord GetActiveLevelRecord()
	{
		return isLevelGizmo ? null : GetLevelRecord(active);
	}

	/// <summary>
	/// Typed as LevelRecord, so callers cast the result to GizmoRecord.
	/// </summary>
	public static LevelRecord FindGizmoRecord(int _id)
	{
		if (InventoryManager.GizmoRecordCache == null)
		{
			return null;
		}

		foreach (GizmoRecord r in InventoryManager.GizmoRecordCache)
		{
			if (r.id == _id)
			{
				return r;
			}
		}

		return null;
	}

	/// <summary>
	/// Returns the first local-player gizmo in Gizmo.all, destroyed ones included; GizmoIsDeployed
	/// is the variant that skips destroyed gizmos.
	/// </summary>
	public static GizmoRecord GetDeployedGizmoRecord()
	{
		foreach (Gizmo go in Gizmo.all)
		{
			if (go.IsLocalPlayerGizmo())
			{
				return go.GizmoRecord;
			}
		}

		return null;
	}

	public static Gizmo GetDeployedGizmo()
	{
		foreach (Gizmo go in Gizmo.all)
		{
			if (go.IsLocalPlayerGizmo())
			{
				return go;
			}
		}

		return null;
	}
    public static bool GizmoIsDeployed()
    {
	    foreach (Gizmo go in Gizmo.all)
	    {
		    if (go.IsLocalPlayerGizmo()  && !go.isDestroyed)
		    {
			    return true;
		    }
	    }

	    return false;
    }
    /// <summary>
    /// Network-destroys every gizmo the local player owns, so all clients remove it.
    /// </summary>
    public static void RemoveDeployedGizmos()
    {
	    foreach (Gizmo go in Gizmo.all)
	    {
		    if (go.IsLocalPlayerGizmo())
		    {
			    PhotonNetwork.Destroy(go.gameObject);
		    }
	    }
    }
	/// <summary>
	/// A null driver or the local player targets the local gizmo instance; any other driver targets
	/// its own gizmo. The death is credited to the gizmo's last hitter.
	/// </summary>
	public static void KillDeployedGizmos(PlayerOrAi driver = null)
    {
		if(driver == null || PlayerHelpers.IsLocalPlayer(driver))
		{
			if(Gizmo.localInstance != null)
				Gizmo.localInstance.CmdDie(Gizmo.localInstance.lastHitPlayer);
		}
		else
		{
			Gizmo gizmo = driver.GetGizmo();
			if (gizmo)
			    gizmo.CmdDie(gizmo.lastHitPlayer);
		}
    }

	/// <summary>
	/// Spawns a gizmo for a driver and returns whether a spawn happened or was queued. When starter
	/// or AI bytes are not cached yet, it starts a download coroutine, returns true at once and is
	/// called again by that coroutine once the cache is filled. The network id, spawn pose and
	/// instantiation data are then built, and the new gizmo is optionally driven straight away.
	/// </summary>
	public static bool DeployGizmo(int gizmoId, bool buttonPressed, GizmoRecord gizmoRecord, PlayerOrAi driver, Action<Gizmo> onComplete = null, bool autoDrive = true)
	{
		// Only the client with authority over the driver may deploy; otherwise nothing changes and
		// false is returned.
		if(!driver.hasAuthority)
		{
			return false;
		}

		driver.ResetGizmoTimer();
		driver.pendingGizmoDeploy = true;

		// Positive ids look up their record when none was passed; the starter id 0 and negative AI
		// ids have no records.
		if(gizmoRecord == null && gizmoId > 0)
		{
			gizmoRecord = FindGizmoRecord(gizmoId) as GizmoRecord;
		}
		// With autoDrive, the driver's current gizmo dies first, so only the new one is driven.
		if(autoDrive)
		{
			KillDeployedGizmos(driver);
		}
		
        object optionalData;
        // In gizmo construction, the build in progress is archived fresh and deployed as it
        // stands, without any record.
        if (isLevelGizmo)
		{
			optionalData = GameArchive.SaveArchive(ConstructionGameStateManager.level, null);
		}
		else
        {
	        // A record missing required parts is swapped for the starter gizmo in race modes;
	        // outside races it is still deployed as it is.
	        if(gizmoRecord != null && !gizmoRecord.CanAddToLoadout(out var missingCategories))
	        {
		        if (ScoreManager.isRace || ScoreManager.isRaceChallenge)
		        {
			        UGen.LogCrashlytics("User tried to deploy an invalid gizmo into race; switching to default!");
			        UGen.GALogEvent("GizmoMissingParts");
			        gizmoRecord = null;
			        gizmoId = starterGizmoId;
		        }
	        }

			if(gizmoRecord == null)
			{
				// The starter id uses the cached archive bytes. On a miss,
				// LoadStarterGizmoCoroutine downloads them and calls DeployGizmo again.
				if(gizmoId == starterGizmoId)
				{
					if(cachedStarterGizmo == null)
					{
						TRoutine.Start(LoadStarterGizmoCoroutine(gizmoId, buttonPressed, driver, onComplete), true);
						return true;
					}
					else
					{
						optionalData = cachedStarterGizmo;
					}
				}
				else if(gizmoId <= aiGizmoStart)
				{
					// AI ids use their cache slot; on a miss, CacheGizmoCoroutine fills the slot
					// and calls DeployGizmo again.
					int aiGizIndex = GetAiGizmoId(gizmoId);
					if(cachedAiGizmo[aiGizIndex] == null)
					{
							TRoutine.Start(CacheGizmoCoroutine(gizmoId, buttonPressed, driver, onComplete), true);
							return true;
					}
					else
					{
						optionalData = cachedAiGizmo[aiGizIndex];
					}
				}
				else
				{
					// A positive id with no record in the cache cannot be deployed.
					return false;
				}
			}
			else
			{
				optionalData = gizmoRecord.voxels;
			}
		}
 
		// Ids give each player a block of 1024: (ugid << 10) plus the low 10 bits of the counter.
		// With ugid 5 and counter 1029, the id is 5120 + 5 = 5125. The loop retries until no
		// existing gizmo carries that voxelIdHeader.
		int id;
		while(true)
		{
			id = (LoginManager.ugid << 10) + ((gizmoIdOffset++) & 1023);
			bool b = false;
			foreach (Gizmo g in Gizmo.all)
			{
				if (g.voxelIdHeader == id)
				{
					b = true;
					break;
				}
			}
			if(b)
			{
				continue;
			}
			break;
		}

		// The spawn point starts at the driver's pose raised one unit. Without autoDrive it is
		// also pushed four units along the rotation's Z() axis.
		Basis basis = Basis.Global(driver.tr);
		if(autoDrive)
		{
			basis.c += Vector3.up;
		}
		else
		{
			basis.c += Vector3.up + (basis.r.Z()*4f);
		}

		// The instantiation data is positional: the archive or voxels value, then the header id,
		// then the gizmo id. The receiving side depends on that order.
		Gizmo go = PhotonNetwork.Instantiate(
			gizmoPrefabName, 
			basis.c, 
			basis.r, 
			0, 
			new object[] { optionalData, id, gizmoId }
		).GetComponent<Gizmo>();

		go.SetGizmoRecord(gizmoRecord);

		if(autoDrive)
		{
			driver.rb.useGravity = false;
			// Gravity is turned off for the driver, and all clients are told to start driving once
			// the gizmo with this ViewID is ready.
			driver.photonView.RPC("RPCSetDrivingWhenGizmoReady", RpcTarget.All, true, go.photonView.ViewID, -1);
		}

		// On this path onComplete runs at once; on the download paths it runs from the repeated
		// DeployGizmo call.
		if(onComplete != null)
		{
			onComplete(go);
		}

		// Deploy analytics are sent only when the local player deploys and drives the gizmo.
		if(PlayerHelpers.IsLocalPlayer(driver) & autoDrive)
		{
			DoGizmoDeployAnalytics(gizmoId, buttonPressed);
		}
		return true;
	}

    /// <summary>
    /// Sends deploy analytics. It returns early in non-quickmatch matches, in preview mode, and for
    /// ids without a gizmo record. After the general events, quickmatch matches log match-specific
    /// events and stop; everywhere else outside personal homes, events are chosen by outpost type.
    /// </summary>
    private static void DoGizmoDeployAnalytics(int gizmoId, bool buttonPressed = false)
    {
	    if (GameStateManager.isInActiveMatch && !NetworkManager.isQuickmatch)
	    {
		    return;
	    }

	    if (GameStateManager.isPreviewMode)
	    {
		    return;
	    }

	    if (FindGizmoRecord(gizmoId) == null)
	    {
		    return;
	    }

	    var gizmoRecord = FindGizmoRecord(gizmoId) as GizmoRecord;

	    if (gizmoRecord == null)
	    {
		    return;
	    }

	    // Deploying stops the local character's dance.
	    PlayerCharacter.localInstance.SetDancingFlag(false);
	    

	    var qtys = gizmoRecord.GetGizmoBlocks();
		
	        
	    UGen.GALogEventCountIncremented("GizmoDeployed", "Deploy");
	    UGen.GALogEventCompound("GizmoBlocks", qtys);
	    UGen.GALogEventAtCount("MutlipleGizmoDeployed", 2);
	    
	    if(LoginManager.IsD0)
	    {
		    UGen.GALogEventAtCount("D0MutlipleGizmoDeployed", 2);
	    }
	    
		if(!gizmoRecord.IsStarterGizmo)
		{
			UGen.GALogEventCountIncremented("CustomGizmoDeployed", "Deploy");
			UGen.GALogEventWithCondition("CustomGizmoDeployOutposts", GameStateManager.IsInOutpost);
		}

		if(GameStateManager.IsInOutpost)
		{
			UGen.GALogEventCountIncremented("GizmoDeployOutposts", "Deploy");
		    UGen.GALogEventAtCount("MutlipleGizmoDeployOutposts", 2);
		}
		
		LoginManager.AddPlayerState(PlayerState.DeployedGizmo);

		// Quickmatch matches add battle events in any death-match mode, and race events only when
		// the deploy came from the button.
		if (NetworkManager.isQuickmatch && GameStateManager.isInActiveMatch)
		{
			UGen.GALogEventCountIncremented("GizmoDeployMatches", "Deploy");
			UGen.GALogEventAtCount("MutlipleGizmoDeployMatches", 2);
			UGen.GALogEventWithCondition("CustomGizmoDeployMatches", !gizmoRecord.IsStarterGizmo);
			
			if (ScoreManager.isDeathMatchAny)
			{
				UGen.GALogEventCountIncremented("GizmoDeployBattle", "Deploy");
				UGen.GALogEventCompound("GizmoBlocksBattle", qtys);
				UGen.GALogEventAtCount("MultipleGizmoDeployBattle", 2);
				UGen.GALogEventWithCondition("CustomGizmoDeployBattle", !gizmoRecord.IsStarterGizmo);
			}

			if (ScoreManager.isRace && buttonPressed)
			{
				UGen.GALogEventCountIncremented("GizmoDeployRace", "Deploy");
				UGen.GALogEventCompound("GizmoBlocksRace", qtys);
				UGen.GALogEventAtCount("MultipleGizmoDeployRace", 2);
				if (gizmoRecord.IsStarterGizmo)
				{
					UGen.GALogEventCountIncremented("DefaultGizmoDeployRace", "Deploy");
				}
				else
				{
					UGen.GALogEventCountIncremented("CustomGizmoDeployRace", "Deploy");
				}
			}

			// Returning here keeps a match deploy from also counting as an outpost deploy.
			return;
		}
		// Owners and guests of personal homes log no outpost-specific events.
		if (!NetworkManager.isPersonalDaldatecOwner && !NetworkManager.isPersonalDaldatecGuest)
		{
			if (NetworkManager.currentOutpostType == OvermapOutpostType.Commons)
			{
				UGen.GALogEventCountIncremented("GizmoDeployCommons", "Deploy");
				UGen.GALogEventCompound("GizmoBlocksCommons", qtys);
				UGen.GALogEventAtCount("MultipleGizmoDeployCommons", 2);
				UGen.GALogEventWithCondition("CustomGizmoDeployCommons", !gizmoRecord.IsStarterGizmo);
			}
			else if (NetworkManager.currentOutpostType == OvermapOutpostType.Discovery)
			{
				UGen.GALogEventCountIncremented("GizmoDeployFinders", "Deploy");
				UGen.GALogEventCompound("GizmoBlocksFinders", qtys);
				UGen.GALogEventAtCount("MultipleGizmoDeployFinders", 2);
				UGen.GALogEventWithCondition("CustomGizmoDeployFinders", !gizmoRecord.IsStarterGizmo);
			}
			else if (BackyardBrawlUtils.IsPvP(NetworkManager.currentOutpostType))
			{
				// A PvP outpost type with no tier (-1) stops before any backyard event is logged.
				int tier = BackyardBrawlUtils.PvPOutpostTypeToTier(NetworkManager.currentOutpostType);
				if (tier == -1)
				{
					return;
				}
				UGen.GALogEventCountIncremented("GizmoDeployBackyard", "Deploy");
				UGen.GALogEventCompound("GizmoBlocksBackyard", qtys);
				UGen.GALogEventAtCount("MultipleGizmoDeployBackyard", 2);
				UGen.GALogEventWithCondition("CustomGizmoDeployBackyard", !gizmoRecord.IsStarterGizmo);
				if (BackyardBrawlMiniGame.SessionIsActive)
				{
					UGen.GALogEvent("GizmoDeployBackyardArena");
					UGen.GALogEventCompound("GizmoBlocksBackyardArena", qtys);
				}
			}
			else if (NetworkManager.currentOutpostType == OvermapOutpostType.Movement)
			{
				UGen.GALogEventCountIncremented("GizmoDeploySpeedway", "Deploy");
				UGen.GALogEventCompound("GizmoBlocksSpeedway", qtys);
				UGen.GALogEventAtCount("MultipleGizmoDeploySpeedway", 2);
				UGen.GALogEventWithCondition("CustomGizmoDeploySpeedway", !gizmoRecord.IsStarterGizmo);
				if (MiniGame.ChallengeRace.SessionIsActive)
				{
					UGen.GALogEvent("GizmoDeployedRaceChallenge");
				}

				if (MiniGame.OutpostRace.SessionIsActive)
				{
					UGen.GALogEvent("GizmoDeployedTimeTrial");
				}
			}
			else if (NetworkManager.currentOutpostType == OvermapOutpostType.Toybox)
			{
				UGen.GALogEventCountIncremented("GizmoDeployToyBox", "Deploy");
				UGen.GALogEventCompound("GizmoBlocksToyBox", qtys);
				UGen.GALogEventAtCount("MultipleGizmoDeployToyBox", 2);
				UGen.GALogEventWithCondition("CustomGizmoDeployToyBox", !gizmoRecord.IsStarterGizmo);
			}
		}
	}

	/// <summary>
	/// Downloads the raw file for a special gizmo id, stores it in the starter or AI cache slot as
	/// it is, and calls DeployGizmo again with no record. On a download error nothing is cached,
	/// and onComplete is never called.
	/// </summary>
	public static IEnumerator CacheGizmoCoroutine(int gizmoId, bool buttonPressed, PlayerOrAi driver, Action<Gizmo> onComplete)
	{
		WWW www = new WWW(SingleMonoBehaviour<SaveLoadManager>.instance.GetSpecialGizmoPathForWWW(gizmoId));
		yield return www;
		if (UGen.IsNullOrEmpty(www.error))
		{
			if(gizmoId == starterGizmoId)
			{
				cachedStarterGizmo = www.bytes;
			}
			else
			{
				cachedAiGizmo[GetAiGizmoId(gizmoId)] = www.bytes;
			}
			DeployGizmo(gizmoId, buttonPressed, null, driver, onComplete, true);
		}
	}

	/// <summary>
	/// Starter counterpart of CacheGizmoCoroutine. The downloaded file is gzip-decompressed, its
	/// version prefix is checked, the first block is read and discarded, and the second block holds
	/// the voxels. These are re-archived with SaveArchive and cached before DeployGizmo is called
	/// again.
	/// </summary>
	public static IEnumerator LoadStarterGizmoCoroutine(int gizmoId, bool buttonPressed, PlayerOrAi driver, Action<Gizmo> onComplete)
	{
		WWW www = new WWW(SingleMonoBehaviour<SaveLoadManager>.instance.GetSpecialGizmoPathForWWW(gizmoId));
		yield return www;
		if (UGen.IsNullOrEmpty(www.error))
		{
			byte[] b = null;
			using (MemoryStream compressedStream = new MemoryStream(www.bytes))
			using (Unity.IO.Compression.GZipStream gz = new Unity.IO.Compression.GZipStream(compressedStream, Unity.IO.Compression.CompressionMode.Decompress))
			{
				// A prefix above 7 throws GameArchiveVersionException, which ends the coroutine
				// without a deploy.
				int prefix = GameArchive.ReadPrefix(gz);
				if (prefix > 7)
				{
					throw new GameArchiveVersionException(prefix);
				}
				// This first call only moves the stream past the leading block; its result is
				// dropped.
				GameArchive.Decompress(gz);
				b = GameArchive.Decompress(gz);
			}

			if (gizmoId == starterGizmoId)
			{
				cachedStarterGizmo = GameArchive.SaveArchive(b);
			}
			DeployGizmo(gizmoId, buttonPressed, null, driver, onComplete, true);
		}
	}

    /// <summary>
    /// Accepts a new level only from the early menus; in any other state it schedules
    /// ExitToLastMode after one second and returns false. It records the level and construction
    /// flag, starts fetching the level bytes where this client should, and moves to pre-game.
    /// </summary>
    public bool SelectLevel(LevelRef levelRef, bool loadAsHost, bool _loadIntoConstructionMode, bool isCommons = false)
    {
        UGen.LogCrashlytics("SelectLevel " + levelRef.debugName);
		if(GameStateManager.gameState != GameState.earlyMenus)
		{
			NetworkManager.instance.Invoke("ExitToLastMode", 1f);
            return false;
		}

        loadIntoConstructionMode = _loadIntoConstructionMode;
        active = levelRef;

		// Outside personal homes and build outposts every client downloads; inside them only the
		// host does, and other clients skip the download here.
		if(!(levelRef.isPersonalDaldatec || GameStateManager.IsBuildOutpost) || loadAsHost)
		{
			if (!levelRef.isOffline)
			{
				// Online levels first resolve their record and then load its voxels location. A
				// null record clears active and exits to the pre-lobby.
				loadLevelCoroutine = StartCoroutine(GetLevelRecordAsync(active, (LevelRecord levelRecord) =>
				{
					if (levelRecord == null)
					{
						active = null;
						SingleMonoBehaviour<GameStateManager>.instance.ExitToPreLobby();
					}
					else
					{
						loadLevelCoroutine = StartCoroutine(LoadLevelCoroutine(levelRecord.voxels));
					}
				}));
			} 
			else if (isLevelGizmo)
			{
				// An offline gizmo only switches the game mode here; nothing is downloaded.
				ScoreManager.gameMode = GameMode.gizmo;
			}
			else if (!isLevelNew & loadAsHost)
			{
				// Existing offline levels opened as host load the backup file once when
				// menuToLevelIsBackup is set, clearing the flag, and otherwise load the saved
				// level file.
				if (NetworkManager.menuToLevelIsBackup)
				{
					NetworkManager.menuToLevelIsBackup = false;
					loadLevelCoroutine = StartCoroutine(LoadLevelCoroutine(GetBackupLevelPathForWWW()));
				}
				else
				{
					loadLevelCoroutine = StartCoroutine(LoadLevelCoroutine(GetActiveLevelPathForWWW(isCommons)));
				}
			}
		}
        
		SingleMonoBehaviour<GameStateManager>.instance.SetGameState(GameState.preGame);
		return true;
	}

    /// <summary>
    /// Stops the level download in flight and drops any bytes already received. With no instance
    /// alive it returns first, leaving remoteLevelData as it was.
    /// </summary>
    public static void AbortLoadLevel()
    {
	    if(!SingleMonoBehaviour<SaveLoadManager>.instance)
	    {
		    return;
	    }
	    
	    if (loadLevelCoroutine != null)
        {
            SingleMonoBehaviour<SaveLoadManager>.instance.StopCoroutine(loadLevelCoroutine);
            loadLevelCoroutine = null;
        }
        remoteLevelData = null;
    }

    /// <summary>
    /// Like SelectLevel, but for gizmos, and always into construction. Online gizmos need a cached
    /// record; a missing one clears active and exits. Offline selection loads the starter gizmo
    /// file (id 0). It then resets the unsaved voxel count and sends entry analytics.
    /// </summary>
    public bool SelectGizmo(LevelRef levelRef)
    {
		if(GameStateManager.gameState != GameState.earlyMenus)
		{
            SingleMonoBehaviour<GameStateManager>.instance.ExitToPreLobby();
            return false;
		}

        loadIntoConstructionMode = true;
        active = levelRef;
		ScoreManager.gameMode = GameMode.gizmo;

		if (!levelRef.isOffline)
		{
			LevelRecord gizmo = GetGizmoRecord(active);
			if(gizmo == null)
			{
				active = null;
                SingleMonoBehaviour<GameStateManager>.instance.ExitToPreLobby();
                return false;
			}
			loadLevelCoroutine = StartCoroutine(LoadLevelCoroutine(gizmo.voxels));
		}
		else
		{
			loadLevelCoroutine = StartCoroutine(LoadLevelCoroutine(GetSpecialGizmoPathForWWW(0)));
		}

        ConstructionManager.ResetUnsavedVoxelCount();

        BellaRenAnalytics.SendCohortEvent("EntryInGizmo", true);
        UGen.GALogTutEvent("tut_5_EntryInGizmo");
        if(LoginManager.IsD0)
        {
	        BellaRenAnalytics.SendTimedCohortEvent("D0EntryInGizmo", "D0GizmoButton", true);
        }

        SingleMonoBehaviour<GameStateManager>.instance.SetGameState(GameState.preGame);
        return true;
	}

    /// <summary>
    /// Submits a saved level by name for review. Calls are ignored while one is in flight, and when
    /// not logged in only recentlySaved is set and no callback runs. The image, voxels and game
    /// mode come from the saved archive; if that conversion fails, onFailure runs at once.
    /// </summary>
    public void SubmitLevel(string levelName, Action onSuccess, Action onFailure)
    {
		if(isSubmitting)
		{
			return;
		}
        recentlySaved = true;
        if (LoginManager.isLoggedIn)
        {
            isSubmitting = true;
			// The first submission also records the new-user milestone in the user meta and pushes
			// it.
			if(!LoginManager.user.meta.MapSubmittedNewUserExperienceCompleted())
			{
				LoginManager.user.meta.AddMapSubmittedNUE();
				LoginManager.instance.UpdateUserMeta();
			}

			
			UserMetricsManager.levelSubmits++;

			byte[] image;
			byte[] voxels;
			GameMode fromGameMode;

			if (GameArchive.ConvertFromFileArchiveToVoxelsAndImageAndGameMode(levelName, out image, out voxels, out fromGameMode))
			{
                // Each submission carries the single tag "mobile".
                List<string> tags = new List<string>();
                tags.Add("mobile");
                StatisticsManager.instance.submitLevelCount++;
						StartCoroutine(SubmitLevelCoroutine(levelName, fromGameMode, true, 0, tags.ToArray(), null, image, voxels, () => 
						{ 
							isSubmitting = false;
							if(onSuccess != null)
							{
								onSuccess();
							} 
						}, 
						() =>
						{
							isSubmitting = false;
							if(onFailure != null)
							{ 
								onFailure();
							}
						}));
			}
			else
			{
				isSubmitting = false;
				if(onFailure != null)
				{ 
					onFailure();
				}
			}
		}
	}

	/// <summary>
	/// In a personal home, the build is uploaded to that home's update endpoint. Home ids are
	/// stored negated, so -active.id is the server id: -42 is sent as 42. The privacy flag is
	/// lowercased to "true" or "false", a one-byte placeholder image is sent, and the reply is
	/// ignored. Elsewhere the level is renamed, written to disk with a fresh screenshot, and its
	/// backups are deleted.
	/// </summary>
	public void SaveLevelToFile(string levelName)
	{
        recentlySaved = true;
        if (NetworkManager.isPersonalDaldatec)
        {
	        Server.Send<HomeResponsePost>("player/" + LoginManager.ugid + "/home/" + -active.id + "/update", UGen.Form(
							"title", LoginManager.HomeBaseTitle(),
							"private", GetMyPersonaDaldatec().@private.ToString().ToLower(),
							"image", new byte[1],
							"voxels", SaveLevelToMemory()), (rr) =>
						{
							return;
						},
						null, false);
        }
        else
        {
			// Saving under a name resets the id to 0 and updates the room's display name.
			active.name = levelName;
            active.id = 	0;
			if(PhotonNetwork.CurrentRoom != null)
				PhotonProps.SetDisplayName(PhotonNetwork.CurrentRoom, levelName);
			
			byte[] thumbnail = Graphix.GrabScreenshotSynchronous(iconWidth, iconHeight, Graphix.Format.jpg);
			GameArchive.SaveArchive(GetActiveLevelPath(), thumbnail, ConstructionGameStateManager.level, ugwMeta);
            DeleteLevelBackup();
        }
		UserMetricsManager.UserSavedLevel();
    }

	/// <summary>
	/// Starts an unsaved level: it is named newLevelString, gets id 0 and the death-match mode, and
	/// is written with an empty thumbnail. It is then marked as changed through SaveLevelBackup.
	/// </summary>
	public void SaveNewLevel()
	{
        active.name = newLevelString;
		active.id = 0;
		SingleMonoBehaviour<ScoreManager>.instance.ChooseGameMode(GameMode.death_match);

		if(PhotonNetwork.CurrentRoom != null)
			PhotonProps.SetDisplayName(PhotonNetwork.CurrentRoom, newLevelString);

		GameArchive.SaveArchive(GetActiveLevelPath(), new byte[0], ConstructionGameStateManager.level, ugwMeta);
        SaveLevelBackup();
    }

	/// <summary>
	/// Written with an empty thumbnail under gizmoPrefix, so isStarterGizmo, which checks
	/// starterGizmoPrefix, is false for the saved name.
	/// </summary>
	public void SaveStarterGizmo(string nameSuffix)
	{
        active.name = gizmoPrefix + nameSuffix;
		active.id = 0;

		GameArchive.SaveArchive(GetActiveLevelPath(), new byte[0], ConstructionGameStateManager.level, ugwMeta);
    }

	/// <summary>
	/// AI gizmo files are written without the header the other saves carry; CacheGizmoCoroutine
	/// later hands AI bytes to DeployGizmo unchanged.
	/// </summary>
	public void SaveAiGizmo(string nameSuffix)
	{
        active.name = gizmoPrefix + nameSuffix;
		active.id = 0;

		GameArchive.SaveArchiveWithoutHeader(GetActiveLevelPath(), ConstructionGameStateManager.level, ugwMeta);
    }

	/// <summary>
	/// The in-memory archive is written with File.WriteAllBytes, which replaces any file already at
	/// that path.
	/// </summary>
	public void SaveDemoGizmo(string nameSuffix)
	{
        active.name = "__demogizmo_" + nameSuffix;
		active.id = 0;

		byte[] bytes = GameArchive.SaveArchive(ConstructionGameStateManager.level, ugwMeta);

		File.WriteAllBytes(GetActiveLevelPath(), bytes);
    }

    /// <summary>
    /// Writes no file; it only flags the level as changed.
    /// </summary>
    public void SaveLevelBackup()
    {
        levelHasChanges = true;
    }

    /// <summary>
    /// True when either the active level's backup or the new-level backup exists.
    /// </summary>
    public bool HasLevelBackup()
    {
		string p = FileLocations.LevelNameToBackupFilePath(GetLevelName());
		string p2 = FileLocations.LevelNameToBackupFilePath(newLevelString);
        return File.Exists(p) || File.Exists(p2);
    }

    /// <summary>
    /// Deletes the active backup, the new-level backup and the new-level file itself, each only if
    /// present, then clears loadedWithBackup and the change flag.
    /// </summary>
    public void DeleteLevelBackup()
    {
	    string p = FileLocations.LevelNameToBackupFilePath(GetLevelName());
	    if (File.Exists(p))
	    {
		    File.Delete(p);
	    }

	    p = FileLocations.LevelNameToBackupFilePath(newLevelString);
	    if (File.Exists(p))
	    {
		    File.Delete(p);
	    }

	    p = FileLocations.LevelNameToFilePath(newLevelString);
	    if (File.Exists(p))
	    {
		    File.Delete(p);
	    }

        loadedWithBackup = false;
		ResetChanges();
    }

	/// <summary>
	/// The old path is captured before the rename, and the level is saved to it first. If the new
	/// name maps to a different path, RenameArchive(newPath, path) moves the file: renaming "A" to
	/// "B" saves to A's path and then moves it to B's. The room display name is set without the
	/// null-room check SaveLevelToFile makes.
	/// </summary>
	public void RenameLevel(string newName)
	{
		var path = GetActiveLevelPath();
		recentlySaved = true;
        active.name = newName;
		active.id = 0;

		PhotonProps.SetDisplayName(PhotonNetwork.CurrentRoom, newName);

		byte[] thumbnail = Graphix.GrabScreenshotSynchronous(iconWidth, iconHeight, Graphix.Format.jpg);
				GameArchive.SaveArchive(path, thumbnail, ConstructionGameStateManager.level, ugwMeta);
        DeleteLevelBackup();

		string newPath = GetActiveLevelPath();
		if(!newPath.Equals(path))
		{
			GameArchive.RenameArchive(newPath, path);
		}
		UserMetricsManager.UserSavedLevel();
	}

    /// <summary>
    /// Saves under the current name with a fresh thumbnail.
    /// </summary>
    public void ExportLevelToFile()
    {
        SaveLevelToFile(GetLevelNameWithoutInst());
    }

    /// <summary>
    /// Local check against cached records; the callback runs at once. An empty name, "New" or being
    /// logged out gives false. A title used by another owner is taken, while the player's own
    /// titles count as available.
    /// </summary>
    public void IsNameAvailable(string level, Action<bool> onComplete)
    {
		if(UGen.IsNullOrEmpty(level))
		{
			onComplete(false);
            return;
		}

        if (!LoginManager.isLoggedIn)
        {
            onComplete(false);
            return;
        }
        if(level == "New")
		{
			onComplete(false);
            return;
		}

		foreach (LevelRecord r in levelRecordCache)
		{
			if(r.title == level && r.owner != LoginManager.user.ugid)
			{
				onComplete(false);
				return;
			}
		}

		onComplete(true);
    }

    /// <summary>
    /// Updates only the tags and features of an existing record: no binary data is sent and no
    /// callbacks run.
    /// </summary>
    public void SetTagsAndFeatures(LevelRecord record, string[] tags, string[] feature)
    {
	    TRoutine.Start(SubmitLevelCoroutine(record.title, record.GetGameMode(), false, record.id, tags, feature, null, null, null, null), true);
    }

    public void SetTagsAndFeaturesAndCallback(LevelRecord record, string[] tags, string[] feature, Action onFinish)
    {
	    TRoutine.Start(SubmitLevelCoroutine(record.title, record.GetGameMode(), false, record.id, tags, feature, null, null, onFinish, null), true);
    }

    /// <summary>
    /// Saves the gizmo being built. A gizmo id found in the cache is updated in place; otherwise id
    /// stays 0 and the POST creates a new gizmo. It grabs a portrait, captures unsaved block
    /// quantities, records submittedGizmo and subGizmoQty for the reload that the reply triggers,
    /// and logs save analytics.
    /// </summary>
    public void SubmitGizmo(int gizmoId)
    {
		int id = 0;
		foreach (GizmoRecord r in InventoryManager.GizmoRecordCache)
		{
			if (r.id == gizmoId)
			{
                id = r.id;
				break;
			}
		}
		
        QualitySetting setting = QualityManager.GetEstimatedQualitySetting();
        // Fancy and High quality grab a 512-pixel square portrait; other settings grab 256.
        int size = (setting == QualitySetting.Fancy || setting == QualitySetting.High) ? 512 : 256;
        Texture2D thumb = Graphix.GrabGizmoScreenshot(size, size);
        LevelRecord gizmo = FindGizmoRecord(gizmoId);

        // The new portrait is cached under the record's image key, so the gizmo's icon updates
        // right away.
        if (gizmo != null)
        {
            Sprite image = Sprite.Create(thumb, new Rect(0, 0, thumb.width, thumb.height), Vector2.zero, 100);
            AvatarPortraitCache.Add(gizmo.image, image);
        }

        // An empty build saves the starter gizmo's blocks. This changes only the blocks string and
        // analytics, since the request id was fixed above.
        if(ConstructionManager.GetAllVoxelCount() < 1)
		{
		    gizmoId = starterGizmoId;
		}
		gizmoBlockChangeList = ConstructionManager.GetUnsavedVoxelQuantities();

        string blocksForSaving = GizmoRecord.GetBlocksForSaving(gizmoId);

        UGen.GALogEventCompound("GizmoUsage", ConstructionManager.GetAllGizmoBlockQuantities());

		// A first save after purchase is one with no SavedGizmo player state and no recorded
		// changes; only then does the meta flag go to the server.
		bool isFirstSaveAfterPurchase = 
			!LoginManager.HasPlayerState(PlayerState.SavedGizmo)
			&& !LevelHasChanges;

		string metaString = JsonUtility.ToJson(new GizmoRecord.Meta()
		{
			isStarterGizmo = isFirstSaveAfterPurchase.ToString()
		});

        WWWForm form = new WWWForm();
        form.AddBinaryData("image", thumb.EncodeToPNG());
        form.AddBinaryData("voxels", SaveLevelToMemory());
		form.AddField("blocks", blocksForSaving);
		if(isFirstSaveAfterPurchase)
		{
			form.AddField("meta", metaString);	
		}
        // These must be set before the request, because the reload triggered by the reply reads
        // them.
        submittedGizmo = id;
		subGizmoQty = true;
        Server.Send<GizmoResponsePOST>("player/" + LoginManager.user.ugid + "/gizmo" + (id == 0 ? "" : ("/" + id + "/update")), form, (response) =>
        {
            LoadGizmosFromServerCoroutine(null);
        }, null, false);
        if (id == 0)
		{
			UGen.GALogEvent("GizmoAdded");
		}
        UGen.GALogEventWithCondition("GizmoSaved", isLevelGizmo, AnalyticsEventFlags.shareWithAppFlyer);

        if (isLevelGizmo && LoginManager.IsD0)
        {
	        UGen.GALogTimedEvent("D0GizmoSaved", "D0EntryInGizmo", false);
        }

        
        var gizmoStats = SingleMonoBehaviour<ConstructionGameStateManager>.instance.GetGizmoStats();
        UGen.GALogEventWithCondition("GSavedNoGun", !gizmoStats.HasGunMountBlock);
        UGen.GALogEventWithCondition("GSavedNoWheel", !gizmoStats.HasWheelOrPropeller);
        UGen.GALogEventWithCondition("GSavedNoSteering", !gizmoStats.HasSteeringWheelBlock);
        UGen.GALogEventWithCondition("GSavedNoEngine", !gizmoStats.HasEngineBlock);
        UGen.GALogEventWithCondition("GSavedWithWheel", gizmoStats.HasWheel);
        UGen.GALogEventWithCondition("GSavedWithPropel", gizmoStats.HasPropeller);
        UGen.GALogEventWithCondition("GSavedwithBuddy", ConstructionManager.ContainsVoxelType(VoxelType.gizmoPassengerStand));
        UGen.GALogEventWithCondition("GSavedWithWing", gizmoStats.HasWing);
        UGen.GALogEventWithCondition("GSavedWithBalloon", gizmoStats.HasBalloon);
        UGen.GALogEventWithCondition("GSavedWithSticky", ConstructionManager.ContainsVoxelType(VoxelType.stickyWheel));
        UGen.GALogEventWithCondition("GSavedWithVanity", gizmoStats.GetBlockCount(VoxelCategories.Vanity) > 0);
        UGen.GALogEventWithCondition("GSavedWithL2", gizmoStats.GetBlockCount(VoxelCategories.Level2) > 0);
    }

    /// <summary>
    /// Filled by CollectGizmoBuildMetrics and consumed once by SyncGizmoBuildMetricsWithServer.
    /// </summary>
    public static GizmoBuildMetrics CachedBuildMetrics = null;

    /// <summary>
    /// Snapshots the build's stats and counts distinct wheel types among the construction level's
    /// direct children. Three copies of one wheel plus one other wheel count as 2. With no
    /// construction manager, the snapshot is cleared instead.
    /// </summary>
    public static void CollectGizmoBuildMetrics()
    {
        if(SingleMonoBehaviour<ConstructionGameStateManager>.instance == null)
        {
            CachedBuildMetrics = null;
            return;
        }

        var gizmoStats = SingleMonoBehaviour<ConstructionGameStateManager>.instance.GetGizmoStats();

        var wheelTypes = new HashSet<VoxelType>();
        foreach(Transform blockTransform in ConstructionGameStateManager.level.transform)
        {
            var blockData = blockTransform.GetComponent<VoxelData>();
            if(blockData != null && blockData.hasCategory(VoxelCategories.Wheel) && !wheelTypes.Contains(blockData.voxelType))
                wheelTypes.Add(blockData.voxelType);
        }

        CachedBuildMetrics = new GizmoBuildMetrics()
        {
            gizmoStats = gizmoStats,
            lvl3Count = gizmoStats.GetBlockCount(VoxelCategories.Level3),
            lvl4Count = gizmoStats.GetBlockCount(VoxelCategories.Level4),
            lvl5Count = gizmoStats.GetBlockCount(VoxelCategories.Level5),
            wheelTypes = wheelTypes.Count
        };
    }

    /// <summary>
    /// Takes the snapshot and clears it first, so each snapshot reports once. Thresholds: at least
    /// 5 level-3 parts, 4 level-4 parts, 5 level-5 parts and 4 wheel types. A flying part also
    /// counts, and so does having four gun mounts with mass below the supported mass. Exactly one
    /// or two wheels, and four gun mounts, each count. Durability checks are independent: 650
    /// reports both the 500 and the 600 metric.
    /// </summary>
    public void SyncGizmoBuildMetricsWithServer(int gizmoId)
    {
        GizmoBuildMetrics gizmoMetrics = CachedBuildMetrics;
        CachedBuildMetrics = null;

        if (gizmoMetrics == null)
        {
            return;
        }        

        int lvl3Count = gizmoMetrics.lvl3Count;
        UGen.GALogEventWithCondition("GSavedWithL3", lvl3Count > 0);
        if (lvl3Count >= 5)
        {
            ProgressionDataManager.SyncMetricWithServer(ProgressionMetric.GizmosCreated5level3parts);
        }

        int lvl4Count = gizmoMetrics.lvl4Count;
        UGen.GALogEventWithCondition("GSavedWithL4", lvl4Count > 0);
        if (lvl4Count >= 4)
        {
            ProgressionDataManager.SyncMetricWithServer(ProgressionMetric.GizmosCreated4level4parts);
        }        

        int lvl5Count = gizmoMetrics.lvl5Count;
        UGen.GALogEventWithCondition("GSavedWithL5", lvl5Count > 0);
        if (lvl5Count >= 5)
        {
            ProgressionDataManager.SyncMetricWithServer(ProgressionMetric.GizmosCreated5level5parts);
        }

        if (gizmoMetrics.wheelTypes >= 4)
        {
            ProgressionDataManager.SyncMetricWithServer(ProgressionMetric.GizmosCreated4DifferentWheels, gizmoId.ToString());
        }

        if (gizmoMetrics.gizmoStats.HasPropeller || gizmoMetrics.gizmoStats.HasWing || gizmoMetrics.gizmoStats.HasBalloon)
        {
            ProgressionDataManager.SyncMetricWithServer(ProgressionMetric.GizmosCreatedFlying, gizmoId.ToString());

            if (gizmoMetrics.gizmoStats.GunMountCount == 4 && gizmoMetrics.gizmoStats.Mass < gizmoMetrics.gizmoStats.SupportedMass)
            {
                ProgressionDataManager.SyncMetricWithServer(ProgressionMetric.GizmosCreated4GunMountsFlyingNoWeightPenalty, gizmoId.ToString());
            } 
        }

        if (gizmoMetrics.gizmoStats.WheelCount == 1)
        {
            ProgressionDataManager.SyncMetricWithServer(ProgressionMetric.GizmosCreated1WheelOnly, gizmoId.ToString());
        }

        if (gizmoMetrics.gizmoStats.WheelCount == 2)
        {
            ProgressionDataManager.SyncMetricWithServer(ProgressionMetric.GizmosCreated2WheelsOnly, gizmoId.ToString());
        }

        if (gizmoMetrics.gizmoStats.GunMountCount == 4)
        {
            ProgressionDataManager.SyncMetricWithServer(ProgressionMetric.GizmosCreated4GunMounts, gizmoId.ToString());
        }

        if (gizmoMetrics.gizmoStats.TopSpeed.Value >= 500f)
        {
            ProgressionDataManager.SyncAggregateMetricWithServer(ProgressionMetric.GizmosCreated500Engine, 1, gizmoId.ToString());
        }

        if (gizmoMetrics.gizmoStats.Durability.Value >= 500f)
        {
            ProgressionDataManager.SyncMetricWithServer(ProgressionMetric.GizmosCreated500Durability, gizmoId.ToString());
        }

        if (gizmoMetrics.gizmoStats.Durability.Value >= 600f)
        {
            ProgressionDataManager.SyncMetricWithServer(ProgressionMetric.GizmosCreated600Durability, gizmoId.ToString());
        }
    }

    /// <summary>
    /// Sends the delete for the current gizmo without the one-gizmo check the DeleteGizmo overloads
    /// make.
    /// </summary>
    public void DeleteCurrentGizmo()
    {
        if (InventoryManager.CurrentGizmoRecord != null)
        {
	        SendServerDeleteGizmoRequest(InventoryManager.CurrentGizmoRecord);
        }
	}
	
	/// <summary>
	/// Refuses to delete the player's only gizmo, and otherwise deletes the first gizmo whose name
	/// matches.
	/// </summary>
	public void DeleteGizmo(string gizmoName)
	{
        if (InventoryManager.GizmoRecordCache.Length == 1)
            return;

		GizmoRecord gr = null;
		foreach (GizmoRecord r in InventoryManager.GizmoRecordCache)
		{
			if(r.GizmoName == gizmoName)
			{
				gr = r;
				break;
			}
		}
		if(gr == null)
			return;
		
		SendServerDeleteGizmoRequest(gr);
	}

	public void DeleteGizmo(int id)
	{
        if (InventoryManager.GizmoRecordCache.Length == 1)
		    return;

		for (int i = 0; i < InventoryManager.GizmoRecordCache.Length; ++i)
		{
			GizmoRecord r = InventoryManager.GizmoRecordCache[i];
			if(r.id == id)
			{
				SendServerDeleteGizmoRequest(r);
				return;
			}
		}
	}

	/// <summary>
	/// submittedGizmo is set before the request, because OnDeleteGizmoForBlocks removes the cache
	/// entry by that id.
	/// </summary>
	private void SendServerDeleteGizmoRequest(GizmoRecord gizmoRecord)
	{
		submittedGizmo = gizmoRecord.id;
		Server.DeleteGizmo(gizmoRecord, 
		delegate(GizmoDeleteResponse dr)
		{
			OnDeleteGizmoForBlocks(gizmoRecord);
		});
	}

	/// <summary>
	/// Returns the deleted gizmo's blocks to the player's stock, removes the gizmo by
	/// submittedGizmo and resets that to -1. Loadouts still pointing at it are pruned, and the
	/// inventories and loadout tray are refreshed.
	/// </summary>
	private void OnDeleteGizmoForBlocks(GizmoRecord gizmoRecord)
	{
		Voxels.AddBlockQuantities(gizmoRecord.blocks);
		InventoryManager.UpdateGizmoBlocksCache();

		InventoryManager.RemoveGizmoFromGizmoRecordCache(submittedGizmo);

		submittedGizmo = -1;

		InventoryManager.UpdateGizmosCache();
		InventoryManager.RemovedUnusedGizmosFromGizmoLoadouts();
		InventoryManager.UpdateInventory(InventoryType.Gizmos);
		InventoryManager.UpdateInventory(InventoryType.GizmoBlocks);
		InventoryManager.UpdateInventory(InventoryType.GizmoStatsBlocks);
		GizmoLoadoutTray.instance?.Populate();
	}

    /// <summary>
    /// Creates or updates an arena on the server, then reloads the level list, and only after that
    /// runs onSuccess or onFailure. The request URL is player/{owner}/arena for a new arena, with
    /// /{id}/update appended when an id is known.
    /// </summary>
    IEnumerator SubmitLevelCoroutine(string levelName, GameMode gameMode, bool includeBinaryData, int overrideLevelId, string[] tags, string[] feature, byte[] imageOverride, byte[] voxelsOverride, Action onSuccess, Action onFailure)
    {
	    int id = overrideLevelId;
	    int owner = LoginManager.user.ugid;
	    // With no id given, a pending record with the same title is reused: its id, owner, tags
	    // and features replace the arguments.
	    if (id == 0)
	    {
		    foreach (LevelRecord r in levelRecordCache)
		    {
			    if (r.title == levelName && !r.isActivated)
			    {
				    feature = r.feature;
				    tags = r.tags;
				    id = r.id;
				    owner = r.owner;
				    break;
			    }
		    }
	    }
	    
	    // The owner is then taken from the first cached record with this title, approved or not,
	    // so the URL targets the existing owner's arena.
	    foreach (LevelRecord r in levelRecordCache)
	    {
		    if (r.title == levelName)
		    {
			    owner = r.owner;
			    break;
		    }
	    }

		
        WWWForm form = new WWWForm();
        form.AddField("title", levelName);
        form.AddField("kind", gameMode.ToString());
        form.AddField("coop", "0");
        // Every submission declares two teams of four and no co-op.
        form.AddField("teams", "[{\"name\": \"Blue Team\",\"max\": 4}, {\"name\": \"Orange Team\",\"max\": 4}]");
        if(tags != null)
		foreach (string s in tags)
		{
			if(!UGen.IsNullOrEmpty(s))
				form.AddField("tags", s);
        }
        if(feature != null)
		foreach (string s in feature)
		{
			if(!UGen.IsNullOrEmpty(s))
				form.AddField("feature", s);
        }
		// Without binary data only metadata changes. With it, the overrides are sent when given,
		// and otherwise a fresh screenshot and the current build.
		if (includeBinaryData)
		{
			form.AddBinaryData("image", imageOverride != null ? imageOverride : Graphix.GrabScreenshotSynchronous(iconWidth, iconHeight, Graphix.Format.jpg));
            form.AddBinaryData("voxels", voxelsOverride != null ? voxelsOverride : SaveLevelToMemory());
		}
		// The shared request headers are merged into the form's own headers, which carry the form
		// content type.
		var headers = form.headers;
		Photon.Realtime.Extensions.Merge(headers, UGen.garmerioHeaders);
        // wwwsInFlight brackets the request so other code can see a request is pending.
        ++LoginManager.wwwsInFlight;
        WWW www = new WWW(Server.inventory + "player/" + owner + "/arena" + (id == 0 ? "" : ("/" + id + "/update")), form.data, headers);
        yield return www;
        --LoginManager.wwwsInFlight;
        UGen.LogWww(www);

	    // An empty or non-JSON body, as after a network error, has no errors to log.
	    SubmitLevelResponse res = default;
	    try
	    {
		    res = JsonConvert.DeserializeObject<SubmitLevelResponse>(www.text);
	    }
	    catch (JsonException)
	    {
	    }
        // The callback is chosen by transport error alone; a parsed error map is only logged.
        Action onComplete;
	    if (!string.IsNullOrEmpty(www.error))
	    {
		    UGen.LogIfError(res.errors);
            onComplete = onFailure;
	    }
	    else
	    {
            onComplete = onSuccess;
	    }
	    yield return (LoadLevelsFromServerCoroutine(false, onComplete));
    }

	/// <summary>
	/// Current stop in the ToggleScene cycle.
	/// </summary>
	private static SceneSize sceneSize = SceneSize.Small;

	/// <summary>
	/// An empty scene name clears ugwMeta, which means the default small scene; otherwise a square
	/// meta is built with the given span and height.
	/// </summary>
	static void SetSceneData(SceneSize size, string sceneName = "", int span = 0, int newHeight = 0)
	{
		sceneSize = size;

		if(UGen.IsNullOrEmpty(sceneName))
		{
			ugwMeta = null;
		}
		else
		{
			ugwMeta = new UGWMeta(){scene = sceneName, spanX = span, spanZ = span, height = newHeight};
		}
	}

	/// <summary>
	/// Large and LargeNight give 200 by 200, Medium 160, and the three mesa and sunset sizes 280;
	/// Small and any other value give 100. The spans are read from the static fields, so changing a
	/// field changes the result.
	/// </summary>
	public static (int dimsX, int dimsY) GetSceneDims(SceneSize sceneSize)
	{
		switch(sceneSize)
		{
			case SceneSize.Large:
			case SceneSize.LargeNight:
				return (largeSpan, largeSpan);
			case SceneSize.Medium:
				return (mediumSpan, mediumSpan);
			case SceneSize.MesaOutpost:
				return (mesaDaySpan, mesaDaySpan);
			case SceneSize.MesaDay:
				return (mesaDaySpan, mesaDaySpan);
			case SceneSize.QjiSunset:
				return (mesaDaySpan, mesaDaySpan);
		}
		return (100, 100);
	}

	/// <summary>
	/// Square spans handed to UGWMeta and GetSceneDims.
	/// </summary>
	internal static int mediumSpan = 160;
	internal static int largeSpan = 200;
	internal static int mesaDaySpan = 280;
	internal static int mesaOutpostSpan = 280;
	internal static int qJiSunsetSpan = 280;
	internal static int largeNightSpan = 200;

	/// <summary>
	/// Matches the scene name against SceneType names; unknown names map to Small. A null meta
	/// throws.
	/// </summary>
	public static SceneSize GetSceneSize(u.UGWMeta meta)
	{
		if(meta.scene.Equals(BellaRenGlobalConsts.SceneType.MountainDayMedium.ToString()))
		{
			return SceneSize.Medium;
		}
		else if(meta.scene.Equals(BellaRenGlobalConsts.SceneType.MountainDayLarge.ToString()))
		{
			return SceneSize.Large;
		}
		else if(meta.scene.Equals(BellaRenGlobalConsts.SceneType.MesaRaceDay.ToString()))
		{
			return SceneSize.MesaDay;
		}
		else if(meta.scene.Equals(BellaRenGlobalConsts.SceneType.MesaRaceOutpost.ToString()))
		{
			return SceneSize.MesaOutpost;
		}
		else if(meta.scene.Equals(BellaRenGlobalConsts.SceneType.MtQjiSunset.ToString()))
		{
			return SceneSize.QjiSunset;
		}
		else if(meta.scene.Equals(BellaRenGlobalConsts.SceneType.MountainNightLarge.ToString()))
		{
			return SceneSize.LargeNight;
		}
		return SceneSize.Small;
	}

	public enum SceneSize
	{
		Small,
		Medium,
		Large,
		MesaDay,
		QjiSunset,
		MesaOutpost,
		LargeNight,
    }

	/// <summary>
	/// Cycles Small, Medium, Large, MesaDay, MesaOutpost, QjiSunset, LargeNight and back to Small.
	/// Medium and Large get height 200 and the others 300. Any unlisted value jumps to Large. It
	/// then applies the scene and moves the local player to the build start position.
	/// </summary>
	public SceneSize ToggleScene()
	{
		switch(sceneSize)
		{
			case SceneSize.Large:
				SetSceneData(SceneSize.MesaDay, BellaRenGlobalConsts.SceneType.MesaRaceDay.ToString(), mesaDaySpan, 300);
				break;
			case SceneSize.MesaDay:
				SetSceneData(SceneSize.MesaOutpost, BellaRenGlobalConsts.SceneType.MesaRaceOutpost.ToString(), mesaOutpostSpan, 300);
				break;
			case SceneSize.MesaOutpost:
				SetSceneData(SceneSize.QjiSunset, BellaRenGlobalConsts.SceneType.MtQjiSunset.ToString(), qJiSunsetSpan, 300);
				break;
			case SceneSize.QjiSunset:
				SetSceneData(SceneSize.LargeNight, BellaRenGlobalConsts.SceneType.MountainNightLarge.ToString(), largeNightSpan, 300);
				break;
			case SceneSize.LargeNight:
				SetSceneData(SceneSize.Small);
				break;
			case SceneSize.Small:
				SetSceneData(SceneSize.Medium, BellaRenGlobalConsts.SceneType.MountainDayMedium.ToString(), mediumSpan, 200);
				break;
			default:
				SetSceneData(SceneSize.Large, BellaRenGlobalConsts.SceneType.MountainDayLarge.ToString(), largeSpan, 200);
				break;
		}
		Apply(ugwMeta);
		PlayerCharacter pc = PlayerCharacter.localInstance;

		if(pc)
		{
			pc.tr.position = CameraManager.instance.InitBuildPos;
		}
		return sceneSize;
	}

	/// <summary>
	/// Puts the large mountain scene straight in place, with height 200.
	/// </summary>
	public static void SetLargeScene()
	{
		sceneSize = SceneSize.Large;
		ugwMeta = new UGWMeta(){scene = BellaRenGlobalConsts.SceneType.MountainDayLarge.ToString(), spanX = largeSpan, spanZ = largeSpan, height = 200};
		Apply(ugwMeta);
	}


    public Coroutine SetMultipleTagsAndFeatures(int[] levelIDs, string[] tags, string[] feature, Action onFinish = null)
    {
	    return StartCoroutine(UpdateMultipleLevels(levelIDs, tags, feature, onFinish, null));
    }

    /// <summary>
    /// Collects the records' ids and hands them to the same batch update as the id overload.
    /// </summary>
    public Coroutine SetMultipleTagsAndFeatures(LevelRecord[] record, string[] tags, string[] feature, Action onFinish = null)
    {
	    List<int> ids = new List<int>();
	    for (int i = 0; i < record.Length; ++i)
	    {
		    ids.Add(record[i].id);
	    }
	    
	    return StartCoroutine(UpdateMultipleLevels(ids.ToArray(), tags, feature, onFinish, null));
    }

    /// <summary>
    /// Sends one batch tag and feature update for several arenas. The filtered ids become the query
    /// string; when none remain, the request has no query at all. The rest follows
    /// SubmitLevelCoroutine: the reply errors are logged, the list is reloaded, and then the chosen
    /// callback runs.
    /// </summary>
    IEnumerator UpdateMultipleLevels(int[] levelIDs, string[] tags, string[] feature, Action onSuccess, Action onFailure)
    {
	    List<int> ids = new List<int>(levelIDs);
	    // Ids below 1 are dropped. For example, [3, 0, -2, 7] becomes "?id=3&id=7".
	    ids.RemoveAll((int item) => {return item < 1;});
		string refinedIDs = "";
		for(int i = 0; i < ids.Count; i++)
		{
			refinedIDs += (i == 0 ? "?id=" : "&id=") + ids[i];
		}

        WWWForm form = new WWWForm();
	    if (tags != null)
	    {
		    foreach (string s in tags)
		    {
			    if (!UGen.IsNullOrEmpty(s))
				    form.AddField("tags", s);
		    }
	    }

	    if (feature != null)
	    {
		    foreach (string s in feature)
		    {
			    if (!UGen.IsNullOrEmpty(s))
				    form.AddField("feature", s);
		    }
	    }
		    
        ++LoginManager.wwwsInFlight;
        WWW www = new WWW(Server.catalog + "arenas" + refinedIDs, form.data, UGen.garmerioHeaders);
        yield return www;
        --LoginManager.wwwsInFlight;
        UGen.LogWww(www);
	    // An empty or non-JSON body, as after a network error, has no errors to log.
	    SubmitLevelResponse res = default;
	    try
	    {
		    res = JsonConvert.DeserializeObject<SubmitLevelResponse>(www.text);
	    }
	    catch (JsonException)
	    {
	    }
        Action onComplete;
	    if (!string.IsNullOrEmpty(www.error))
	    {
		    UGen.LogIfError(res.errors);
            onComplete = onFailure;
	    }
	    else
	    {
            onComplete = onSuccess;
	    }
	    yield return (LoadLevelsFromServerCoroutine(false, onComplete));
    }

    /// <summary>
    /// File.Delete does not throw for a missing file, so this works for levels never saved locally.
    /// The server copy is deleted only when a record exists.
    /// </summary>
    public void DeleteCurrentLevel()
    {
        var path = GetActiveLevelPath();
        File.Delete(path);
	    if (GetActiveLevelRecord() != null)
	    {
		    StartCoroutine(DeleteOrRejectLevel(active, false, null));
	    }
    }

    /// <summary>
    /// Deletes the named level's local file, and its server copy only when its id has a cached
    /// record.
    /// </summary>
    public void DeleteLevel(LevelId level, Action onComplete)
    {
        var path = FileLocations.LevelNameToFilePath(level.name);
        File.Delete(path);
	    if (GetLevelRecord(level.id) != null)
	    {
		    StartCoroutine(DeleteOrRejectLevel(level, false, onComplete));
	    }
    }

    /// <summary>
    /// Posts an empty form to the arena's /reject or /delete endpoint and only logs the reply. It
    /// then reloads the level list, so completeCallback runs after the cache reflects the change.
    /// </summary>
    public IEnumerator DeleteOrRejectLevel(LevelId level, bool isReject = false, Action completeCallback = null)
    {
        ++LoginManager.wwwsInFlight;
        WWW www = new WWW(Server.inventory + "player/" + LoginManager.ugid + "/arena/" + level.id + (isReject ? "/reject" : "/delete"), UGen.GetDummyWWWFormData(), UGen.garmerioHeaders);
        yield return www;
        --LoginManager.wwwsInFlight;
        UGen.LogWww(www);

        yield return LoadLevelsFromServerCoroutine(false, completeCallback);
    }

    /// <summary>
    /// Archives the construction level together with the current scene metadata.
    /// </summary>
    public byte[] SaveLevelToMemory()
    {
        return GameArchive.SaveArchive(ConstructionGameStateManager.level, ugwMeta);
    }

    /// <summary>
    /// "New" and newLevelString both count as new. Reads active.name, so it throws when nothing is
    /// active.
    /// </summary>
    public static bool isLevelNew
	{
		get
		{
			return (active.name == "New" || active.name == newLevelString);
		}
	}

	/// <summary>
	/// Levels use isLevelNew. A gizmo counts as new when its id is 0 or when it has no record in
	/// the gizmo cache.
	/// </summary>
	public static bool isLevelOrGizmoNew
	{
		get
		{
			if(!active.isGizmo)
			{
				return isLevelNew;
			}
			return active.id == 0 || FindGizmoRecord(active.id) == null;
		}
	}

	public static bool isStarterGizmo
	{
		get
		{
			return active.name.StartsWith(starterGizmoPrefix);
		}
	}

	/// <summary>
	/// The only one of these flags that tolerates a null active.
	/// </summary>
	public static bool isLevelGizmo
	{
		get
		{
			return (active != null && active.isGizmo);
		}
	}

	/// <summary>
	/// Makes meta the current scene description and rebuilds the grid from it. With no scene name,
	/// personal homes get the small gallery scene and other levels the large one; a name that does
	/// not parse also gets the large one. The background scene, scene icon, grid scale and minimap
	/// then follow, treating a null meta as Small.
	/// </summary>
	public static void Apply(UGWMeta meta)
	{
		ugwMeta = meta;
		Grid.SetupGrid(meta);
		BellaRenGlobalConsts.SceneType scene;
		
		if (meta == null || UGen.IsNullOrEmpty(meta.scene))
		{
			if (NetworkManager.isPersonalDaldatec)
			{
				scene = BellaRenGlobalConsts.SceneType.GalleriesSmallDay;
			}
			else
			{
				scene = BellaRenGlobalConsts.SceneType.GalleriesLargeDay;
			}
		}
		else if (!Enum.TryParse(meta.scene, out scene))
		{
			scene = BellaRenGlobalConsts.SceneType.GalleriesLargeDay;
		}

        SetBackgroundScene(scene);
        UndoController.instance.UpdateToggleSceneIcon(meta == null ? SceneSize.Small : meta.GetSceneSize());
        GameStateManager.instance.UpdateGridScale(false);
        if (MinimapController.instance != null)
        {
	        MinimapController.instance.SetMinimapDims(meta == null ? SceneSize.Small : meta.GetSceneSize());
        }
    }

	/// <summary>
	/// Prepares the scene for construction from remoteLevelData. New gizmos take their scene from
	/// the downloaded starter archive, or the default scene when there is no starter; new levels
	/// get the large scene. Existing levels parse the bytes, and a missing or corrupt download
	/// exits to the pre-lobby after 0.125 seconds.
	/// </summary>
	public static void LoadCurrentLevelIntoConstructionLevel()
	{
		if (isLevelOrGizmoNew)
		{
			if (isLevelGizmo)
			{
				if(isStarterGizmo)
				{
					// Starter parse errors are only logged; the bytes are still cleared.
					try
					{
						Apply(GameArchive.LoadGameDataFromArchive(remoteLevelData));
					}
					catch (Exception e)
					{
						UGen.LogException(e);
					}
				}
				else
				{
					Apply(null);
				}
				remoteLevelData = null;
				return;
			}
			
			SetLargeScene();
		}
		else
		{
			if (remoteLevelData != null)
			{
				try
				{
					// The host in the pre-lobby, or the master client of an offline level, holds a
					// full archive; other clients get the plain voxel format. The same test picks
					// the parse mode in LoadCurrentLevel.
					if((NetworkManager.isPreLobby && (!GameStateManager.IsBuildOutpost || PhotonNetwork.IsMasterClient)) 
					|| (active.isOffline && PhotonNetwork.IsMasterClient))
					{
						Apply(GameArchive.LoadGameDataFromArchive(remoteLevelData));
					}
					else
					{
						Apply(GameArchive.LoadGameDataFromVoxels(remoteLevelData));
					}
				}
				catch (Exception)
				{
                    remoteLevelData = null;
					SingleMonoBehaviour<SaveLoadManager>.instance.Invoke("ExitToPreLobby", 0.125f);
					return;
				}

				remoteLevelData = null;

                // Non-master clients in a build outpost also request the block configuration list.
                if(GameStateManager.IsBuildOutpost)
                {
                    if(!PhotonNetwork.IsMasterClient)
                    {
                        ConstructionManager.instance.CmdRetrieveBlockConfigurationList();
                    }
                }
				return;
			}

			SingleMonoBehaviour<SaveLoadManager>.instance.Invoke("ExitToPreLobby", 0.125f);
		}
	}

	/// <summary>
	/// Returns the voxels of the selected level and applies its scene. New levels and gizmos return
	/// null and apply the default scene. Missing or unreadable bytes schedule an exit and return a
	/// one-element array of default structs, so callers get a non-null array.
	/// </summary>
	public static VoxelStruct[] LoadCurrentLevel()
	{
		VoxelStruct[] results = null;
		UGWMeta meta = null;

        if (isLevelOrGizmoNew)
		{
			remoteLevelData = null;
		}
		else
		{
			byte[] levelData = remoteLevelData;
			if (levelData == null)
			{
				SingleMonoBehaviour<SaveLoadManager>.instance.Invoke("ExitToPreLobby", 0.125f);
				return new VoxelStruct[1];
			}

			// The bytes are cleared before parsing, so a failing archive is not parsed a second
			// time.
			remoteLevelData = null;
			try
			{
				bool loadDataOnly = false;
				if(((NetworkManager.isPreLobby && (!GameStateManager.IsBuildOutpost || PhotonNetwork.IsMasterClient)) 
				|| (active.isOffline && PhotonNetwork.IsMasterClient)))
				{
					loadDataOnly = true;
				}
				var lvlData = GameArchive.LoadVoxelsFromArchive(levelData, loadDataOnly);
				results = lvlData.Item1;
				meta = lvlData.Item2;
			}
			catch (Exception)
			{
				SingleMonoBehaviour<SaveLoadManager>.instance.Invoke("ExitToPreLobby", 0.125f);
				return new VoxelStruct[1];
			}
		}

		Apply(meta);
		return results;
	}

	/// <summary>
	/// Target for Invoke by method name, which needs the method on this component.
	/// </summary>
	void ExitToPreLobby()
	{
		SingleMonoBehaviour<GameStateManager>.instance.ExitToPreLobby();
	}

	static internal LevelRecord GetMyPersonaDaldatec()
	{
		return GetPersonalDaldatecByOwner(LoginManager.user.ugid);
	}
	static internal LevelRecord GetPersonalDaldatecById(int id)
	{
		return personalQuirks.Find((q) => {return q.id == id;});
	}
	/// <summary>
	/// FindLast picks the record added last, so after a reload the newest copy of an owner's home
	/// wins.
	/// </summary>
	static internal LevelRecord GetPersonalDaldatecByOwner(int ugid)
	{
		return personalQuirks.FindLast((q) => {return q.owner == ugid;});
	}

	/// <summary>
	/// A cached home answers at once. Otherwise the owner's homes are reloaded, and then either
	/// onComplete or noPersonalDaldatec runs.
	/// </summary>
	static internal void GetPersonalDaldatecByOwner(int ugid, Action<LevelRecord> onComplete, Action noPersonalDaldatec)
	{
		var lr = GetPersonalDaldatecByOwner(ugid);
		if(lr != null)
		{
			onComplete(lr);
			return;
		}
		LoadPersonalQuirks(ugid, () =>
		{
			lr = GetPersonalDaldatecByOwner(ugid);
			if(lr == null)
			{
				noPersonalDaldatec?.Invoke();
			}
			else
			{
				onComplete(lr);
			}
		});
	}

	/// <summary>
	/// Always reloads before answering, even when a record is cached.
	/// </summary>
	static internal void GetPersonalDaldatecByOwnewrNoCache(int ugid, Action<LevelRecord> onComplete, Action noPersonalDaldatec)
	{
		LoadPersonalQuirks(ugid, () =>
		{
			LevelRecord lr = GetPersonalDaldatecByOwner(ugid);
			if(lr == null)
			{
				noPersonalDaldatec?.Invoke();
			}
			else
			{
				onComplete(lr);
			}
		});
	}

	/// <summary>
	/// Logged in with the server online, admins with the admin window open reload the level list,
	/// and the menu windows initialize. Home records for the user's ugid are loaded either way.
	/// </summary>
	public void LoadLevelsFromServer()
	{
		if (LoginManager.isLoggedIn && !Config.serverOffline)
		{
			if (LoginManager.isAdmin && SingleWindow<AdminIndexController>.instance != null)
			{
				LoadLevelsFromServerCoroutine(true, null);
			}

			InitializationOnStartup();
		}

		LoadPersonalQuirks(LoginManager.user.ugid);
	}

	public IEnumerator LoadDemoGizmosOnStartupRoutine()
	{
		yield return LoadDemoGizmosFromServer(null);
	}

	/// <summary>
	/// The inventory window runs its startup step only after the gizmo list arrives, and only if
	/// the window existed when this started.
	/// </summary>
	public IEnumerator LoadGizmoBlocksOnStartupRoutine()
	{
		Action onComplete = null;
		if (SingleWindow<InventoryMenuController>.instance != null)
		{
			onComplete = () =>
			{
				SingleWindow<InventoryMenuController>.instance.OnStartup();
			};
		}

		yield return LoadGizmosFromServerCoroutine(onComplete);
	}

	void InitializationOnStartup()
    {
        if (SingleWindow<GalleryMenuController>.instance != null)
	    {
		    SingleWindow<GalleryMenuController>.instance.InitializeOnStartup();
	    }
	    
        if (SingleWindow<BuildIndexController>.instance != null)
	    {
		    SingleWindow<BuildIndexController>.instance.InitializeOnStartup();
	    }

        if (SingleWindow<AdminIndexController>.instance != null)
		{
			SingleWindow<AdminIndexController>.instance.InitializeOnStartup();
		}
	}
	/// <summary>
	/// Builds the Cloud Storage URL from a fixed base, Server.serverSuffix and the file name, so
	/// each suffix has its own ghost folder.
	/// </summary>
	static string GetGhostArchiveFirebasePath(string filename)
	{
		return "gs://game-storage.example/ugw/racing-ghosts" + Server.serverSuffix + "/" + filename;
	}

	/// <summary>
	/// Returns without a callback when storage is not ready. A cached archive is decoded and
	/// returned at once. Otherwise up to 10240 bytes are downloaded; on failure onComplete gets
	/// null. The callback runs on the continuation's thread, not on the Unity thread.
	/// </summary>
	public void LoadRacingGhostArchive(string filename, Action<RacingGhostArchive> onComplete)
	{
		if (BellaRenFirebase.storage == null)
		{
			return;
		}

		string path = GetGhostArchiveFirebasePath(filename);
		if(_rachingGhostArchiveCache.TryGetValue(path, out byte[] data))
		{
			onComplete(RacingGhostArchive.Deserialize(data));
			return;
		}

		BellaRenFirebase.storage.GetReferenceFromUrl(path).GetBytesAsync(10240).ContinueWith((task) =>
		{
			RacingGhostArchive arc = null;
			if(task.Status == System.Threading.Tasks.TaskStatus.RanToCompletion)
			{
				byte[] arcData = task.Result;
				// The download completes off the Unity thread, so the cache is written back on it.
				SyncContext.RunOnUnityThread(() => _rachingGhostArchiveCache[path] = arcData);
				arc = RacingGhostArchive.Deserialize(arcData);
			}
			onComplete(arc);
		});
	}

	/// <summary>
	/// Only the owner or an admin may upload, and null archives or empty serializations are
	/// skipped. The upload is not awaited, and the cache takes the bytes at once whatever the
	/// upload's result.
	/// </summary>
	public void SaveRacingGhostArchive(int ugid, string filename, RacingGhostArchive archive)
	{
		if(LoginManager.ugid != ugid && !LoginManager.isAdmin)
		{
			return;
		}

		if (BellaRenFirebase.storage == null)
		{
			return;
		}

		if(archive == null)
		{
			return;
		}

		byte[] arcBytes = archive.Serialize();
		if(arcBytes == null || arcBytes.Length == 0)
		{
			return;
		}

		string path = GetGhostArchiveFirebasePath(filename);
		BellaRenFirebase.storage.GetReferenceFromUrl(path).PutBytesAsync(arcBytes, null, null, default, null);

		_rachingGhostArchiveCache[path] = arcBytes;
	}

	/// <summary>
	/// Drops the newest cached home of this owner, then appends every home the server returns with
	/// its id negated: server id 42 is stored as -42. onComplete is passed only to the success
	/// callback.
	/// </summary>
	static internal void LoadPersonalQuirks(int ugid, Action onComplete = null)
	{
		var prevPQ = GetPersonalDaldatecByOwner(ugid);
		if (prevPQ != null)
		{
			personalQuirks.Remove(prevPQ);
		}
		Server.Send<HomesResponse>("player/" + ugid + "/homes", (response) =>
		{
			if (!UGen.IsNullOrEmpty(response.homes))
			{
				for (int i = 0; i < response.homes.Length; ++i)
				{
					var pq = response.homes[i];
					pq.id = -pq.id;
					personalQuirks.Add(pq);
				}
			}
			
			onComplete?.Invoke();
		}, null, false);
	}

	/// <summary>
	/// currentPQ short-circuits the lookup when set.
	/// </summary>
	static internal void GetCurrentPersonalDaldatec(Action<LevelRecord> onComplete)
	{
		if(currentPQ != null)
		{
			onComplete(currentPQ);
			return;
		}
		GetPersonalDaldatecRecord(onComplete);
	}

	/// <summary>
	/// Returns the user's home, creating one when none exists. A template archive (at most 128 KiB)
	/// is downloaded and split into image and voxels. On the Unity thread a home is then POSTed,
	/// the homes are reloaded, and the new record is returned. With no storage handle it returns
	/// without a callback.
	/// </summary>
	static internal void GetPersonalDaldatecRecord(Action<LevelRecord> onComplete)
	{
		int id = LoginManager.user.ugid;

		var lr = GetPersonalDaldatecByOwner(id);
		if(lr != null)
		{
			onComplete(lr);
			return;
		}

		if (BellaRenFirebase.storage == null)
		{
			return;
		}
		BellaRenFirebase.storage.GetReferenceFromUrl("gs://game-storage.example/ugw/templates/Home1_ver2.uga").GetBytesAsync(SaveLoadManager.maxTemplateSize).ContinueWith((task) =>
		{
			byte[] image, voxels;
			GameArchive.ConvertFromBytesToVoxelsAndImage(task.Result, out image, out voxels);
			SyncContext.RunOnUnityThread(() =>
			{
				Server.Send<HomeResponsePost>("player/" + LoginManager.ugid + "/home", UGen.Form(
				"title", LoginManager.HomeBaseTitle(),
				"image", image,
				"voxels", voxels), (response) =>
				{
					LoadPersonalQuirks(id, () =>
					{
						onComplete(GetPersonalDaldatecByOwner(id));
					});
				}, null, false);
			});
		});
	}

	public static bool DoesLevelExistOnDisk(string levelName)
	{
		return File.Exists(FileLocations.LevelNameToFilePath(levelName));
	}

	/// <summary>
	/// Replaces levelRecordCache with page 1 of published arenas carrying this GameObject's tag, in
	/// alphanumeric order, and caches their owners. On failure the existing cache is kept, or set
	/// to empty when null. completeCallback runs in both cases.
	/// </summary>
	public EvviNex.TRoutines.TRoutine LoadLevelsFromServerCoroutine(bool failureIsFatal, Action completeCallback)
	{
		return Server.PostSearchArena(new SearchArenasData()
			{
				Page = 1,
				Tags = new string[] { base.tag },
				SortOrder = "alphanumeric",
				Status = "published",
				TimePeriod = "allTimeFilterString",
				SearchString = String.Empty
			}, 
			(LevelPostResponse response) =>
			{
				levelRecordCache = response.arenas;
				if(levelRecordCache == null)
				{
					levelRecordCache = new LevelRecord[0];
				}
				AddUsersToArenaCache(response.owners);
				completeCallback?.Invoke();
			},
			(ErrorMap errors) =>
			{
				if(levelRecordCache == null)
				{
					levelRecordCache = new LevelRecord[0];
				}
				completeCallback?.Invoke();
			});
	}

    IEnumerator LoadLevelCoroutine(string levelPath)
    {
        WWW www = new WWW(levelPath);
        yield return www;
        if (!UGen.IsNullOrEmpty(www.error))
        {
            RollbarNotifier.ErrorMsg("Failed to load level " + www.error);
            SingleMonoBehaviour<GameStateManager>.instance.ExitToPreLobby();
        }
        else
        {
            remoteLevelData = www.bytes;
         }
    }

	/// <summary>
	/// Points the menu-to-level target at the home, outside construction, and restarts in
	/// personal-home mode.
	/// </summary>
	static internal void LoadPersonalDaldatec(LevelRef lr)
	{
		NetworkManager.SetMenuToLevelRef(lr, false);
		NetworkManager.menuToLevelIsConstruction = false;
		SingleMonoBehaviour<GameStateManager>.instance.ExitLevelToNewStartMode(StartMode.personalDaldatec);
	}

	/// <summary>
	/// Records the home as currentPQ and builds its reference with the instance name derived from
	/// the owner.
	/// </summary>
	static internal void LoadPersonalDaldatec(LevelRecord lr)
	{
		currentPQ = lr;
		LoadPersonalDaldatec(new LevelRef(lr, NetworkManager.PersonalDaldatecInstance(lr.owner), true));
	}

	static internal void JoinPersonalDaldatec(int ugid, Action noPersonalDaldatec = null)
	{
		GetPersonalDaldatecByOwner(ugid, LoadPersonalDaldatec, noPersonalDaldatec);
	}

	/// <summary>
	/// Approves a pending level. When an activated level with the same title and owner exists, the
	/// pending image and voxels are downloaded and submitted onto the approved id, then the pending
	/// record is deleted. Otherwise the pending arena is activated in place and the list reloaded.
	/// Either way onComplete runs, then the UI refreshes.
	/// </summary>
	IEnumerator ApproveLevelCoroutine(LevelId id, Action onComplete)
    {
		LevelRecord levelRecord = GetLevelRecord(id.id);
        if (levelRecord == null)
        {
            yield break;
        }

        LevelRecord existingLevel = null;

        foreach (LevelRecord r in levelRecordCache)
        {
            if (r.title == id.name && r.isActivated && r.owner == levelRecord.owner)
            {
                existingLevel = r;
                break;
            }
        }

        if (existingLevel != null)
        {
            // The two downloads share one wwwsInFlight increment.
            ++LoginManager.wwwsInFlight;
            WWW www = new WWW(levelRecord.image);
            yield return www;
            WWW wwwVoxels = new WWW(levelRecord.voxels);
            yield return wwwVoxels;
	        --LoginManager.wwwsInFlight;

            // Submitting with the approved id and its tags and features replaces the approved
            // content while keeping its metadata.
            yield return(StartCoroutine(SubmitLevelCoroutine(id.name, existingLevel.GetGameMode(), true, existingLevel.id, existingLevel.tags, existingLevel.feature, www.bytes, wwwVoxels.bytes, null, null)));
            yield return (StartCoroutine(DeleteOrRejectLevel(id, false, null)));
            onComplete?.Invoke();
        }
        else
        {
            ++LoginManager.wwwsInFlight;
            var www = new WWW(Server.game + "arena/" + levelRecord.id + "/activate", UGen.GetDummyWWWFormData(), UGen.garmerioHeaders);
            yield return www;
            --LoginManager.wwwsInFlight;
            UGen.LogWww(www);

            yield return (LoadLevelsFromServerCoroutine(false, null));
            onComplete?.Invoke();
        }
        UIManager.Refresh();
    }

	public void ApproveLevel()
	{
		ApproveLevel(active);
	}

	/// <summary>
	/// An offline reference is resolved to the pending record with the same name, and its id is
	/// written back into the passed reference. Nothing happens when no pending record exists.
	/// </summary>
	public void ApproveLevel(LevelId levelRef, Action onComplete = null)
	{
		if (levelRef.isOffline)
		{
			LevelRecord record = GetUnapprovedLevelRecord(levelRef.name);

			if (record == null)
			{
				return;
			}

			levelRef.id = record.id;

		}

		StartCoroutine(ApproveLevelCoroutine(levelRef, onComplete));
	}

    public void RejectLevel(Action onComplete = null)
    {
        RejectLevel(active, onComplete);
    }

	/// <summary>
	/// Uses the same offline-to-pending resolution as ApproveLevel, then posts a reject instead of
	/// a delete.
	/// </summary>
	public void RejectLevel(LevelId levelRef, Action onComplete)
	{
		if (levelRef.isOffline)
		{
			LevelRecord record = GetUnapprovedLevelRecord(levelRef.name);

			if (record == null)
			{
				return;
			}

			levelRef.id = record.id;

		}

		StartCoroutine(DeleteOrRejectLevel(levelRef, true, onComplete));
	}

	/// <summary>
	/// Filled on the first starter deploy; later deploys reuse these bytes without downloading.
	/// </summary>
	public static byte[] cachedStarterGizmo = null;

	/// <summary>
	/// One slot per AI gizmo, filled by CacheGizmoCoroutine.
	/// </summary>
	public static byte[][] cachedAiGizmo = new byte[aiGimoCount][];

	/// <summary>
	/// Runs once: when demo gizmos are cached it returns null and onComplete is not called. Gizmos
	/// with a positive meta.sort become demos, all flagged IsDemoGizmo and ordered by sort. With
	/// none, or on failure, a single placeholder with id 0 stands in; its sort of 0 makes it order
	/// by id.
	/// </summary>
	public Coroutine LoadDemoGizmosFromServer(Action onComplete)
	{
		if (InventoryManager.DemoGizmoRecordCache != null)
		{
			return null;
		}

		return Server.Send<GizmoResponse>("gizmos", (response) =>
		{
			List<GizmoRecord> gizmos = new List<GizmoRecord>(response.gizmos);
			List<GizmoRecord> demoGizmos = new List<GizmoRecord>();

			for(int i = 0; i < gizmos.Count; i++)
			{
				if(gizmos[i].meta.sort > 0)
				{
					demoGizmos.Add(gizmos[i]);
				}
			}

			if(demoGizmos.Count < 1)
			{
				GizmoRecord g = new GizmoRecord();
				g.id = 0;
				demoGizmos.Add(g);
			}

			for(int i = 0; i < demoGizmos.Count; i++)
			{
				demoGizmos[i].IsDemoGizmo = true;
			}

			InventoryManager.DemoGizmoRecordCache = demoGizmos.ToArray().OrderBy((item) => item.meta.sort == 0? item.id : item.meta.sort).ToArray();
			
			onComplete?.Invoke();
		},
		(ErrorMap errors) =>
		{
			if(InventoryManager.DemoGizmoRecordCache == null)
			{
				InventoryManager.DemoGizmoRecordCache = new GizmoRecord[1];
				GizmoRecord g = new GizmoRecord();
				g.id = 0;
				InventoryManager.DemoGizmoRecordCache[0] = g;
			}

			onComplete?.Invoke();
		}, false);
	}

	public class GizmoBuildMetrics
	{
		public int lvl3Count;
		public int lvl4Count;
		public int lvl5Count;
		public int wheelTypes;
		public GizmoAggregateStats gizmoStats;
	}

	/// <summary>
	/// True while a gizmo list reload is in flight; both reply paths clear it.
	/// </summary>
	public static bool gizmoCacheDirty = false;
	/// <summary>
	/// Reloads the player's gizmos and reconciles local state. Gizmos not in the old cache are
	/// flagged new and, when the list grew, put into free loadout slots. The first purchase fills
	/// loadout slot 0 instead. The cache is replaced, build metrics run for the saved gizmo, block
	/// stock is updated, and the list is sorted by id with a placeholder when empty.
	/// </summary>
	public Coroutine LoadGizmosFromServerCoroutine(Action completeCallback)
    {
	    gizmoCacheDirty = true;
        return Server.Send<GizmoResponse>("player/" + LoginManager.user.ugid + "/gizmos", 
            (response) =>
            { 
                if(InventoryManager.GizmoRecordCache != null)
                {
                    List<GizmoRecord> oldCache = new List<GizmoRecord>();

                    if(InventoryManager.GizmoRecordCache != null)
                    {
                        oldCache = InventoryManager.GizmoRecordCache.ToList();
                    }

                    // Removes every reply gizmo whose id is already cached and flags the rest
                    // IsNewAlert.
                    var newGizmos = response.gizmos.ToList();
                    newGizmos.RemoveAll((x) =>
                    {
                        bool b = oldCache.Any((y) =>
                        {
                            return y.id == x.id;
                        });
                        return b;
                    });
                    newGizmos.ForEach((a) =>
                    {
                        a.IsNewAlert = true;
                    });
                }

                //Add any new gizmos into open slots in loadouts automatically
                if(InventoryManager.GizmoRecordCache != null && response.gizmos.Length > InventoryManager.GizmoRecordCache.Length)
                {
                    // When the reply holds more gizmos than the old cache, the ones whose ids are
                    // absent each take the first free loadout slot. Otherwise, a first purchase
                    // (one cached starter gizmo and a save in progress) puts the reply's first
                    // gizmo into loadout slot 0.
                    List<GizmoRecord> newGizmos = response.gizmos.Where((p) => InventoryManager.GizmoRecordCache.All((p2) => p2.id != p.id)).ToList();

                    if (CollectionEx.IsGreaterThanZero(newGizmos))
                    {
                        for (int i = 0; i < newGizmos.Count; ++i)
                        {
                            InventoryManager.UpdateFirstAvailableGizmoLoadoutSlot(newGizmos[i]);
                        }
                    }
                }
                else if(InventoryManager.GizmoRecordCache != null && response.gizmos.Length > 0 && submittedGizmo >= 0 && InventoryManager.GizmoRecordCache.Length == 1 && InventoryManager.GizmoRecordCache[0].id == starterGizmoId)
                {
                    //Special case for first gizmo purchase
                    InventoryManager.UpdateCurrentGizmoLoadout(0, response.gizmos[0]);
                }

                InventoryManager.GizmoRecordCache = response.gizmos;
	            
	            // run build metrics for the saved gizmo only: the updated record, or for a new gizmo (0)
	            // the record flagged new above; with no save (-1) they stay cached for the next one
	            var gizmoRecordsForMetrics = InventoryManager.GizmoRecordCache;
	            if (gizmoRecordsForMetrics.IsGreaterThanZero())
	            {
		            for (int i = 0; i < gizmoRecordsForMetrics.Length; ++i)
		            {
			            // A positive submittedGizmo, such as 17, selects only record 17. A value
			            // of 0 selects records flagged IsNewAlert above. A value of -1 selects
			            // none, leaving CachedBuildMetrics for the next save.
			            if (gizmoRecordsForMetrics[i] == null || (submittedGizmo > 0 ? gizmoRecordsForMetrics[i].id != submittedGizmo : submittedGizmo < 0 || !gizmoRecordsForMetrics[i].IsNewAlert))
			            {
				            continue;
			            }
					
			            UGen.SafetyWrapper(() =>
			            {
				            SyncGizmoBuildMetricsWithServer(gizmoRecordsForMetrics[i].id);
			            });
		            }
	            }

                if (InventoryManager.GizmoRecordCache == null)
                {
                    InventoryManager.GizmoRecordCache = new GizmoRecord[0];
                }
                else
                {
	                // The reply record matching submittedGizmo, or null when no save is pending or
	                // the id is absent.
	                GizmoRecord currentGizmo = CollectionEx.FirstElement(response.gizmos, null, (item) => { return submittedGizmo == item.id; });

	                //Update blocks if necessary
	                if (subGizmoQty)
	                {
		                // A save subtracts the block quantities captured at save time; otherwise a
		                // matched gizmo's stored blocks update the stock.
		                Voxels.SubtractBlockQuantities(gizmoBlockChangeList);
	                }
	                else if (currentGizmo != null) //updating a gizmo
	                {
		                Voxels.UpdateBlockQuantities(currentGizmo.blocks, false);
	                }

	                // Remembers per user that a gizmo has been owned, once a scene is loaded.
	                if (response.gizmos.Length != 0 && LoginManager.isLoggedInAndIsSceneLoaded)
	                {
		                PlayerPrefs.SetInt("userStateHasPurchasedGizmoKey" + LoginManager.user.ugid, 1);
					}

	                submittedGizmo = -1;
					subGizmoQty = false;
				}
                SingleWindow<InventoryMenuController>.instance?.UpdateNewAlerts();
				// An empty list gets a placeholder with id 0, so the cache always has at least one
				// entry; a non-empty list records the SavedGizmo player state.
				var gizmos = new List<GizmoRecord>(InventoryManager.GizmoRecordCache);
				if(gizmos.Count < 1)
				{
					GizmoRecord g = new GizmoRecord();
					g.id = 0;
					gizmos.Add(g);
				}
				else
				{
					LoginManager.AddPlayerState(PlayerState.SavedGizmo);
				}

				// Sorting by id puts the starter or placeholder gizmo (id 0) first.
				InventoryManager.GizmoRecordCache = gizmos.ToArray().OrderBy((item) => item.id).ToArray();

                InventoryManager.UpdateGizmoBlocksCache();
				InventoryManager.RemovedUnusedGizmosFromGizmoLoadouts();

                // GizmosTwo and GizmosThree are logged through GALogEventWithMaxLimit.
                if(InventoryManager.GizmoRecordCache.IsEqualToValue(2))
                {
                    UGen.GALogEventWithMaxLimit("GizmosTwo");
                }
                else if(InventoryManager.GizmoRecordCache.IsEqualToValue(3))
                {
                    UGen.GALogEventWithMaxLimit("GizmosThree");
                }

                gizmoCacheDirty = false;
                completeCallback?.Invoke();
	        }, 
            (ErrorMap errors) =>
            {
                // On failure the cache is kept when present, or set to the single placeholder when
                // null.
                if(InventoryManager.GizmoRecordCache == null)
                {
                    InventoryManager.GizmoRecordCache = new GizmoRecord[1];
                    GizmoRecord g = new GizmoRecord();
                    g.id = 0;
                    InventoryManager.GizmoRecordCache[0] = g;
                }

                gizmoCacheDirty = false;
                completeCallback?.Invoke();
	        }, false
            );
    }

    /// <summary>
    /// Asks the server whether a title can be used. Empty names, "New" and an empty reply give
    /// false. With errors, the title is free only when the sole title error is NOT-FOUND. A
    /// transport error gives false. Otherwise the title exists and is usable only if the player
    /// owns it.
    /// </summary>
    public IEnumerator CheckIfLevelNameIsFree(string levelName, Action<bool> callBack)
    {
	    if (UGen.IsNullOrEmpty(levelName) || levelName == "New")
	    {
		    callBack(false);
		    yield break;
	    }

	    var www = new WWW(Server.inventory + "player/" + LoginManager.user.ugid + "/arena/verify?title=" + WWW.EscapeURL(levelName), null, UGen.garmerioHeaders);
	    yield return www;
	    
	    if (UGen.IsNullOrEmpty(www.text))
	    {
		    callBack(false);
		    yield break;
	    }

	    CheckIfLevelNameIsFreeResult result = JsonConvert.DeserializeObject<CheckIfLevelNameIsFreeResult>(www.text);
	    UGen.LogIfError(result.errors);
	    UGen.LogWww(www);

	    if (!UGen.IsNullOrEmpty(result.errors))
	    {
		    callBack(result.errors.ContainsKey("arena") 
		            && result.errors["arena"].ContainsKey("title") 
		            && result.errors["arena"]["title"].Length == 1 
		            && result.errors["arena"]["title"][0] == "NOT-FOUND");
	    }
	    else if (!UGen.IsNullOrEmpty(www.error))
	    {
		    callBack(false);
	    }
	    else
	    {
		    callBack(result.data.arena.owner == LoginManager.user.ugid);
	    }
    }

    /// <summary>
    /// Groups cached records by approval state and title and keeps the most recently updated one in
    /// each group. While Shift is held, each older duplicate is deleted on the server; without
    /// Shift nothing is deleted. The level list is reloaded either way.
    /// </summary>
    public static void CleanUpDuplicates()
    {
        Dictionary<string, LevelRecord>[] counts = new Dictionary<string, LevelRecord>[2];
        counts[0] = new Dictionary<string, LevelRecord>();
        counts[1] = new Dictionary<string, LevelRecord>();

        foreach (LevelRecord r in levelRecordCache)
        {
            int approved = (r.isActivated == true)	? 1:0;
            if (counts[approved].ContainsKey(r.title))
            {
                LevelRecord l = counts[approved][r.title];
                // Ties go to the later record in the cache, since a comparison of 0 also replaces
                // the kept one.
                if (r.updatedAt.CompareTo(l.updatedAt) >= 0)
                {
                    counts[approved][r.title] = r;
                    if (UGen.IsShiftPressed())
                    {
                        SingleMonoBehaviour<SaveLoadManager>.instance.StartCoroutine(SingleMonoBehaviour<SaveLoadManager>.instance.DeleteOrRejectLevel(new LevelId(l), false, null));
                    }
                }
                else
                {
                    if (UGen.IsShiftPressed())
                    {
                        SingleMonoBehaviour<SaveLoadManager>.instance.StartCoroutine(SingleMonoBehaviour<SaveLoadManager>.instance.DeleteOrRejectLevel(new LevelId(r), false, null));
                    }
                }
            }
            else
            {
                counts[approved][r.title] = r;
            }
        }
        SingleMonoBehaviour<SaveLoadManager>.instance.LoadLevelsFromServerCoroutine(false, null);
    }

    public bool AreLevelsCached()
    {
        return (levelRecordCache != null);
    }

	public bool AreBlocksLoaded()
	{
		return (prefabs != null);
	}

	/// <summary>
	/// Starts at -1, which matches no scene, so the first request always loads.
	/// </summary>
	static internal BellaRenGlobalConsts.SceneType backgroundScene = (BellaRenGlobalConsts.SceneType) (-1);

	/// <summary>
	/// Requesting the current scene does nothing, and onComplete is not called then. While an
	/// operation is pending, the request waits for it and then runs again. Otherwise the old scene,
	/// if it is in the scene collection, is unloaded first, and then the new one is loaded
	/// additively; its completion clears sceneLoadOperation and calls onComplete.
	/// </summary>
	internal static void SetBackgroundScene(BellaRenGlobalConsts.SceneType _backgroundScene, Action<AsyncOperation> onComplete = null)
    {
	    if (backgroundScene == _backgroundScene)
	    {
		    return;
	    }

		if (sceneLoadOperation != null)
		{
			sceneLoadOperation.completed += (_) =>
			{
				SetBackgroundScene(_backgroundScene, onComplete);
			};
			return;
		}
		
		var oldScene = backgroundScene;
		// The new scene is recorded before loading starts, so a repeat request during the load
		// returns early.
		backgroundScene = _backgroundScene;

		if (oldScene.IsInSceneCollection())
        {
            sceneLoadOperation = oldScene.UnloadSceneAsync();
            if (sceneLoadOperation != null)
            {
                sceneLoadOperation.completed += (__) =>
                {
                    sceneLoadOperation = backgroundScene.LoadSceneAsyncAdditive();
                    sceneLoadOperation.completed += BackgroundSceneLoadComplete;
                    if (onComplete != null)
                    {
                        sceneLoadOperation.completed += onComplete;
                    }
                };
            }
            else
            {
                // When the unload cannot start, the new scene is not loaded and onComplete
                // receives null.
                UGen.Exception($"AsyncLoadovertake {oldScene} -> {_backgroundScene}");
                onComplete?.Invoke(null);
            }
        }
        else
        {
            sceneLoadOperation = backgroundScene.LoadSceneAsyncAdditive();
            sceneLoadOperation.completed += BackgroundSceneLoadComplete;
            if (onComplete != null)
            {
	            sceneLoadOperation.completed += onComplete;
            }
        }
    }

    /// <summary>
    /// Clearing the operation lets the next request start at once instead of waiting.
    /// </summary>
    static void BackgroundSceneLoadComplete(AsyncOperation a)
    {
	    sceneLoadOperation = null;
    }
}
