/*
 * Owns the destruction-mode level as a static GameObject and answers voxel queries against the
 * flat u.VoxelLevel.voxels array, whose indices match u.VoxelStruct.level. Entering destruction or
 * lobby from any other state builds the level by cloning the construction level's voxel data;
 * leaving both drops the LOD references and destroys the level. Voxel active flags can be packed
 * into a bitset and applied back on a client in the same array order. ResetLevel puts every voxel
 * back to its stored transform and restores player and gizmo health.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static u.VoxelStruct;
using static u.VoxelLevel;
using static u.LodManager;

using AI.Core;
using UnityEngine.Rendering;
using Random = UnityEngine.Random;
using UnityEngine.SceneManagement;
using EvviNex;

public static class DestructionGameStateManager
{
	[NonSerialized]
	public static GameObject level; // scene instance
	public static Transform levelTransform;

	public const string LEVEL_NAME = "DestructionLevel";

	public static VoxelData GetVoxelData(long id)
	{
		if (u.VoxelLevel.voxels == null)
		{
			Debug.LogError("Trying to get voxelData before level is loaded?");
			return null;
		}

		// The high 32 bits of an id select its owner: zero means a plain index into the level
		// array, otherwise a gizmo's header. For example id 0x0000000300000005 has header 3 and is
		// searched for in the gizmo whose voxelIdHeader is 3.
		int voxelIdHeader = (int)((ulong)id >> 32);
		if (voxelIdHeader == 0)
		{
			if (id < 0 || id >= u.VoxelLevel.voxels.Length)
			{
				Debug.LogError($"Voxel Id out of range {id} {u.VoxelLevel.voxels.Length}");
				return null;
			}

			return u.VoxelLevel.voxels[id];
		}

		foreach (u.Gizmo gizmo in u.Gizmo.all)
		{
			if (gizmo.voxelIdHeader == voxelIdHeader)
			{
				foreach (VoxelData voxelData in gizmo.voxels)
				{
					if (voxelData.id == id)
					{
						return voxelData;
					}
				}
				// The search stops at the first gizmo with a matching header, even if the voxel
				// was not found in it.
				break;
			}
		}

		Debug.LogError($"MissingGizmoForVoxel  {voxelIdHeader} {id & 0x00000000ffffffff} maybe it was destroyed");
		return null;
	}

	internal static List<VoxelData> FindVoxelsOfType(VoxelType type)
	{
		List<VoxelData> voxels = new List<VoxelData>();

		if (u.VoxelLevel.voxels == null)
		{
			Debug.LogError("Trying to get VoxelLevel.voxels before level is loaded?");
			return voxels;
		}

		foreach (VoxelData voxel in u.VoxelLevel.voxels)
		{
			if (voxel == null)
				continue;

			if (voxel.voxelType == type)
				voxels.Add(voxel);
		}

		return voxels;
	}

	internal static List<T> FindVoxelsOfType<T>()
	{
		List<T> voxels = new List<T>();

		if (u.VoxelLevel.voxels == null)
		{
			return voxels;
		}

		foreach (VoxelData voxel in u.VoxelLevel.voxels)
		{
			// Null entries fail the type pattern and are skipped without an explicit check.
			if (voxel is T voxelT)
			{
				voxels.Add(voxelT);
			}
		}

		return voxels;
	}

	internal static List<VoxelData> FindVoxelsOfTypeInRange(VoxelType type, float maxRange, Vector3 origin)
	{
		List<VoxelData> voxels = new List<VoxelData>();

		if (u.VoxelLevel.voxels == null)
		{
			Debug.LogError("Trying to get VoxelLevel.voxels before level is loaded?");
			return voxels;
		}

		float maxRangeSq = u.FloatN.Squared(maxRange);
		foreach (VoxelData voxel in u.VoxelLevel.voxels)
		{
			if (voxel == null)
				continue;

			float voxelDistance = UGen.DistanceSquared(origin, voxel.transform.position);
			if (voxel.voxelType == type && voxelDistance <= maxRangeSq)
				voxels.Add(voxel);
		}

		return voxels;
	}

	internal static VoxelData FindVoxelOfType(VoxelType type)
	{
		if (u.VoxelLevel.voxels == null)
		{
			Debug.LogError("Trying to get voxelData by type before level is loaded?");
			return null;
		}

		foreach (VoxelData voxel in u.VoxelLevel.voxels)
		{
			if (voxel == null)
				continue;

			if (voxel.voxelType == type)
				return voxel;
		}

		return null;
	}

	internal static VoxelData FindClosestVoxelOfTypeInRange(VoxelType type, float maxRange, Vector3 origin)
	{
		if (u.VoxelLevel.voxels == null)
		{
			Debug.LogError("Trying to get voxelData by type before level is loaded?");
			return null;
		}

		// The best distance starts at the range squared and must be strictly beaten, so a voxel
		// exactly at maxRange is excluded here while FindVoxelsOfTypeInRange includes it.
		float minDistanceSq = u.FloatN.Squared(maxRange);
		VoxelData voxelData = null;

		foreach (VoxelData voxel in u.VoxelLevel.voxels)
		{
			if (voxel == null)
				continue;

			float voxelDistanceSq = UGen.DistanceSquared(origin, voxel.transform.position);
			if (voxelDistanceSq >= minDistanceSq)
				continue;

			if (voxel.voxelType == type)
			{
				minDistanceSq = voxelDistanceSq;
				voxelData = voxel;
			}
		}

		return voxelData;
	}

	// derives from VoxelLevel
	public static byte[] GetVoxelStatuses()
	{
		if (u.VoxelLevel.voxels.IsNull())
			return null;

		// One bit per voxel, rounded up to whole bytes: 10 voxels give (10+7)/8 = 2 bytes, and
		// voxel 9 lands in byte 1, bit 1. Missing or inactive voxels are written as 0.
		byte[] voxelStatuses = new byte[(u.VoxelLevel.voxels.Length + 7) / 8];
		int v = 0;
		int slot = 0;
		foreach (VoxelData voxel in u.VoxelLevel.voxels)
		{
			int bit = (voxel && voxel.isActiveAndEnabled) ? 1 : 0;

			voxelStatuses[v] |= (byte)(bit << slot);
			slot++;
			if (slot == 8)
			{
				slot = 0;
				v++;
			}
		}
		return voxelStatuses;
	}

	// derives from VoxelLevel
	public static void UpdateVoxelStatusesOnClient(byte[] voxelStatuses)
	{
		int v = 0;
		int slot = 0;
		// A status array sized for a different voxel count is ignored entirely.
		if ((u.VoxelLevel.voxels.Length + 7) / 8 != voxelStatuses.Length)
		{
			return;
		}

		foreach (VoxelData voxel in u.VoxelLevel.voxels)
		{
			bool isActive = (voxelStatuses[v] & (1 << slot)) != 0;
			// Only a deactivation is applied; a voxel marked active in the statuses but already
			// inactive on the client is logged, not revived.
			if (voxel && isActive != voxel.isActiveAndEnabled)
			{
				if (isActive == false)
				{
					voxel.ClearStaticRenderBatches();
					voxel.gameObject.SetActive(false);
				}
				else
				{
					Debug.LogWarning("voxel destroyed on client but not server " + voxel);
				}
			}

			slot++;
			if (slot == 8)
			{
				slot = 0;
				v++;
			}
		}

		if (ScoreManager.isRampage)
		{
			MiniGame.Rampage.RefreshBlockStatus();

			if(ScoreManager.scoreOrLivesChanged != null) ScoreManager.scoreOrLivesChanged();
		}
	}

	internal static void GameStateChanged(GameState priorGameState, GameState newGameState)
	{
		// Lobby and destruction share the level, so moving between them neither rebuilds nor
		// destroys it.
		bool destructionSceneIsNeeded = (newGameState == GameState.destruction || newGameState == GameState.lobby);
		var destructionSceneWasNeeded = (priorGameState == GameState.destruction || priorGameState == GameState.lobby);
		if (destructionSceneWasNeeded && !destructionSceneIsNeeded)
		{
			lodDynamic = null;
			fadeoutDynamic = null;
			lodStatic = null;
			fadeoutStatic = null;
			renderBatchStatics = null;

			// LOD references are dropped even while quitting, but the level is destroyed only when
			// not quitting.
			if (!GameStateManager.IsQuitting())
			{
				if (level)
				{
					level.SetActive(false);
					UnityEngine.Object.Destroy(level);

					level = null;
					u.VoxelLevel.Clear();
					++MemoryManager.mightHaveGarbageCounter;
				}
			}
		}
		if (destructionSceneIsNeeded && !destructionSceneWasNeeded)
		{
			CloneConstructionLevel();
		}
	}

	internal static void CloneConstructionLevel()
	{
		GameObject level_ = ConstructionGameStateManager.level;

		u.VoxelLevel.Clear();

		level = new GameObject();
		level.SetActive(false);
		level.name = LEVEL_NAME;
		levelTransform = level.transform;
		level.layer = Layer.kinematicCube;

		// populate level
		if (SaveLoadManager.isLevelGizmo)
		{
			// A gizmo level gets a one-element voxel array instead of level data.
			u.VoxelStruct.level = new u.VoxelStruct[1];
		}
		else if (level_ != null)
		{
			u.VoxelStruct.level = GameArchive.CopyToVoxels(level_);
		}
		else
		{
			u.VoxelStruct.level = SaveLoadManager.LoadCurrentLevel();

		}
		int _voxelCount_ = u.VoxelStruct.level.Length;

		// Both id counters start at the voxel count, so for 120 loaded voxels they read 120.
		ConstructionManager.voxelIDCounter = _voxelCount_;
		ConstructionManager.voxelIDCounterAtLoadEnd = ConstructionManager.voxelIDCounter;


		// Allocated with every entry null, one slot per voxel struct.
		u.VoxelLevel.voxels = new VoxelData[_voxelCount_];

		u.LodManager.OptimizeMap();

		level.SetActive(true);

		if (QualityManager.isLowMem)
		{
			MemoryManager.UnloadResourcesAndCollectGarbageIfAppropriate();
		}
	}

	/// <summary>
	/// Uses <see cref="u.VoxelStruct.level"/> to set the transforms of all the <see cref="VoxelData"/> objects in <see cref="u.VoxelLevel.voxels"/>. 
	/// </summary>
	internal static void ResetLevel()
	{
		u.VoxelStruct[] voxelData = u.VoxelStruct.level;
		VoxelData[] voxelObjs = u.VoxelLevel.voxels;
		// Entries are matched by index with u.VoxelStruct.level; null entries are skipped.
		for (int i = 0; i < voxelObjs.Length; i++)
		{
			VoxelData voxelObjX = voxelObjs[i];
			if (voxelObjX == null)
				continue;
			u.VoxelStruct voxelDatum = voxelData[i];
			Transform voxelObj = voxelObjX.transform;
			voxelObj.position = voxelDatum.position;
			voxelObj.rotation = voxelDatum.rotation;
		}

		AIManager.DespawnAll();

		var pc = PlayerCharacter.localInstance;
		pc.SetHP(pc.maxHp);

		var gizmo = pc.GetGizmo();
		if (gizmo != null)
			gizmo.SetHP(gizmo.maxHp);

		GameStateManager.PlacePlayerNearFlag();
	}

	internal static void ProcessGizmo(u.Gizmo gizmo)
	{
		VoxelData[] voxelArray = gizmo.voxels;
		var length = voxelArray.Length;
		// Calls ModeChanged with GameState.invalid on each of the gizmo's voxels in array order.
		for (int i = 0; i < length; i++)
		{
			voxelArray[i].ModeChanged(GameState.invalid);
		}
	}
}
