/*
 * Shows or hides the passive rewards entry, which opens the login calendar, by running a long list
 * of game-state checks on each Refresh.
 */
using UnityEngine;
using MiniGame;

internal sealed class HUDPassiveRewardables : HUDBehaviour<HUDPassiveRewardables>
{
	[System.Serializable]
	class Components
	{
		[SerializeField]
		internal GameObject container;
	}

	[SerializeField]
    private Components _components;

	protected override GameObject container { get { return _components.container; } }

    internal override void RefreshForContext() { }

	internal override void Refresh()
	{
		// With no calendar window nothing changes, so the container keeps whatever state it
		// already had.
		if (SingleWindow<LoginCalendarWheel>.instance == null)
		{
			return;
		}
		
		if (!SingleWindow<LoginCalendarWheel>.instance.available)
		{
			container.SetActive(false);
			return;
		}
		
		// The entry is visible only in pre-lobby. Any of these hides it: a menu, an open window,
		// the overmap, a brawl or race session, a keeper dialogue, a reward or notification popup,
		// the avatar editor, the connectivity view, an active NUX state or active chat.
		bool active = NetworkManager.startMode == StartMode.preLobby;
        active = active && !GameStateManager.instance.menuOn;
		active = active && !WindowManager.hasAnyOpenWindow;
		active = active && !OvermapManager.IsOverMapVisible;
		active = active && !BackyardBrawlMiniGame.SessionIsActive;
		active = active && !MiniGame.RaceComposable.HasActiveGame;
		active = active && !HUDFindersFalls.speakingWithKeeper;
		active = active && !GenericRewardManager.IsActive;
		active = active && !GenericNotificationManager.IsActive;
		active = active && !SingleWindow<AvatarCustomizationController>.instance.isOpen;
		active = active && !SingleMonoBehaviour<NetworkConnectivityView>.instance.isVisible;
		active = active && PersistantSingletonMonobehaviour<NUXManager>.instance.state != NUXState.Active;

		// The vending check is skipped when there is no local player.
		if (PlayerCharacter.localInstance != null)
        {
			active = active && !PlayerCharacter.localInstance.inVendingAnimation;
		}

		active = active && !SingleWindow<global::UI.Systems.Social.Chat.ChatManager>.instance.IsActive;

		container.SetActive(active);
	}

    public void UE_ShowCalendar()
    {
        SingleWindow<LoginCalendarWheel>.instance.Push(false);
    }
}
