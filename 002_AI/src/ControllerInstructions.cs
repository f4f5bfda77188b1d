/*
 * Shows the controller instruction objects that fit what the local player is doing: building,
 * deleting, flying with a jetpack, or moving in the configured movement mode. When Awake's isBuild
 * flag is false, it finds every ControllerInstructionsGroup child and maps each instruction set a
 * group lists to that group's GameObject. Each Update then picks the current set. Only when the
 * set differs from the previous frame's choice does it turn every group off and turn on the groups
 * mapped to the new set.
 */
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.EventSystems;
	
/// <summary>
/// 	<para>
/// 		Used to toggle certain instruction sets based on input methods and avatar state
/// 	</para>
/// </summary>
public class ControllerInstructions : SingleMonoBehaviour<ControllerInstructions>
{
	public enum InstructionSet
	{
		build,
		delete,
		jetpack,
		stepwise,
		teleport,
		trackpadRestricted,
		trackpadFree
	}

	public GameObject               headInstructions;
	public GameObject               trackpadArrows;
	public GameObject               trackpadMovement;
	public GameObject               stepwiseMovement;
	public GameObject               teleportMovement;
	public GameObject               buildMovement;
	public GameObject               jetpackMovement;
	private InstructionSet          instructionSet;
	private InstructionSet          prevInstructionSet;
	private List<GameObject>                                 allInstructions;
	private Dictionary<InstructionSet, List<GameObject>> instructionSetToGameObjects;

	protected override void Awake()
	{
		base.Awake();
		// While this flag is true, Awake only deactivates each group it finds and then disables
		// the component, so Update does not run and the set-to-objects map stays empty. The
		// mapping branch runs only when the flag is false.
		bool isBuild = true;
		
		allInstructions = new List<GameObject>();
		instructionSetToGameObjects = new Dictionary<InstructionSet, List<GameObject>>();

		// Passing true includes inactive children, so groups that are hidden in the scene are
		// still found.
		ControllerInstructionsGroup[] instructionsGroups = GetComponentsInChildren<ControllerInstructionsGroup>(true);
		foreach (ControllerInstructionsGroup instruction in instructionsGroups)
		{
			if (isBuild)
			{
				instruction.gameObject.SetActive(false);
			}
			else
			{
				allInstructions.Add(instruction.gameObject);
				// A group may list several sets, and several groups may share one set. A set's
				// list is created when the first group naming it is reached.
				foreach (InstructionSet instructionSet in instruction.instructionSet)
				{
					if (!instructionSetToGameObjects.ContainsKey(instructionSet))
					{
						instructionSetToGameObjects.Add(instructionSet, new List<GameObject>());
					}
					
					instructionSetToGameObjects[instructionSet].Add(instruction.gameObject);
				}
			}
		}

		if (isBuild)
		{
			this.enabled = false;
		}
	}

	private void Update()
	{
		// The early return applies only in lobby or destruction states outside pre-lobby and
		// tutorial. In pre-lobby or tutorial the instructions still update in those states.
		if (!NetworkManager.isPreLobby && NetworkManager.isTutorial == false && (GameStateManager.isStateLobby || GameStateManager.isStateDestruction))
		{
			// in the lobby don't update control instructions
			return;
		}

		UpdateInstructionSet();

		// if we have a new instruction set, disable the legacy ones and enable the new ones
		if (prevInstructionSet != instructionSet)
		{
			// Turning everything off first leaves only the new set's groups active, including
			// groups that belong to both the old and the new set.
			DisableAllInstructions();
			EnableActiveInstructions();
		}
	}

	private void SetInstructionSet(InstructionSet value)
	{
		// This runs every frame, so prevInstructionSet holds last frame's choice. Both fields
		// start as build, the enum's first value, so a first result of build counts as no change.
		prevInstructionSet = instructionSet;
		instructionSet = value;
	}

	private List<GameObject> GetCurrentInstructions()
	{
		// The dictionary indexer throws KeyNotFoundException for a set that no group listed.
		return instructionSetToGameObjects[instructionSet];
	}

	private void EnableActiveInstructions()
	{
		foreach (GameObject instruction in GetCurrentInstructions()) 
		{
			if (instruction != null)
			{
				instruction.SetActive(true);
			}
		}
	}

	public void DisableAllInstructions()
	{

		foreach (GameObject instruction in allInstructions) 
		{
			if (instruction == null) continue;
			instruction.SetActive(false);
		}
	}

	void UpdateInstructionSet()
	{
		PlayerCharacter localPlayerInstance = PlayerCharacter.localInstance;

		// Construction state takes priority, then a jetpack, then the movement setting. A movement
		// mode outside the four checked leaves both fields as they were.
		if (GameStateManager.isStateConstruction == true)
		{
			if (ConstructionManager.isInDeleteMode == true)
			{
				SetInstructionSet(InstructionSet.delete);
			}
			else
			{
				SetInstructionSet(InstructionSet.build);
			}
		}
		else if (localPlayerInstance != null && PlayerCharacter.localInstance.hasJetpack == true)
		{
			SetInstructionSet(InstructionSet.jetpack);
		}
		else
		{
			if (SettingsManager.movementMode == Config.MovementMode.forwardAndLateral)
			{
				SetInstructionSet(InstructionSet.trackpadFree);
			}
			else if (SettingsManager.movementMode == Config.MovementMode.forward)
			{
				SetInstructionSet(InstructionSet.trackpadRestricted);
			}
			else if (SettingsManager.movementMode == Config.MovementMode.steps)
			{
				SetInstructionSet(InstructionSet.stepwise);
			}
			else if (SettingsManager.movementMode == Config.MovementMode.teleport)
			{
				SetInstructionSet(InstructionSet.teleport);
			}
		}
	}
}
