/*
 * Keeps track of the NPCs in the scene and pairs each one with a world-UI indicator taken from a
 * pool. It decides which dialogue sequence each NPC offers, using NPC definitions fetched from the
 * server. SpeakWith picks the active sequence and opens NPCDialogueView with the matching style,
 * while StartAutoSpeak opens a named sequence after a delay through a routine that can be paused.
 * Indicators are repopulated when an NPC registers, when the definitions arrive and when the
 * dialogue view completes a sequence. They show the choice SpeakWith would make, without using up
 * one-time dialogue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Sirenix.OdinInspector;
using EvviNex.TRoutines;
using UnityEngine;

internal sealed class NPCManager : SingleMonoBehaviour<NPCManager>
{
	/// <summary>
	/// Holds the registered NPCs and the indicators released by unregistered ones, which
	/// AssignIndicators reuses.
	/// </summary>
	[Serializable]
	private class Components
	{
		[SerializeField]
		internal RectTransform npcWUIIndicatorContainer;

		internal List<NPCVoxel> nPCVoxels = new List<NPCVoxel>();

		internal List<NPCWUIIndicator> pooledNPCWUIIndicators = new List<NPCWUIIndicator>();
	}

	[Serializable]
	private class Prefabs
	{
		[SerializeField]
		internal NPCWUIIndicator nPCWUIIndicator;
	}

	/// <summary>
	/// The definitions response stays null until SyncWithServer gets an answer. delayedNPCCharacter
	/// names the NPC that a pending auto-speak is waiting for.
	/// </summary>
	[Serializable]
	private class Data
	{
		internal GetNpcDefinitionsResponse getNpcDefinitionsResponse;

		[SerializeField]
		internal NPCDialogeStyleData nPCDialogeStyleData;

		internal NPCCharacter? delayedNPCCharacter;

		internal TRoutine waitOnLoaded;

		/// <summary>
		/// Starts as TRoutine.Null; StopAutoSpeak and the pause checks test Exists before they use
		/// it.
		/// </summary>
		internal TRoutine delayShowDialougeRoutine = TRoutine.Null;
	}

	/// <summary>
	/// Inspector helper: the GenerateJSON button writes the nPC array as indented JSON into
	/// jsonOutput.
	/// </summary>
	[Serializable]
	private class DataHelper
	{
		[SerializeField]
		internal GetNpcDefinitionsResponse.NPC[] nPC;

		[SerializeField]
		[Multiline(10)]
		internal string jsonOutput;

		[Button]
		internal void GenerateJSON()
		{
			jsonOutput = JsonConvert.SerializeObject(nPC, Formatting.Indented);
		}
	}

	/// <summary>
	/// Per-character flags held only in memory; the class is not serialized, so they start fresh
	/// with each manager.
	/// </summary>
	private class MiscCharacterStates
	{
		internal bool hannaHasShownInsufficient;
	}

	[SerializeField]
	private Components _components;

	[SerializeField]
	private Prefabs _prefabs;

	[SerializeField]
	private Data _data;

	[SerializeField]
	private DataHelper _dataHelper;

	private MiscCharacterStates _miscCharacterStates = new MiscCharacterStates();

	internal NPCDialogeStyleData nPCDialogeStyleData => _data.nPCDialogeStyleData;

	protected override void Awake()
	{
		base.Awake();
		// Character definitions are requested only once the player is logged in and the scene is
		// loaded. Until the response arrives, characters have no active dialogue.
		_data.waitOnLoaded = TRoutine.WaitThenExecute(LoginManager.IsLoggedInAndIsSceneLoaded, SyncWithServer);
	}

	/// <summary>
	/// Each NPC gets an indicator when it registers, and then all indicators are repopulated.
	/// </summary>
	internal void RegisterNPC(NPCVoxel nPCVoxel)
	{
		_components.nPCVoxels.Add(nPCVoxel);
		AssignIndicators(nPCVoxel);
	}

	/// <summary>
	/// The NPC's indicator goes back to the pool, hidden. It stays referenced by the NPC until
	/// AssignIndicators hands it to another NPC.
	/// </summary>
	internal void UnregisterNPC(NPCVoxel nPCVoxel)
	{
		_components.nPCVoxels.Remove(nPCVoxel);
		_components.pooledNPCWUIIndicators.Add(nPCVoxel.nPCWUIIndicator);
		nPCVoxel.nPCWUIIndicator.gameObject.SetActive(value: false);
	}

	/// <summary>
	/// Reuses the oldest pooled indicator and reactivates it. If the pool is empty, it instantiates
	/// a new one under the indicator container. Either way the indicator is paired with this NPC.
	/// </summary>
	private void AssignIndicators(NPCVoxel nPCVoxel)
	{
		if (_components.pooledNPCWUIIndicators.Count > 0)
		{
			nPCVoxel.nPCWUIIndicator = _components.pooledNPCWUIIndicators[0];
			_components.pooledNPCWUIIndicators.RemoveAt(0);
			nPCVoxel.nPCWUIIndicator.Pair(nPCVoxel);
			nPCVoxel.nPCWUIIndicator.gameObject.SetActive(value: true);
		}
		else
		{
			NPCWUIIndicator indicator = UnityEngine.Object.Instantiate(_prefabs.nPCWUIIndicator.gameObject, _components.npcWUIIndicatorContainer, false).GetComponent<NPCWUIIndicator>();
			nPCVoxel.nPCWUIIndicator = indicator;
			nPCVoxel.nPCWUIIndicator.Pair(nPCVoxel);
		}
		RefreshIndicators();
	}

	/// <summary>
	/// Uses status checks only: isStatusCheck true keeps Hanna's one-time line from being marked as
	/// shown. Before the definitions arrive, each indicator gets a null sequence.
	/// </summary>
	internal void RefreshIndicators()
	{
		foreach (NPCVoxel nPCVoxel in _components.nPCVoxels)
		{
			(DialogueSequence, bool) nPCActiveSequence = GetNPCActiveSequence(nPCVoxel.nPCCharacter, isStatusCheck: true);
			DialogueSequence sequence = nPCActiveSequence.Item1;
			nPCVoxel.nPCWUIIndicator.Populate(sequence);
		}
	}

	/// <summary>
	/// Does nothing until the definitions are loaded. Talking to an NPC cancels a pending
	/// auto-speak aimed at the same character.
	/// </summary>
	internal void SpeakWith(NPCVoxel nPCVoxel)
	{
		if (_data.getNpcDefinitionsResponse == null)
		{
			return;
		}
		(DialogueSequence, bool) nPCActiveSequence = GetNPCActiveSequence(nPCVoxel.nPCCharacter, isStatusCheck: false);
		DialogueSequence sequence = nPCActiveSequence.Item1;
		bool isQuest = nPCActiveSequence.Item2;
		NPCDialogueView.instance.Show(nPCVoxel, sequence, _data.nPCDialogeStyleData.GetStyleByNPCCharacter(nPCVoxel.nPCCharacter, isQuest), isQuest);
		if (_data.delayedNPCCharacter == nPCVoxel.nPCCharacter)
		{
			StopAutoSpeak();
			_data.delayedNPCCharacter = null;
		}
	}

	/// <summary>
	/// Opens one named sequence, always as a non-quest. An unknown id leaves the window closed and
	/// any pending auto-speak in place.
	/// </summary>
	internal void SpeakWith(NPCVoxel nPCVoxel, string sequenceId)
	{
		// Server NPC ids are the character enum value plus one.
		DialogueSequence simpleSequenceOfId = Array.Find(_data.getNpcDefinitionsResponse.npcs, (GetNpcDefinitionsResponse.NPC p) => p.id == (int)(nPCVoxel.nPCCharacter + 1)).GetSimpleSequenceOfId(sequenceId);
		if (simpleSequenceOfId != null)
		{
			NPCDialogueView.instance.Show(nPCVoxel, simpleSequenceOfId, _data.nPCDialogeStyleData.GetStyleByNPCCharacter(nPCVoxel.nPCCharacter, false), quest: false);
			if (_data.delayedNPCCharacter == nPCVoxel.nPCCharacter)
			{
				StopAutoSpeak();
				_data.delayedNPCCharacter = null;
			}
		}
	}

	/// <summary>
	/// Only one auto-speak can be pending: any earlier one is stopped before the new routine
	/// starts.
	/// </summary>
	internal void StartAutoSpeak(NPCCharacter nPCCharacter, string sequenceId, float delay = 0f)
	{
		StopAutoSpeak();
		_data.delayShowDialougeRoutine = TRoutine.Start(DelayShowDialogue(nPCCharacter, sequenceId, delay), true);
	}

	internal void StopAutoSpeak()
	{
		if (_data.delayShowDialougeRoutine.Exists())
		{
			_data.delayShowDialougeRoutine.StopIfPlaying();
		}
	}

	/// <summary>
	/// Pause and Resume act only on a routine that exists and is in the matching state, so repeated
	/// calls change nothing.
	/// </summary>
	internal void PauseAutoSpeak()
	{
		if (_data.delayShowDialougeRoutine.Exists() && _data.delayShowDialougeRoutine.IsPlaying)
		{
			_data.delayShowDialougeRoutine.Pause();
		}
	}

	internal void ResumeAutoSpeak()
	{
		if (_data.delayShowDialougeRoutine.Exists() && _data.delayShowDialougeRoutine.GetPaused())
		{
			_data.delayShowDialougeRoutine.Resume();
		}
	}

	/// <summary>
	/// Waits while paused and then for delay seconds, logs an analytics event for known sequence
	/// ids, and then speaks with each scene NPC of the given character.
	/// </summary>
	private IEnumerator DelayShowDialogue(NPCCharacter nPCCharacter, string sequenceId, float delay)
	{
		_data.delayedNPCCharacter = nPCCharacter;
		// Pauses itself at once when the HUD is not active or a reward or level-up screen is
		// showing; it then waits until ResumeAutoSpeak is called.
		if (!HUDBehaviour<HUDBase>.instance.isActiveAndEnabled || GenericRewardManager.IsActive || SingleWindow<LevelUpScreen>.instance.gameObject.activeSelf)
		{
			PauseAutoSpeak();
		}
		while (_data.delayShowDialougeRoutine.GetPaused())
		{
			yield return null;
		}
		yield return new WaitForSeconds(delay);
		switch (sequenceId)
		{
		case "entry":
			UGen.GALogEvent("NuxDialogWelcome");
			break;
		case "exit_gizmo":
			UGen.GALogEvent("NuxDialogExitGizmo");
			break;
		case "ready_for_battle_1":
			UGen.GALogEvent("NuxDialogPlay1");
			break;
		case "ready_for_gizmo_build":
			// A delay of 3 logs NuxDialogGizmoBuild; a delay of 2 or less logs the Alt event.
			UGen.GALogEvent((delay > 2f) ? "NuxDialogGizmoBuild" : "NuxDialogGizmoBuildAlt");
			break;
		case "ready_for_battle_2":
			UGen.GALogEvent("NuxDialogPlay2");
			break;
		case "goodbye":
			UGen.GALogEvent("NuxDialogCommons");
			break;
		}
		// Delays over five seconds are also logged as a reminder pop-up.
		if (delay > 5f)
		{
			UGen.GALogEvent("NUXNPCReminderPop");
		}
		// Every NPC object of that character in the scene is spoken to, one per frame.
		NPCVoxel[] voxels = UnityEngine.Object.FindObjectsOfType<NPCVoxel>();
		foreach (NPCVoxel nPCVoxel in voxels)
		{
			if (nPCVoxel.nPCCharacter == nPCCharacter)
			{
				SpeakWith(nPCVoxel, sequenceId);
				yield return null;
			}
		}
	}

	/// <summary>
	/// Chooses what an NPC says, in priority order: an unfinished intro sequence, then a directed
	/// quest, then the character's own line. The bool tells the view to use quest styling. The
	/// sequence is null before the definitions load and for characters without a case.
	/// </summary>
	private (DialogueSequence sequence, bool quest) GetNPCActiveSequence(NPCCharacter nPCCharacter, bool isStatusCheck)
	{
		if (_data.getNpcDefinitionsResponse == null)
		{
			return (DialogueSequence: null, quest: false);
		}
		GetNpcDefinitionsResponse.NPC nPC = Array.Find(_data.getNpcDefinitionsResponse.npcs, (GetNpcDefinitionsResponse.NPC p) => p.id == (int)(nPCCharacter + 1));
		DialogueMeta.Sequence[] sequences = nPC.meta.sequences;
		foreach (DialogueMeta.Sequence sequence in sequences)
		{
			// An intro counts as unfinished when it names no completing player state or when the
			// player lacks that state.
			if (sequence.id == "intro" && (!sequence.completes.HasValue || !LoginManager.HasPlayerState(sequence.completes.Value)))
			{
				return (DialogueSequence: DialogueSequence.GetSimpleSequence(sequence, nPC.meta, nPC.content), quest: false);
			}
		}
		// Once the player has enough Finders Falls score, Hanna skips the quest offer, so her
		// sufficient_score line comes through.
		if (!HUDBehaviour<HUDFindersFalls>.instance.hasEnoughScore || nPCCharacter != NPCCharacter.Hanna)
		{
			// Quests are offered once the tutorial is finished, or while it targets the Commons
			// association or unlock step, and only if a directed quest can be started.
			bool atCommonsStep = PersistantSingletonMonobehaviour<NUXManager>.instance.target == NUXTarget.CommonsAssociation || PersistantSingletonMonobehaviour<NUXManager>.instance.target == NUXTarget.CommonsUnlocked;
			if ((PersistantSingletonMonobehaviour<NUXManager>.instance.isFinished || atCommonsStep) && ProgressionDataManager.getPlayerQuestsResponse.HasStartableDirected())
			{
				return (DialogueSequence: ProgressionDataManager.getPlayerQuestsResponse.GetDirectSimpleQuest().dialogueSequence, quest: true);
			}
		}
		return nPCCharacter switch
		{
			NPCCharacter.Hanna => (GetSequenceHanna(isStatusCheck), false), 
			NPCCharacter.Axel => (GetSequenceAxel(isStatusCheck), false), 
			NPCCharacter.Ben => (GetSequenceBen(isStatusCheck), false), 
			NPCCharacter.Gus => (GetSequenceGus(isStatusCheck), false), 
			NPCCharacter.Rylee => (GetSequenceRylee(isStatusCheck), false), 
			_ => (DialogueSequence: null, quest: false), 
		};
	}

	/// <summary>
	/// With too little score, Hanna says insufficient_score the first time she is actually spoken
	/// to and gives random anecdotes after that. With enough score she says sufficient_score.
	/// </summary>
	private DialogueSequence GetSequenceHanna(bool isStatusCheck)
	{
		GetNpcDefinitionsResponse.NPC nPC = Array.Find(_data.getNpcDefinitionsResponse.npcs, (GetNpcDefinitionsResponse.NPC p) => p.id == 1);
		if (!HUDBehaviour<HUDFindersFalls>.instance.hasEnoughScore)
		{
			if (!_miscCharacterStates.hannaHasShownInsufficient)
			{
				// Only a real conversation sets the flag; indicator refreshes leave it alone, so
				// the indicator matches what she will say next.
				if (!isStatusCheck)
				{
					_miscCharacterStates.hannaHasShownInsufficient = true;
				}
				return nPC.GetSimpleSequenceOfId("insufficient_score");
			}
			return nPC.GetRandomAnecdoteSequence();
		}
		return nPC.GetSimpleSequenceOfId("sufficient_score");
	}

	/// <summary>
	/// Axel, Ben and Gus always give a random anecdote from their own definitions, found by fixed
	/// server id.
	/// </summary>
	private DialogueSequence GetSequenceAxel(bool isStatusCheck)
	{
		GetNpcDefinitionsResponse.NPC nPC = Array.Find(_data.getNpcDefinitionsResponse.npcs, (GetNpcDefinitionsResponse.NPC p) => p.id == 2);
		return nPC.GetRandomAnecdoteSequence();
	}

	private DialogueSequence GetSequenceBen(bool isStatusCheck)
	{
		GetNpcDefinitionsResponse.NPC nPC = Array.Find(_data.getNpcDefinitionsResponse.npcs, (GetNpcDefinitionsResponse.NPC p) => p.id == 3);
		return nPC.GetRandomAnecdoteSequence();
	}

	private DialogueSequence GetSequenceGus(bool isStatusCheck)
	{
		GetNpcDefinitionsResponse.NPC nPC = Array.Find(_data.getNpcDefinitionsResponse.npcs, (GetNpcDefinitionsResponse.NPC p) => p.id == 4);
		return nPC.GetRandomAnecdoteSequence();
	}

	/// <summary>
	/// Rylee talks about tokens whenever the player has at least one token record; otherwise she
	/// gives an anecdote.
	/// </summary>
	private DialogueSequence GetSequenceRylee(bool isStatusCheck)
	{
		GetNpcDefinitionsResponse.NPC nPC = Array.Find(_data.getNpcDefinitionsResponse.npcs, (GetNpcDefinitionsResponse.NPC p) => p.id == 5);
		if (TokenRecord.CountAll() > 0)
		{
			return nPC.GetSimpleSequenceOfId("has_token");
		}
		return nPC.GetRandomAnecdoteSequence();
	}

	internal void SyncWithServer()
	{
		// No error handler is given, so the request retries a failure itself, as the other
		// definitions requests do.
		u.Server.Send("npcs", delegate(GetNpcDefinitionsResponse data)
		{
			// Storing the response enables SpeakWith, and the refresh shows each registered NPC's
			// current sequence on its indicator.
			_data.getNpcDefinitionsResponse = data;
			RefreshIndicators();
		}, null, isBlocking: false);
	}
}
