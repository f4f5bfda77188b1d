/*
 * Shows the other players in the current Photon room, sorted by nickname, with each name tinted by
 * its relationship to the local player. Start hooks room enter and leave events to a full rebuild
 * and friends-list updates to a recolor only, and OnDestroy unhooks them. RefreshPlayers fills a
 * pool of reused row objects, and RefreshColors reads the state those rows carry, so it must run
 * after RefreshPlayers.
 */
using Photon.Pun;
using Photon.Realtime;
using System;
using System.Collections.Generic;
using TMPro;
using UI.Systems.Social;
using UI.Systems.Social.Chat;
using UI.Systems.Social.Profile;
using UnityEngine;

public class ChatAllPlayersList : MonoBehaviour
{
	[SerializeField]
	private Components _components = null;

	/// <summary>
	/// Pool of instantiated rows, grown on demand and never shrunk; rows beyond the current player
	/// count are hidden, not destroyed.
	/// </summary>
	private List<ChatAllPlayersListItem> _listItems = new List<ChatAllPlayersListItem>();

	private void Start()
	{
		NetworkManager.instance.onPlayerEnteredRoom += OnPlayerEnteredOrLeftRoom;
		NetworkManager.instance.onPlayerLeftRoom += OnPlayerEnteredOrLeftRoom;
		u.SocialServer.onFriendsListsUpdated += UpdatePlayerLists;
	}

	private void OnDestroy()
	{
		// When the NetworkManager instance is already null, the room-event unsubscribe is skipped
		// to avoid a null dereference.
		if (NetworkManager.instance != null) {
			NetworkManager.instance.onPlayerEnteredRoom -= OnPlayerEnteredOrLeftRoom;
			NetworkManager.instance.onPlayerLeftRoom -= OnPlayerEnteredOrLeftRoom;
		}
		u.SocialServer.onFriendsListsUpdated -= UpdatePlayerLists;
	}

	private void OnPlayerEnteredOrLeftRoom(Player player = null)
	{
		RefreshPlayers();
		RefreshColors();
	}

	/// <summary>
	/// A friends change alters colors but not who is in the room, so only a recolor is needed.
	/// </summary>
	private void UpdatePlayerLists(List<ProfileData> friends = null, List<ProfileData> friendRequests = null, List<ProfileData> outgoingRequests = null)
	{
		RefreshColors();
	}

	public void Show()
	{
		_components.windowTitle.text = "PLAYERS IN CHAT";
		_components.windowSubtitle.text = string.Format("Instance {0}", NetworkManager.commonsInstance);
		RefreshPlayers();
		RefreshColors();
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	private void RefreshPlayers()
	{
		int shownCount = 0;
		if (PhotonNetwork.InRoom) {
			// Sorting a copy leaves the order of NetworkManager.roomPlayers untouched.
			List<Player> players = new List<Player>(NetworkManager.roomPlayers);
			if (players != null) {
				players.Sort((Player a, Player b) => a.NickName.CompareTo(b.NickName));
				int rowCount = 0;
				for (int i = 0; i < players.Count; i++) {
					Player player = players[i];
					// Leaves out the local player and any player whose UGID reads as 0.
					if (!(player == PhotonNetwork.LocalPlayer) && PhotonProps.GetUGID(player) != 0) {
						if (rowCount >= _listItems.Count) {
							_listItems.Add(Instantiate(_components.listItemTemplate.gameObject).GetComponent<ChatAllPlayersListItem>());
						}
						ChatAllPlayersListItem chatAllPlayersListItem = _listItems[rowCount];
						chatAllPlayersListItem.Text.text = player.NickName;
						chatAllPlayersListItem.uGID = PhotonProps.GetUGID(player);
						chatAllPlayersListItem.IsAdmin = PhotonProps.IsAdmin(player);
						chatAllPlayersListItem.gameObject.SetActive(value: true);
						// Reparenting with worldPositionStays false keeps local layout
						// coordinates, and SetAsLastSibling makes the display order follow the
						// sorted order.
						chatAllPlayersListItem.transform.SetParent(_components.content, worldPositionStays: false);
						chatAllPlayersListItem.transform.SetAsLastSibling();
						rowCount++;
					}
				}
				shownCount = rowCount;
			}
		}
		// Hides surplus rows: with 5 pooled rows and 3 eligible players, rows 3 and 4 are hidden,
		// and outside a room every row is hidden.
		for (int j = shownCount; j < _listItems.Count; j++) {
			_listItems[j].gameObject.SetActive(value: false);
		}
	}

	private void RefreshColors(List<ProfileData> friends = null)
	{
		ChatColor strangerColor = ColorManager.GetChatColor("stranger");
		for (int i = 0; i < _listItems.Count; i++) {
			ChatColor color = strangerColor;
			ChatAllPlayersListItem chatAllPlayersListItem = _listItems[i];
			if (chatAllPlayersListItem.gameObject.activeSelf) {
				// Priority is admin, then friend, then party member, with stranger as the
				// fallback; hidden rows also get the stranger color.
				if (chatAllPlayersListItem.IsAdmin) {
					color = ColorManager.GetChatColor("admin");
				} else if (u.SocialServer.IsFriend(chatAllPlayersListItem.uGID)) {
					color = ColorManager.GetChatColor("friend");
				} else if (PartyManager.instance.HasMember(chatAllPlayersListItem.uGID)) {
					color = ColorManager.GetChatColor("group");
				}
			}
			chatAllPlayersListItem.Text.color = color.miniChatUsername;
		}
	}

	[Serializable]
	private class Components
	{
		[SerializeField]
		public ChatAllPlayersListItem listItemTemplate;

		[SerializeField]
		public TMP_Text windowTitle;

		[SerializeField]
		public TMP_Text windowSubtitle;

		[SerializeField]
		public Transform content;
	}
}
