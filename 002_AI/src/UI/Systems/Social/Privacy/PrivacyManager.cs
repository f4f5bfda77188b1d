/*
 * Keeps a local list of blocked user ids, shows one row per id under the list container, and posts
 * each block or unblock. Block posts first and records the id at once. It then looks up the
 * player's name before adding the row and showing a notice. Rows call Unblock themselves and then
 * destroy their own object. A block list from the social server's update event replaces both the
 * ids and the rows. The show and hide handlers push and pop the social window while toggling this
 * panel, and the two privacy flags are stored in PlayerPrefs.
 */
using System.Collections.Generic;
using System.Linq;
using UI.Systems.Social.Notifications;
using UI.Systems.Social.Profile;
using UnityEngine;

namespace UI.Systems.Social.Privacy
{
	internal sealed class PrivacyManager : SingleWindow<PrivacyManager>
	{
		[System.Serializable]
		private struct Components
		{
			[SerializeField] internal RectTransform container;
			[SerializeField] internal RectTransform listContainer;
			[SerializeField] internal RectTransform noBlocks;
			[SerializeField] internal GameObject hammerInCommonsEnabled;
			[SerializeField] internal GameObject hammerInCommonsDisabled;
			[SerializeField] internal GameObject blockFriendRequestsEnabled;
			[SerializeField] internal GameObject blockFriendRequestsDisabled;
			[SerializeField] internal GameObject chatVisibilityEnabled;
			[SerializeField] internal GameObject chatVisibilityDisabled;
			[SerializeField] internal DismissableNotification dismissableNotification;
		}

		[System.Serializable]
		private struct Dynamics
		{
			internal List<int> blockedUsers;
		}

		[System.Serializable]
		private struct Prefabs
		{
			[SerializeField] internal BlockedUserListItem blockedPlayerListItem;
		}

		[SerializeField] private Components _components;
		[SerializeField] private Prefabs _prefabs;
		[SerializeField] private Dynamics _dynamics;



		internal bool allowFriendRequests
		{
			// A missing key reads as the default 1, so friend requests count as allowed until set;
			// any other stored value, e.g. 0, reads false.
			get => PlayerPrefs.GetInt("privacy_allow_friend_requests", 1) == 1 ? true : false;
			set => PlayerPrefs.SetInt("privacy_allow_friend_requests", value ? 1 : 0);
		}

		internal bool showChat
		{
			get => PlayerPrefs.GetInt("privacy_show_chat", 1) == 1 ? true : false;
			set => PlayerPrefs.SetInt("privacy_show_chat", value ? 1 : 0);
		}



		#region --INIT--

		protected override void Awake()
		{
			base.Awake();
		}

		public override void Init()
		{
			base.Init();
			// Created before subscribing, so an incoming block list never finds the list null.
			_dynamics.blockedUsers = new List<int>();
			u.SocialServer.onBlockedListUpdated += SetBlockList;

			DisplayToggleStates();
		}

		#endregion

		#region --- UE ---

		public void UE_Show()
		{
			SingleWindow<SocialManager>.instance.Push();
			_components.container.gameObject.SetActive(true);
		}

		public void UE_Hide()
		{
			SingleWindow<SocialManager>.instance.Pop();
			_components.container.gameObject.SetActive(false);
		}

		public void UE_ToggleAllowHammerInCommons()
		{
			DisplayToggleStates();
		}

		public void UE_ToggleBlockFriendRequests()
		{
			DisplayToggleStates();
		}

		public void UE_ToggleChatVisibility()
		{
			DisplayToggleStates();
		}

		#endregion

		private void DisplayToggleStates()
		{
		}

		internal void Block(int userId)
		{
			// Refuses duplicates, and because the id is added before the name lookup returns, a
			// second Block for the same user is refused even while the first row is still pending.
			if (BlockListContains(userId))
				return;

			u.Server.Send<SocialPOST>(string.Format("player/{0}/friend/{1}/block", LoginManager.ugid, userId));

			_dynamics.blockedUsers.Add(userId);

			u.BellaRenChat.GetNameFromUGID(userId, s =>
			{
				CreateListItem(userId, s);
				_components.dismissableNotification.Enqueue("PLAYER BLOCKED");
				_components.noBlocks.gameObject.SetActive(_dynamics.blockedUsers.Count == 0);
			});
		}

		internal void Unblock(int userId)
		{
			// Only the id list and the placeholder are updated here, since the calling row
			// destroys itself; Remove on an absent id leaves the list unchanged.
			u.Server.Send<SocialPOST>(string.Format("player/{0}/friend/{1}/unblock", LoginManager.ugid, userId));

			_dynamics.blockedUsers.Remove(userId);
			_components.noBlocks.gameObject.SetActive(_dynamics.blockedUsers.Count == 0);
		}

		private void SetBlockList(List<ProfileData> profileDatas)
		{
			// Replaces local state wholesale: ids and rows are cleared, then one of each is added
			// per profile, and an empty list shows the placeholder.
			_dynamics.blockedUsers.Clear();
			ClearBlockList();

			foreach (var p in profileDatas)
			{
				_dynamics.blockedUsers.Add(p.ugid);
				CreateListItem(p.ugid, p.name);
			}

			_components.noBlocks.gameObject.SetActive(_dynamics.blockedUsers.Count == 0);
		}

		internal bool BlockListContains(int userid)
		{
			return _dynamics.blockedUsers.Contains(userid);
		}

		private void CreateListItem(int userId, string name)
		{
			// The clone is activated and given unit scale before Populate fills in the id and
			// name.
			var g = Object.Instantiate(_prefabs.blockedPlayerListItem.gameObject, _components.listContainer);
			g.gameObject.SetActive(true);
			g.transform.localScale = Vector3.one;
			g.GetComponent<BlockedUserListItem>().Populate(userId, name);
		}

		private void ClearBlockList()
		{
			foreach (Transform child in _components.listContainer)
			{
				Destroy(child.gameObject);
			}
		}


	}
}
