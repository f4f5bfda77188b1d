/*
 * Drives the main navigation HUD panel: whether it is shown, whether it is expanded or contracted,
 * and which per-button notification bangs are lit. RefreshForContext sets visibility and expansion
 * from game state and new-user progress, then calls RefreshAlerts. RefreshAlerts sets each bang
 * from NUX progress, claimable quests and unvisited avatar items, then recomputes the main bang
 * from all the others. The expanded flag in _data is flipped by UE_Toggle and read by Show. The
 * UE_ methods are button handlers that open the matching windows, some gated on NUX or quest
 * progress.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using EvviNex.TRoutines;
using UnityEngine;
using UnityEngine.Events;

using UnityEngine.EventSystems;



internal sealed class NavigationPanel : HUDBehaviour<NavigationPanel>
{
	/// <summary>
	/// PlayerPrefs key that isPlayNUX reads with a default of 0. A stored value of 1 or more stops
	/// the commons play prompt.
	/// </summary>
	public static string         playedAfterNUX              = "playedAfterNUXKey";

	[System.Serializable]
	private class Components
	{
		[SerializeField] internal GameObject container;
		[SerializeField] internal GameObject mainAlertContainer;

		[SerializeField] internal NotificationBang mainNotificationBang;
		[SerializeField] internal NotificationBang mapNotificationBang;
		[SerializeField] internal NotificationBang playNotificationBang;
		[SerializeField] internal NotificationBang inventoryNotificationBang;
		[SerializeField] internal NotificationBang questsNotificationBang;
		[SerializeField] internal NotificationBang friendsNotificationBang;
		[SerializeField] internal NotificationBang mailNotificationBang;
		[SerializeField] internal NotificationBang avatarNotificationBang;
		[SerializeField] internal NotificationBang buildNotificationBang;

		[SerializeField] internal GameObject buildButton;
		[SerializeField] internal GameObject playEyeDrawContainer;
	}

	[System.Serializable]
	private class Data
	{
		internal bool expanded = true;
	}

	[System.Serializable]
	private class Events
	{
		[SerializeField] internal UnityEvent onExpand;
		[SerializeField] internal UnityEvent onContract;
		[SerializeField] internal UnityEvent onReset;
	}

	[SerializeField] private Components _components;
	[SerializeField] private Events _events;
	private Data _data = new Data();

	#region UTIL

	/// <summary>
	/// True when the NUX targets PlayAssociation with no matches played, or PlayAssociation2 with
	/// fewer than two. Otherwise it is true only in the commons outpost when the NUX is finished or
	/// targets CommonsAssociation, and the playedAfterNUX pref is below 1. Example: target
	/// PlayAssociation2 with 1 match fails the inner test, so control falls through to the final
	/// return true.
	/// </summary>
	private bool isPlayNUX
	{
		get
		{
			if (PersistantSingletonMonobehaviour<NUXManager>.instance.target != NUXTarget.PlayAssociation || LoginManager.player.matches >= 1)
			{
				if (PersistantSingletonMonobehaviour<NUXManager>.instance.target != NUXTarget.PlayAssociation2  || LoginManager.player.matches >= 2)
				{
					if (GameStateManager.IsCommonsOutpost)
					{
						if(PersistantSingletonMonobehaviour<NUXManager>.instance.isFinished || PersistantSingletonMonobehaviour<NUXManager>.instance.target == NUXTarget.CommonsAssociation)
						{
							if(PlayerPrefs.GetInt(NavigationPanel.playedAfterNUX, 0) < 1)
							{
								return true;
							}								
						}
					}
					return false;
				}
			}
			return true;
		}
	}

	private bool isCommonsNUX
	{
		get
		{
			// True only in the toybox outpost while the NUX targets CommonsUnlocked or
			// CommonsAssociation.
			if (GameStateManager.IsToyboxOutpost == true && (PersistantSingletonMonobehaviour<NUXManager>.instance.target == NUXTarget.CommonsUnlocked || PersistantSingletonMonobehaviour<NUXManager>.instance.target == NUXTarget.CommonsAssociation))
			{
				return true;
			}
			return false;
		}
	}

	protected override GameObject container => _components.container;

	#endregion

	private void OnEnable()
	{
		// The build button is hidden on every enable, when one is assigned.
		if (_components.buildButton)
		{
			_components.buildButton.SetActive(false);
		}
	}

	internal override void RefreshForContext()
	{
		if (GameStateManager.isInActiveMatch)
		{
			container.SetActive(false);
			return;
		}

		// The same three conditions decide both the stored flag and the state event, so UE_Toggle
		// and Show start from what was applied here.
		_data.expanded = GameStateManager.IsCommonsOutpost || this.isPlayNUX || this.isCommonsNUX;


		SetState(GameStateManager.IsCommonsOutpost || this.isPlayNUX || this.isCommonsNUX ? NavigationPanelState.Expanded : NavigationPanelState.Compact);

		bool isMiniGameActive = MiniGame.OutpostRace.SessionIsActive || BackyardBrawlMiniGame.SessionIsActive;
		// && binds before ||, so isPersonalDaldatec shows the panel on its own, while an outpost
		// shows it only when no mini-game session is running.
		container.SetActive(GameStateManager.IsInOutpost && !isMiniGameActive || NetworkManager.isPersonalDaldatec);
		this.RefreshAlerts();
	}

	internal override void Refresh() { }

	internal void SetVisible(bool value)
	{
		container.SetActive(value);
	}

	internal void Show(bool value)
	{
		container.SetActive(value);
		if (!value)
		{
			_events.onReset.Invoke();
			return;
		}

		// Only an expanded panel replays onExpand when shown; a contracted panel gets no event.
		if (_data.expanded)
		{
			_events.onExpand.Invoke();
		}
	}

	internal void ShowAlertFor(
		NavigationNotificationType navigationNotificationType, bool state)
	{

		
		NotificationBang notificationBang = GetNotificationBangByType(navigationNotificationType);
		notificationBang.ShowAlert(state);

		// The main bang is recomputed after every single change so it reflects whichever bangs are
		// still lit.
		UpdateMainAlert();
	}

	internal void SuppressAllAlerts()
	{
		GetNotificationBangByType(NavigationNotificationType.Avatar).ShowAlert(false);
		GetNotificationBangByType(NavigationNotificationType.Build).ShowAlert(false);
		GetNotificationBangByType(NavigationNotificationType.Friends).ShowAlert(false);
		GetNotificationBangByType(NavigationNotificationType.Inventory).ShowAlert(false);
		GetNotificationBangByType(NavigationNotificationType.Mail).ShowAlert(false);
		GetNotificationBangByType(NavigationNotificationType.Map).ShowAlert(false);
		GetNotificationBangByType(NavigationNotificationType.Play).ShowAlert(false);
		GetNotificationBangByType(NavigationNotificationType.Quests).ShowAlert(false);
		UpdateMainAlert();
	}

	private NotificationBang GetNotificationBangByType(NavigationNotificationType navigationNotificationType)
	{
		switch (navigationNotificationType)
		{
			case NavigationNotificationType.Map:
				return _components.mapNotificationBang;
			case NavigationNotificationType.Play:
				return _components.playNotificationBang;
			case NavigationNotificationType.Inventory:
				return _components.inventoryNotificationBang;
			case NavigationNotificationType.Quests:
				return _components.questsNotificationBang;
			case NavigationNotificationType.Friends:
				return _components.friendsNotificationBang;
			case NavigationNotificationType.Mail:
				return _components.mailNotificationBang;
			case NavigationNotificationType.Avatar:
				return _components.avatarNotificationBang;
			case NavigationNotificationType.Build:
				return _components.buildNotificationBang;
		}
		// Any type outside these eight cases returns null.
		return null;
	}

	private void UpdateMainAlert()
	{
		bool hasAnyAlerts = CheckAlerts();
		_components.mainNotificationBang.ShowAlert(hasAnyAlerts);
	}

	internal void RefreshAlerts()
	{
		// During either NUX every bang is cleared first, before the NUX-specific ones are set
		// below.
		if (this.isPlayNUX || this.isCommonsNUX)
		{
			this.SuppressAllAlerts();
		}

		GetNotificationBangByType(NavigationNotificationType.Play).ShowAlert(this.isPlayNUX);
		GetNotificationBangByType(NavigationNotificationType.Map).ShowAlert(this.isCommonsNUX);
		GetNotificationBangByType(NavigationNotificationType.Quests).ShowAlert(SingleWindow<QuestView>.instance.HasClaimable());
		// The avatar bang is reset here and set again only if the scan below finds a qualifying
		// item.
		ShowAlertFor(NavigationNotificationType.Avatar, false);

		if (CatalogManager.instance != null)
		{
			List<CatalogItemData> items = CatalogManager.instance.GetAllValidAvatarItems();

			for (int i = 0; i < items.Count; i++)
			{
				var key = CatalogItemDisplay.avatarPrefix + items[i].id;
				int playerLevel = ProgressionDataManager.PlayerLevel;
				// An item qualifies if its alert state is not Visited, the player is above level
				// 1, and its unlock level is above 1 and already reached. Example: at level 5, an
				// unvisited item with unlockLevel 3 lights the bang, while an item with
				// unlockLevel 1 never does. The first match ends the scan.
				if (NewAlertManager.GetState(key) != NewAlertState.Visited && playerLevel > 1)
				{
					if(items[i].unlockLevel > 1 && playerLevel >= items[i].unlockLevel)
					{
						ShowAlertFor(NavigationNotificationType.Avatar, true);
						break;
					}
				}
			}
		}

		// This is the same condition TryShowEyeDraw tests, so the container is activated here and
		// the delayed reveal is started.
		if ((PersistantSingletonMonobehaviour<NUXManager>.instance.target == NUXTarget.PlayAssociation && LoginManager.player.matches < 1) || PersistantSingletonMonobehaviour<NUXManager>.instance.target == NUXTarget.PlayAssociation2)
		{
			_components.playEyeDrawContainer.SetActive(true);
			HUDBehaviour<NavigationPanel>.instance.TryShowEyeDraw();
		}
		else
		{
			_components.playEyeDrawContainer.SetActive(false);
		}

		// These late clears override anything set above. UpdateMainAlert runs last so the main
		// bang matches the final state.
		if (LoginManager.player.matches < 1)
		{
			GetNotificationBangByType(NavigationNotificationType.Inventory).ShowAlert(false);
		}
		if (!PersistantSingletonMonobehaviour<NUXManager>.instance.isFinished)
		{
			GetNotificationBangByType(NavigationNotificationType.Avatar).ShowAlert(false);
		}
		if (!PersistantSingletonMonobehaviour<NUXManager>.instance.isFinished)
		{
			GetNotificationBangByType(NavigationNotificationType.Mail).ShowAlert(false);
		}
		UpdateMainAlert();
	}

	private bool CheckAlerts()
	{
		bool hasAnyAlerts = false;

		// ORs IsShowingAlert across every enum value. Once the result is true, short-circuiting
		// skips the remaining lookups.
		foreach (NavigationNotificationType type in Enum.GetValues(typeof(NavigationNotificationType)))
		{
			hasAnyAlerts = hasAnyAlerts || GetNotificationBangByType(type).IsShowingAlert;
		}

		return hasAnyAlerts;
	}

	private void SetState(NavigationPanelState navigationPanelState)
	{
		if (navigationPanelState == NavigationPanelState.Expanded)
		{
			_events.onExpand.Invoke();
			return;
		}
		else
		{
			_events.onContract.Invoke();
			return;
		}
	}
	
	public void TryShowEyeDraw()
	{
		if ((PersistantSingletonMonobehaviour<NUXManager>.instance.target == NUXTarget.PlayAssociation && LoginManager.player.matches < 1) || PersistantSingletonMonobehaviour<NUXManager>.instance.target == NUXTarget.PlayAssociation2)
		{
			TRoutine.Start(ShowEyeDraw(), true);
		}
	}
	
	private IEnumerator ShowEyeDraw()
	{
		// Waits two seconds before activating the container and playing its first Stimuli entry.
		yield return new WaitForSeconds(2f);
		_components.playEyeDrawContainer.SetActive(true);
		_components.playEyeDrawContainer.GetComponent<Stimuli>().PlayFirst();
	}

	#region UNITY_EVENTS
	public void UE_Toggle()
	{
		_data.expanded = !_data.expanded;

		// The main alert container is shown only while the panel is contracted.
		_components.mainAlertContainer.SetActive(!_data.expanded);
		SetState(_data.expanded ? NavigationPanelState.Expanded : NavigationPanelState.Compact);
	}

	public void UE_OpenOvermap()
	{
		PersistantSingletonMonobehaviour<OvermapManager>.instance?.Show(false);
	}

	public void UE_OpenPlay()
	{
		// While the NUX is active and the gizmo test drive is not complete, Play stays locked.
		// After that, a finished NUX pushes the terminal and an unfinished one opens it from the
		// quick menu.
		if (PersistantSingletonMonobehaviour<NUXManager>.instance.isActive && PersistantSingletonMonobehaviour<NUXManager>.instance.HasCompletedTarget(NUXTarget.GizmoTestDriveAssociation) == false)
		{
			SingleWindow<PlayTerminalLocked>.instance.Open("To Unlock Play", "Test-Drive a Gizmo");
		}
		else
		{
			if(PersistantSingletonMonobehaviour<NUXManager>.instance.isFinished)
			{
				SingleWindow<PlayTerminal>.instance.Push();
			}
			else
			{
				SingleWindow<PlayTerminal>.instance.OpenFromQuickMenu();
			}
		}
	}

	public void UE_OpenInventory()
	{
		((UGenBaseWindow)SingleWindow<InventoryMenuController>.instance).Push();
	}

	public void UE_OpenQuests()
	{
		// Quests stay locked until at least one quest has been started.
		if (!ProgressionDataManager.HasAnyStartedQuests)
		{
			SingleWindow<PlayTerminalLocked>.instance.Open("To Unlock Quests", "Continue Playing");
		}
		else
		{
			SingleWindow<QuestView>.instance.Push();
		}
	}

	public void UE_OpenFriends()
	{
		SingleWindow<UI.Systems.Social.SocialManager>.instance.Push();
	}

	public void UE_OpenMail()
	{
		SingleWindow<MailboxManager>.instance.Push();
	}

	public void UE_OpenAvatar()
	{
		// An active avatar rental needs confirmation first. On Yes the rental timer stops before
		// the avatar window opens; without a rental the window opens directly.
		if ((SingleMonoBehaviour<AdManager>.instance.RentalActive) && (SingleMonoBehaviour<AdManager>.instance.CurrentRentalType == RentalData.RentalType.Avatar))
			{
				SingleModalContent<DialogBox>.instance.Open( "Changing your outfit will cancel your rental - Continue?", () =>
					{
						SingleMonoBehaviour<AdManager>.instance.StopRentalTimer();
						SingleWindow<AvatarCustomizationController>.instance.Push();
					}, "Yes");
			}
			else
			{
				SingleWindow<AvatarCustomizationController>.instance.Push();
			}		
	}

	public void UE_OpenBuild()
	{
		SingleWindow<BuildIndexController>.instance.Push();
	}

	public void UE_OpenOptions()
	{
		SingleWindow<OptionsManager>.instance.Push();
	}
	#endregion
}
