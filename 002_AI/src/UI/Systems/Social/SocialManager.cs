/*
 * Runs the social window, a container holding Friends, Recent and Invite tab contents, each with a
 * tab graphic colored as selected or deselected. The tab methods all go through ShowTab, which
 * sets the tab state and pushes the window if it is not open. Push and Pop wrap the base window
 * stack with Show and Hide, which log entry and exit analytics. Opening Friends or Recent also
 * asks the social server to refresh that data. After each show or tab change, layout groups are
 * rebuilt at the end of the frame.
 */
using System.Collections;
using EvviNex.TRoutines;
using UI.Systems.Social.Chat;
using UI.Systems.Social.Friends;
using UI.Systems.Social.Notifications;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Systems.Social
{
	internal sealed class SocialManager : SingleWindow<SocialManager>
	{
		/// <summary>
		/// None means no tab has been picked yet, which Push uses to open the friends list by
		/// default.
		/// </summary>
		internal enum Tab
		{
			None,
			Friends,
			Recent,
			Invite,
			Privacy
		}


		#region --UE EVENTS--

		public void UE_Show()
		{
			UGen.GALogEvent("Friend_Tap");
			ShowFriendsList();
		}

		public void UE_Hide()
		{
			Pop();
		}

		public void UE_ShowFriendsList()
		{
			ShowFriendsList();
		}

		public void UE_ShowRecentPlayers()
		{
			ShowRecentPlayers();
		}

		public void UE_ShowPrivacySettings()
		{
			ShowPrivacySettings();
		}

		public void UE_ShowInviteAFriend()
		{
			ShowInviteFriend();
		}

		#endregion

		[System.Serializable]
		private struct Components
		{
			[SerializeField] internal FriendManagerView friendManager;
			[SerializeField] internal GameObject searchFriends;
			[SerializeField] internal GameObject friendsCountObject;
			[SerializeField] internal GameObject chatTabContent;
			[SerializeField] internal GameObject friendsListTabContent;
			[SerializeField] internal GameObject recentPlayersTabContent;
			[SerializeField] internal GameObject inviteAFriendTabContent;
			[SerializeField] internal DismissableNotification notification;
			[SerializeField] internal Graphic friendsTabGraphic;
			[SerializeField] internal Graphic recentPlayersTabGraphic;
			[SerializeField] internal Graphic inviteAFriendTabGraphic;
		}

		[System.Serializable]
		private struct Dynamics
		{
			[SerializeField] internal Color tabSelectedColor;
			[SerializeField] internal Color tabDeselectColor;

			internal Tab selectedTab;
		}

		[SerializeField] private GameObject _container;

		[SerializeField] private Components _components;

		[SerializeField] private Dynamics _dynamics;



		internal Tab tab => _dynamics.selectedTab;



		//---o---o--- props -- o --- o----

		public bool IsActive => _container.activeSelf;



		public override void Init()
		{
			base.Init();
			FriendManager.instance.Initialize();
			_components.friendManager.Initialize();
		}


		private void Show()
		{
			// Entry events are sent only when the container was hidden, so switching tabs in an
			// open window logs nothing.
			if (!_container.activeSelf)
			{
				BellaRenAnalytics.SendCohortEvent("EntryInFriends", true);

				if (GameStateManager.IsCommonsOutpost)
				{
					BellaRenAnalytics.SendCohortEvent("SocialEnterCommons", true);
					UGen.GALogEvent("FriendsEnterCommons");
				}
				if (LoginManager.IsD0)
					BellaRenAnalytics.SendCohortEvent("D0EntryInFriends", true);
			}

			_container.SetActive(true);
			CorrectAllLayoutGroups();
			RefreshSearchVisibility();
		}

		private void Hide()
		{
			_container?.SetActive(false);
			UGen.GALogTimedEvent("FriendsExit", "EntryInFriends", false);

			if (GameStateManager.IsCommonsOutpost)
			{
				UGen.GALogTimedEvent("SocialExitCommons", "SocialEnterCommons", false);
				UGen.GALogTimedEvent("FriendsExitCommons", "FriendsEnterCommons", false);
			}
		}

		internal void ShowInviteFriend()
		{
			ShowTab(Tab.Invite);
		}

		internal void ShowFriendsList()
		{
			ShowTab(Tab.Friends);
			u.SocialServer.RefreshFriendsLists();
		}

		internal void ShowRecentPlayers()
		{
			ShowTab(Tab.Recent);
			u.SocialServer.UpdateRecentPlayers();
		}

		internal void ShowPrivacySettings()
		{
			ShowTab(Tab.Privacy);
		}

		internal void RefreshSearchVisibility()
		{
			// Search shows only on the Friends tab with at least one online member; with zero
			// online it stays hidden even on Friends.
			_components.searchFriends.SetActive(FriendManager.instance.OnlineMemberCount > 0 && _dynamics.selectedTab == Tab.Friends);
		}

		TRoutine correctLayoutGroupOnDelayTRoutine = TRoutine.Null;

		private void ShowTab(Tab tab)
		{
			// For Tab.Privacy, all three contents go inactive and all three graphics take the
			// deselected color.
			_components.friendsListTabContent.SetActive(tab == Tab.Friends);
			_components.recentPlayersTabContent.SetActive(tab == Tab.Recent);
			_components.inviteAFriendTabContent.SetActive(tab == Tab.Invite);
			_components.friendsTabGraphic.color = (tab == Tab.Friends) ? _dynamics.tabSelectedColor : _dynamics.tabDeselectColor;
			_components.recentPlayersTabGraphic.color = (tab == Tab.Recent) ? _dynamics.tabSelectedColor : _dynamics.tabDeselectColor;
			_components.inviteAFriendTabGraphic.color = (tab == Tab.Invite) ? _dynamics.tabSelectedColor : _dynamics.tabDeselectColor;
			// Set before Push, so the None check in Push sees a chosen tab and does not call
			// ShowFriendsList again.
			_dynamics.selectedTab = tab;

			if (!IsOpen)
				Push(false);

			CorrectAllLayoutGroups();
			RefreshSearchVisibility();
		}

		internal void CorrectAllLayoutGroups()
		{
			// The routine handle is kept in a field and handed back to Restart on each call, and
			// the routine runs only while this component is enabled.
			correctLayoutGroupOnDelayTRoutine = TRoutineEx.Restart(correctLayoutGroupOnDelayTRoutine, this, CorrectLayoutGroupOnDelayRoutine()).ExecuteWhileEnabled();
		}

		private IEnumerator CorrectLayoutGroupOnDelayRoutine()
		{
			// Waiting for the end of the frame lets objects toggled this frame settle first.
			// GetComponentsInChildren skips inactive objects by default, so hidden tab contents
			// are not rebuilt.
			yield return TRoutine.WaitForEndOfFrame();
			foreach (var layout in GetComponentsInChildren<LayoutGroup>())
			{
				LayoutRebuilder.ForceRebuildLayoutImmediate(layout.transform as RectTransform);
			}
		}

		internal void ShowNotification(string text)
		{
			_components.notification.Enqueue(text);
		}

		#region --- WINDOW BASICS ----

		public override void Push(bool isModal = false)
		{
			Show();
			base.Push(isModal);
			if (_dynamics.selectedTab == Tab.None) // first show call to social manager, default to showing main page (friends list)
			{
				// When Push is reached from ShowTab the tab is already set, so this branch runs
				// only for a direct Push, such as from the privacy panel.
				ShowFriendsList();
			}
		}

		public override void Pop()
		{
			Hide();
			// Closes the chat message selection helper along with the window when one exists.
			BellaRenSingleBaseWindow<ChatMessageSelectionHelper>.instance?.Pop();
			base.Pop();
		}

		public override void OnEscapeBack() => Pop();

		public override void OnNetworkError() => Pop();

		#endregion
	}
}
