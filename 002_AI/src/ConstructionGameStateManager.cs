/*
 * Keeps the single construction-mode level, creating it from a prefab and loading the current save
 * into it on the first entry into construction state, then showing or hiding it on later state
 * changes. Static lookups scan the level's direct children for VoxelData by id or type, and gizmo
 * stats are built from the same children. During construction a coroutine reminds the player to
 * save. Reset destroys the level so the next entry rebuilds it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static u.VoxelStruct;

public class ConstructionGameStateManager : SingleMonoBehaviour<ConstructionGameStateManager>
{
	public static GameObject level;
	public static Transform levelTransform => level?.transform;

	[SerializeField] private GameObject _levelPrefab;
	[SerializeField] public GameObject saveAssembleEffectPrefab;
	[SerializeField] public GameObject saveEffectPrefab;

	private const string LEVEL_NAME = "ConstructionLevel";

	public static VoxelData GetVoxelData(long id)
	{
		if (level == null)
			return null;

		// Linear scan of direct children only; returns the first child whose id matches, or null
		// when none does.
		foreach (Transform child in level.transform)
		{
			VoxelData voxelData = child.GetComponent<VoxelData>();

			if (voxelData.id == id)
				return voxelData;
		}

		return null;
	}

	public static VoxelData GetFirstVoxelData(VoxelType type)
	{
		if (!level)
			return null;

		foreach (Transform child in level.transform)
		{
			VoxelData voxelData = child.GetComponent<VoxelData>();
			if (voxelData.voxelType == type)
				return voxelData;
		}

		return null;
	}

	private static u.GizmoAggregateStats gizmoStats = new u.GizmoAggregateStats();

	public static List<VoxelData> FindVoxelsOfType(VoxelType type)
	{
		var voxels = new List<VoxelData>();

		if (!instance || !level)
			return voxels;

		foreach (Transform child in level.transform)
		{
			VoxelData voxelData = child.GetComponent<VoxelData>();
			if (voxelData.voxelType == type)
				voxels.Add(voxelData);
		}

		return voxels;
	}

	public u.GizmoAggregateStats GetGizmoStats()
	{
		var voxels = new List<VoxelData>(levelTransform.childCount);
		foreach (Transform child in levelTransform)
		{
			VoxelData voxelData = child.GetComponent<VoxelData>();
			voxels.Add(voxelData);
		}

		u.GizmoAggregateStats totalAnatomyStats = new u.GizmoAggregateStats();
		totalAnatomyStats.CalculateFromVoxels(voxels.ToArray());

		return totalAnatomyStats;
	}

	public void UpdateGizmoStats()
	{
		var voxels = new List<VoxelData>(levelTransform.childCount);
		foreach (Transform child in levelTransform)
		{
			VoxelData voxelData = child.GetComponent<VoxelData>();
			voxels.Add(voxelData);
		}

		// Unlike GetGizmoStats, this refills the shared static stats object and pushes it to the
		// top bar, so repeated calls reuse one instance.
		gizmoStats.CalculateFromVoxels(voxels.ToArray());

		BuildTopBar.instance.gizmoStats.Populate(gizmoStats);
	}

	public void GameStateChanged(GameState priorState, GameState newGameState)
	{
		bool processActive = newGameState == GameState.construction;

		// Any running reminder is stopped on every state change, so at most one reminder coroutine
		// exists at a time.
		if (dontForgetToSave.IsNotNull())
		{
			StopCoroutine(dontForgetToSave);
			dontForgetToSave = null;
		}
		if (processActive)
		{
			gameObject.SetActive(true);

			if (level == null)
			{
				level = Instantiate(_levelPrefab, Vector3.zero, Quaternion.identity);
				level.SetActive(false);
				level.name = LEVEL_NAME;
				SaveLoadManager.LoadCurrentLevelIntoConstructionLevel();
				level.SetActive(true);
			}

			level.SetActive(true);
			ConstructionManager.RecalculateVoxelIdCounter();

			if (newGameState == GameState.construction && !NetworkManager.isTutorial && !NetworkManager.isPersonalDaldatec)
			{
				dontForgetToSave = StartCoroutine(DontForgetToSave());
			}
		}
		else if (gameObject.activeInHierarchy)
		{
			gameObject.SetActive(false);

			// The level stays active while quitting or when it is the same object as the
			// destruction level.
			if (!GameStateManager.IsQuitting() && DestructionGameStateManager.level != level && level)
				level.SetActive(false);
		}
	}

	static Coroutine dontForgetToSave;

	private IEnumerator DontForgetToSave()
	{
		while (!LoginManager.user.meta.BuildTutorialCompleted())
		{
			yield return null;
		}

		// Counts reminder rounds; a round that finds a recent save is not counted, because i is
		// decremented and the save flag cleared, so another five-minute wait follows.
		for (int i = 0; i < 3; ++i)
		{
			yield return new WaitForSeconds(60f * 5f);
			if (SaveLoadManager.instance && SaveLoadManager.instance.recentlySaved)
			{
				--i;
				SaveLoadManager.instance.recentlySaved = false;
				continue;
			}
			// Retries every two minutes until the pointer is off the UI and the state is not
			// lobby; a gizmo level ends the reminders.
			while (true)
			{
				if (GameStateManager.isStateDestruction)
				{
					Debug.LogError("Should not be here");
				}
				if (SaveLoadManager.isLevelGizmo)
					yield break;
				if (!UGen.IsMouseOverUI() && !GameStateManager.isStateLobby)
					break;
				yield return new WaitForSeconds(60f * 2f);
			}

			if (MobileConstructionController.instance.gameObject.activeSelf && !GameStateManager.IsBuildOutpost)
			{
				MobileConstructionController.instance.ShowSaveReminder();
			}
			else
			{
				yield return new WaitForSeconds(6f);
			}
		}
	}

	public void Reset()
	{
		if (level != null)
		{
			Destroy(level);
		}
		level = null;
	}
}
