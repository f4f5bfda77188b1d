/*
 * Terminal voxel that, when grabbed or entered by the local player, runs an action chosen by its
 * voxelType. During matchmaking it first opens a confirmation dialog, and the action itself stops
 * matchmaking before it runs. Enabling and disabling refresh the idle animation and locked icon
 * from canInteract, while UnlockKiosk sets those visuals from its argument.
 */
using DarkTonic.MasterAudio;
using UnityEngine;
using u;

public class KioskBlock : VoxelData
{
	private bool canInteract = true;

	[SerializeField] private GameObject lockedIcon;

	public override bool CanInteract( bool hasWeapon, IHandInteractable currentlyHolding ) => canInteract;

	public override GameObject Grabbed()
	{
		Triggered();
		return null;
	}

	public void Triggered()
	{
		if ( GameStateManager.isPreviewMode )
			return;

		if ( !NetworkManager.isMatchmaking )
		{
			TriggerBehavior();
			return;
		}

		// TriggerBehavior is handed to the dialog together with the Continue and Cancel labels
		// instead of being called here.
		SingleModalContent<DialogBox>.instance.Open(
			"Entering this terminal will remove you from the Quick Play queue.\n\n Are you sure you want to continue?", TriggerBehavior,
			"Continue",
			null,
			"Cancel", false );
	}
	
	private void ProcessIfKioskIsLocked(bool isOnEnable = true)
	{
		canInteract = true;
		if ( BuildPaletteController.instance != null )
		{
			if ( BuildPaletteController.instance.PaletteIsOpen || GameStateManager.isStateConstruction )
			{
				canInteract = true;
			}
		}
		// The idle animator and locked icon are found including inactive children, and they follow
		// canInteract.
		IdleAnimator idleAnimator = GetComponentInChildren<IdleAnimator>(true);
		if ( idleAnimator != null )
		{
			idleAnimator.enabled = canInteract;
		}

		if ( lockedIcon != null )
		{
			lockedIcon.SetActive( !canInteract );
		}
		
		// A tinkering kiosk deactivates its own GameObject whenever this runs, from OnEnable or
		// OnDisable.
		if(voxelType == VoxelType.tinkeringKiosk)
		{
			gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Changes only the visuals; canInteract and CanInteract are left untouched.
	/// </summary>
	public void UnlockKiosk(bool unlocked)
	{
		IdleAnimator idleAnimator = GetComponentInChildren<IdleAnimator>(true);
		if ( idleAnimator != null )
		{
			idleAnimator.enabled = unlocked;
		}

		if ( lockedIcon != null )
		{
			lockedIcon.SetActive( !unlocked );
		}
	}
	
	protected void OnEnable()
	{
		ProcessIfKioskIsLocked(true);
		PlaceIndication();
	}

	protected void OnDisable()
	{
		ProcessIfKioskIsLocked(false);
	}
	
	private void PlaceIndication()
	{
	}

	private void PlayDefaultSound() => MasterAudio.PlaySoundAndForget( "EnterTerminal" );

	private void TriggerBehavior()
	{
		// Runs before the type check, so even an unrecognized kiosk stops matchmaking.
		NetworkManager.StopMatchmaking();

		if ( voxelType == VoxelType.playKiosk )
		{
			SingleWindow<GalleryMenuController>.instance.Push( false );
			PlayDefaultSound();
		}

		else if ( voxelType == VoxelType.buildKiosk )
		{
			SingleWindow<BuildIndexController>.instance.Push( false );
			PlayDefaultSound();
		}
		else if ( voxelType == VoxelType.quickMatchKiosk )
		{
			SingleWindow<PlayTerminal>.instance.QueueBattle( false );
			PlayDefaultSound();
		}
		else if ( voxelType == VoxelType.settingsKiosk )
		{
			// The settings and tinkering exits play no terminal sound.
			SingleMonoBehaviour<GameStateManager>.instance.ExitToSettingsMenu();
		}
		else if ( voxelType == VoxelType.tinkeringKiosk )
		{
			SingleMonoBehaviour<GameStateManager>.instance.ExitToTinkeringMenu();
		}
		else if(voxelType == VoxelType.tokenKiosk)
		{
			SingleWindow<VendingMachineMenu>.instance.Push(false);
			PlayDefaultSound();
		}
		else if ( voxelType == VoxelType.guestbookKiosk )
		{
			SingleWindow<GuestbookMenuController>.instance.Push( false );
			PlayDefaultSound();
		}
		else if ( voxelType == VoxelType.gizmoKiosk )
		{
			SingleWindow<GizmoInspector>.instance.UE_BuildGizmo( 0, false );
			PlayDefaultSound();
		}
		else if ( voxelType == VoxelType.raceMiniGameKiosk )
		{
			PlayDefaultSound();
			onAcceptQueueRace();
			UGen.GALogEventByOutpostType("PortalTimeTrial", OvermapOutpostType.Movement);
		}
		else if(voxelType == VoxelType.raceChallengeKiosk)
		{
			PlayDefaultSound();
			SingleWindow<RaceChallengeSelector>.instance.Push( false );
		}
		else if (voxelType == VoxelType.ffNPCBee)
		{
			// The bee NPC only logs an analytics event.
			UGen.GALogEventWithMaxLimit("FirstChatBeeKeeper", 1);
		}
		else
		{
			// Unrecognized kiosk types only log an error.
			Debug.LogError( $"Invalid Kiosk {voxelType}" );
		}
	}

	/// <summary>
	/// Moves the player to the race start, deploys the first loadout gizmo (id 0 when that slot is
	/// empty), then enables and starts the race.
	/// </summary>
	private void onAcceptQueueRace()
	{
		GameStateManager.PlacePlayerInMinigameStartArea();

		PlayerCharacter player = PlayerCharacter.localInstance;
		GizmoRecord gizmo = InventoryManager.CurrentGizmoLoadout[0];
		int gizmoId = gizmo == null ? 0 : gizmo.id;
		player.ForceDeployGizmo(gizmoId, true);

		MiniGame.MiniGameS<MiniGame.OutpostRace>.instance.enabled = true;
		MiniGame.MiniGameS<MiniGame.OutpostRace>.instance.StartOutpostRace();
	}


	/// <summary>
	/// A local player walking in takes the same path as a grab, including the preview check and the
	/// matchmaking dialog.
	/// </summary>
	void OnTriggerEnter( Collider other )
	{
		if ( PlayerHelpers.IsLocalPlayer( other.GetPlayer() ) )
		{
			Grabbed();
		}
	}
}
