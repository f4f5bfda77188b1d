/*
 * Runs the player's social features on top of Photon rooms, the game's HTTP server (Server.Send)
 * and BellaRenFirebase private messages: chat sending and history, friend requests, the friends,
 * blocked and recent-player lists, moderation messages and teleporting to a friend. Friend actions
 * post to the server, then send a private message that OnPrivateMessage handles on the other
 * client, and most paths end in RefreshFriendsListsDelayed to reload the lists from the server.
 * The static friends list, outgoingFriendRequests and recentPlayers are shared by all methods, and
 * results go out through the static callback fields. Initialize must run once after login, because
 * it fetches pending chat rooms and stamps the last-checked time.
 */
using Newtonsoft.Json;
using Photon.Pun;
using Photon.Realtime;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EvviNex.TRoutines;
using UI.Systems.Social;
using UI.Systems.Social.Chat;
using UI.Systems.Social.Chat.Data;
using UI.Systems.Social.Profile;
using UnityEngine;
using EvviNex;
using Trackmania;

namespace u
{
    public static class SocialServer
    {
        /// <summary>
        /// Listeners receive every chat message produced here, including history rebuilt from
        /// server room summaries, where history is true.
        /// </summary>
        internal static Action<ChatMessageData> onChatMessage;
        internal static Action<ChatMessageData> onChatMessageBlocked;
        /// <summary>
        /// Called with friends, incoming requests and outgoing requests, in that order, after each
        /// successful RefreshFriendsLists.
        /// </summary>
        internal static Action<List<ProfileData>, List<ProfileData>, List<ProfileData>> onFriendsListsUpdated;
        internal static Action<List<ProfileData>> onRecentPlayersUpdated;
        internal static Action<ProfileData> onFriendRequest;
        internal static Action<ProfileData> onFriendRequestAccepted;
        internal static Action<ProfileData> onFriendRequestDeclined;
        internal static Action<ProfileData> onFriendRemove;
        internal static Action<List<ProfileData>> onBlockedListUpdated;
        internal static Action<string> onEnterRoom;
        internal static Action<string> onLeaveRoom;
        internal static Action<ProfileData> onInviteeArrived;

        /// <summary>
        /// Pending requests this player has sent. FriendRequestSend, CancelFriendRequest and
        /// OnPrivateMessage edit it by ref, and RefreshFriendsLists replaces the whole array with
        /// the server's copy.
        /// </summary>
        internal static ProfileData[] outgoingFriendRequests = Array.Empty<ProfileData>();

        /// <summary>
        /// Keys are negated scores, so the ascending SortedList puts the highest score (the most
        /// recent meeting) first, and trimming from the end drops the oldest.
        /// </summary>
        private static readonly SortedList<float, ProfileData> recentPlayers = new SortedList<float, ProfileData>();
        /// <summary>
        /// Rebuilt from the server on each refresh. Membership is checked by ugid in most places,
        /// but by ProfileData equality in AddFriend and IsFriend(PlayerCharacter).
        /// </summary>
        internal static readonly List<ProfileData> friends = new List<ProfileData>();

        internal static bool isInitialized = false;

        /// <summary>
        /// Id under which the admin avatar is cached. GetRoomPd also treats 0 as "no other
        /// participant found".
        /// </summary>
        internal const int adminUserId = 0;
		private const string adminAvatarUrl = "https://assets.example/avatar/admin-avatar.png";
        private const string playerPrefsLastCheckedMessages = "lastCheckedMessages";

        /// <summary>
        /// Dictionary keys for private message payloads, read back in OnPrivateMessage.
        /// </summary>
        internal const string keyPMType = "t";
        internal const string keyPMSender = "s";
        internal const string keyPMMessage = "m";

        private const int maxRecentPlayers = 12;

		/// <summary>
		/// OnPrivateMessage casts the numeric type straight to this enum, so the implicit numbering
		/// (friendRequest = 1 through warn = 6) must not change. Reordering the members would make
		/// old messages decode as different types.
		/// </summary>
		internal enum MessageType
		{
			invalid = 0,
			friendRequest,
			friendRequestAccepted,
			friendRequestDeclined,
			friendRemove,
			kick, warn
		}

        /// <summary>
        /// Reads the friend's status asynchronously and does nothing unless the friend is in an
        /// outpost start mode. Otherwise it switches lobby when this client is not in a room or is
        /// in a different outpost instance, then starts TeleportToFriend to find the friend's
        /// avatar once they share a room.
        /// </summary>
        internal static void JoinInstance(ProfileData pd)
        {
            BellaRenFirebase.GetStatusAsync(pd.ugid, (ugid, status) =>
            {
                if (!StartModeHelper.IsOutpost(status.startMode)) return;

                BellaRenAnalytics.SendCohortEvent("ActivityInCommons", true);

                UGen.GALogEvent("FriendTeleport");


                // Join outpost if needed
                if (!PhotonNetwork.InRoom || status.outpostInstance != NetworkManager.commonsInstance)
                {
                    NetworkManager.SetLobbyId(id: status.outpostInstance);
                }

                // Join friend
                TRoutine.Start(TeleportToFriend(pd.ugid), true);
            });
            return;
        }

        /// <summary>
        /// Matches by ugid only, so a profile with the same id but a different instance still
        /// counts.
        /// </summary>
        internal static bool IsFriend(int ugid)
        {
            return friends.Exists(pd => pd.ugid == ugid);
        }

        internal static bool IsFriend(PlayerCharacter pc)
        {
            // Uses ProfileData equality on the profile ProfileData.Get returns for this
            // character's ugid and name, unlike the ugid-only check above.
            return friends.Contains(ProfileData.Get(pc.GetUgid(), pc.GetName()));
        }

        internal static void Kick(int ugid, string reason)
        {
            BellaRenFirebase.SendPrivateMessage(ugid, MessageType.kick, new Dictionary<string, object>() { { keyPMMessage, reason } });
        }

        internal static void Warn(int ugid, string reason)
        {
            BellaRenFirebase.SendPrivateMessage(ugid, MessageType.warn, new Dictionary<string, object>() { { keyPMMessage, reason } });
        }

        /// <summary>
        /// Only the commons chat is handled. Messages for any other chat id return without being
        /// sent here.
        /// </summary>
        internal static void Send(ChatMessageData message)
        {
            if (message.chatId == Chat.chatIdCommons)
            {
                BellaRenFirebase.Send(message);

                // Text containing the special-message marker is sent live but left out of the
                // server chat log.
                if (!message.text.Contains("*SPECIALMESSAGE*"))
                {
                    ServerChatMessage[] chatMessagesArray = new ServerChatMessage[]
                    {
                        new ServerChatMessage
                        {
                            // The log endpoint takes a JSON array, so the single message is
                            // wrapped in a one-element array. The "o" format gives an ISO 8601
                            // round-trip UTC timestamp.
                            id = message.messageId,
                            receiver = BellaRenChat.roomChatChannel,
                            sent_at = DateTime.UtcNow.ToString("o"),
                            message = message.text
                        }
                    };
                    WWWForm postData = new WWWForm();
                    postData.AddField("messages", JsonConvert.SerializeObject(chatMessagesArray));
                    Server.Send<SocialPOST>(string.Format("player/{0}/chat/message/log", LoginManager.ugid), postData);
                }
                return;
            }
        }

        /// <summary>
        /// Adds the profile locally at most once, then posts the request to the server and notifies
        /// the recipient so their client can refresh its request list.
        /// </summary>
        internal static void FriendRequestSend(ProfileData pd)
        {
            if (!outgoingFriendRequests.Contains(pd))
            {
                UGen.Add(ref outgoingFriendRequests, pd);
            }
            Server.Send<SocialPOST>(string.Format("player/{0}/friend/{1}/add", LoginManager.ugid, pd.ugid));
	        BellaRenFirebase.SendPrivateMessage(pd.ugid, MessageType.friendRequest);
        }

        /// <summary>
        /// Returns early, with neither callback invoked, if a friend with this ugid is already in
        /// the list. On success the friend is added locally at once for the UI, and the delayed
        /// refresh later reconciles with the server. The refresh runs on error too, so the lists
        /// recover from a failed accept.
        /// </summary>
        internal static void FriendRequestAccept(ProfileData profileData, 
            Action<ProfileData> onSuccess, Action<ProfileData> onError)
        {
            BellaRenAnalytics.SendCohortEvent("ActivityInCommons", true);
            if (friends.Find(i => i.ugid == profileData.ugid) != null)
            {
                Debug.LogError("Friend Already added");
                return;
            }
            Server.Send<SocialPOST>(string.Format("player/{0}/friend/{1}/accept", LoginManager.ugid, profileData.ugid),
                success =>
                {
                    onSuccess?.Invoke(profileData);
                    AddFriend(profileData);
                    BellaRenFirebase.SendPrivateMessage(profileData.ugid, MessageType.friendRequestAccepted);
                    RefreshFriendsListsDelayed(null, null);
                },
                error =>
                {
                    onError?.Invoke(profileData);
                    RefreshFriendsListsDelayed(null, null);
                }
                );
		}

		/// <summary>
		/// Mirrors FriendRequestAccept without the local list change: the sender is told through a
		/// private message, which clears their outgoing entry in OnPrivateMessage.
		/// </summary>
		internal static void FriendRequestDecline(ProfileData profileData,
			Action<ProfileData> onSuccess, Action<ProfileData> onError)
		{
			Server.Send<SocialPOST>(string.Format("player/{0}/friend/{1}/reject", LoginManager.ugid, profileData.ugid),
				success =>
				{
					onSuccess?.Invoke(profileData);
					BellaRenFirebase.SendPrivateMessage(profileData.ugid, MessageType.friendRequestDeclined);
					RefreshFriendsListsDelayed(null, null);
				},
				error =>
				{
					onError?.Invoke(profileData);
					RefreshFriendsListsDelayed(null, null);
				}
			);
        }

		/// <summary>
		/// Removes locally before the server call, so the UI updates without waiting. The private
		/// message makes the other client refresh and fire onFriendRemove.
		/// </summary>
		internal static void FriendRemove(ProfileData pd)
        {
            RemoveFriend(pd);
            Server.Send<SocialPOST>(string.Format("player/{0}/friend/{1}/remove", LoginManager.ugid, pd.ugid));
	        BellaRenFirebase.SendPrivateMessage(pd.ugid, MessageType.friendRemove);
		}

		/// <summary>
		/// Merges the current room's players into recentPlayers first, then publishes them in score
		/// order (most recent first), leaving out the local player.
		/// </summary>
		internal static void UpdateRecentPlayers()
		{
            AddRecentPlayersInRoom();
            List<ProfileData> recentList = new List<ProfileData>();
            foreach (KeyValuePair<float, ProfileData> value in recentPlayers)
            {
                if (value.Value.ugid != LoginManager.ugid)
                {
					recentList.Add(value.Value);
                }
			}
            onRecentPlayersUpdated?.Invoke(recentList);
		}

        /// <summary>
        /// Only removes the local entry and tells the server. No private message is sent, so the
        /// recipient learns of it on their next refresh.
        /// </summary>
        internal static void CancelFriendRequest(ProfileData pd)
        {
            UGen.RemoveObject(ref outgoingFriendRequests, pd);
            Server.Send<SocialPOST>(string.Format("player/{0}/friend/{1}/request/cancel", LoginManager.ugid, pd.ugid));
        }

		/// <summary>
		/// Stores the current UTC time in round-trip format. Initialize sends this back to the
		/// server as last_checked on the next session.
		/// </summary>
		internal static void UpdateLastCheckedMessages()
		{
			PlayerPrefs.SetString(playerPrefsLastCheckedMessages, DateTime.UtcNow.ToString("o"));
		}

		/// <summary>
		/// Sets the flag before any network work, so callers see it as initialized even while the
		/// room request is still in flight.
		/// </summary>
		internal static void Initialize()
        {
            isInitialized = true;

			// Avatars for the local player and the admin id are cached only when the social window
			// exists.
			if (SingleWindow<SocialManager>.instance.IsNotNull())
			{
				ProfileData.Get(LoginManager.ugid, LoginManager.player.name)
					.SetAndCacheAvatarImage(LoginManager.character.avatar_url);

				ProfileData.Get(adminUserId, "Admin")
					.SetAndCacheAvatarImage(adminAvatarUrl);
			}

			// The stored value is read before it is overwritten, so the request asks for messages
			// since the previous session. On first run a fixed default timestamp is used instead.
			string lastChecked = PlayerPrefs.GetString(playerPrefsLastCheckedMessages, "2018-01-02T15:04:05Z");
			UpdateLastCheckedMessages();

			Server.Send<MessagesResponse>(string.Format("player/{0}/chat/rooms?last_checked={1}",
					LoginManager.ugid, lastChecked),
					response =>
					{
						if (response.rooms.IsNotNullOrEmpty())
						{
                            foreach (var room in response.rooms)
                            {
								// Each room's summaries are replayed as history messages only
								// after its other participant's profile has loaded. A room with no
								// other active participant emits nothing.
								GetRoomPd(room, pd =>
								{
									// Send all messages
									if (room.summary.IsNotNullOrEmpty())
									{
										foreach (var summary in room.summary)
										{
											// A fresh message id is generated for each summary, so
											// the same history fetched twice gives messages with
											// different ids.
											var data = new ChatMessageData
											(
												chatId: pd.chatId,
												senderUGid: ProfileData.Find(summary.sender).ugid,
												messageId: LoginManager.UniqueID(),
												text: summary.message,
												reactions: new List<ChatMessageData.Reaction>(), deletedUsers: new List<int>(), isAdminMessage: false,
												updatedAtUtc: DateTime.Parse(summary.updated_at),
												history: true
											);
											onChatMessage?.Invoke(data);
										}
									}
								});
							}
						}
					});
			// Friend lists are not loaded here; they arrive through RefreshFriendsLists.
			RegisterAllFriends();
			PartyManager.instance.Initialize();
		}

        /// <summary>
        /// Picks the last id in room.active that differs from the local user. With several others,
        /// only the last one is used. If there is none, ugid stays 0 and onContinue is never
        /// called.
        /// </summary>
        private static void GetRoomPd(MessagesResponse.Room room, Action<ProfileData> onContinue)
        {
            // Refresh...
            int ugid = 0;
            foreach (var ugidInRoom in room.active)
            {
                if (ugidInRoom != LoginManager.user.ugid)
                {
                    ugid = ugidInRoom;
                }
            }

            if (ugid == 0)
            {
                return;
            }

            // update profile
            ProfileData.Get(ugid, pd =>
                {
                    // Links the room id to the profile before continuing, so messages replayed
                    // through onContinue can be routed by pd.chatId.
                    ChatRoom.Add(pd, room.id);
                    // Continue
                    onContinue(pd);
                }
            );
        }

        /// <summary>
        /// Opens the room on the server, then replays its summaries as history through
        /// onChatMessage in the same way as Initialize.
        /// </summary>
        internal static void UpdateRoomMessages(string roomId)
        {
            Server.Send<RoomMessagesResponse>(string.Format("player/{0}/chat/room/{1}/open", LoginManager.ugid, roomId),
                UGen.Form("room", roomId), response =>
                {
                    var room = response.room;
                    // Refresh...
                    GetRoomPd(room, pd =>
                    {
                        // Send all messages
                        if (room.summary.IsNotNullOrEmpty())
                        {
                            foreach (var summary in room.summary)
                            {
                                var data = new ChatMessageData
                                (
                                    chatId: pd.chatId,
                                    senderUGid: ProfileData.Find(summary.sender).ugid,
                                    messageId: LoginManager.UniqueID(),
                                    text: summary.message,
                                    reactions: new List<ChatMessageData.Reaction>(), deletedUsers: new List<int>(), isAdminMessage: false,
                                    updatedAtUtc: DateTime.Parse(summary.updated_at),
                                    history: true
                                );
                                onChatMessage?.Invoke(data);
                            }
                        }
                    });
                }
            );
        }

        /// <summary>
        /// Logs the welcome event in chat, then syncs an outpost-entered metric. COUNT acts as "no
        /// metric", so outpost types not listed in the switch sync nothing, and all three PVP
        /// variants share one metric.
        /// </summary>
        internal static void SendWelcomeMessage()
        {
            SingleWindow<ChatManager>.instance.LogEventMessage(EventMessageType.Welcome);

            ProgressionMetric metric = ProgressionMetric.COUNT;
            switch (NetworkManager.currentOutpostType)
            {
                case OvermapOutpostType.Commons:
                    metric = ProgressionMetric.OutpostEnteredCommons;
                    break;
				case OvermapOutpostType.Discovery:
					metric = ProgressionMetric.OutpostEnteredFindersFalls;
					break;
				case OvermapOutpostType.Movement:
					metric = ProgressionMetric.OutpostEnteredGizmoSpeedway;
					break;
				case OvermapOutpostType.PVP_1:
				case OvermapOutpostType.PVP_0:
				case OvermapOutpostType.PVP_2:
					metric = ProgressionMetric.OutpostEnteredBackyardBrawl;
					break;
			}
	        if (metric != ProgressionMetric.COUNT)
            {
                ProgressionDataManager.SyncMetricWithServer(metric);
            }
        }

		/// <summary>
		/// Unapproved players return at once, with onComplete not called. Likewise the error
		/// handler only logs, so callers must not rely on onComplete firing.
		/// </summary>
		internal static void RefreshFriendsLists(ProfileData pd = null, Action<ProfileData> onComplete = null)
        {
            if (!LoginManager.player.isApproved)
            {
	            return;
            }
            Server.Send<FriendsListResponse>("player/" + LoginManager.ugid + "/friends", response =>
                {
                    // The friends list is rebuilt from scratch on each response, and the local
                    // player's own entry is skipped.
                    friends.Clear();

                    UGen.GALogEvent("Friend_Num", response.friends.Length);

                    foreach (var item in response.friends)
                    {
                        if (item.ugid == LoginManager.ugid)
                        {
                            continue;
                        }
						AddFriendInternal(item.ugid, item.name, item.avatar);
                    }

                    RegisterAllFriends();

                    // Blocked
                    List<ProfileData> blockedList = new List<ProfileData>();

                    // Blocked profiles are published but not stored anywhere in this class.
                    foreach (var item in response.blocked)
                    {
                        ProfileData profile = ProfileData.Get(item.ugid, item.name);
                        blockedList.Add(profile);
                    }

                    onBlockedListUpdated?.Invoke(blockedList);

                    // Friends
                    List<ProfileData> friendsList = new List<ProfileData>();

                    // A second pass over the same response builds a new list for the callback,
                    // separate from the stored friends list.
                    foreach (var item in response.friends)
                    {
                        if (item.ugid == LoginManager.ugid)
                        {
                            continue;
                        }
                        var profile = ProfileData.Get(item.ugid, item.name);
                        profile.SetAndCacheAvatarImage(item.avatar);
                        friendsList.Add(profile);
                    }

                    // Requests
                    List<ProfileData> requestsList = new List<ProfileData>();

                    foreach (var item in response.requests)
                    {
                        if (item.ugid == LoginManager.ugid)
                        {
                            continue;
                        }

                        var profile = ProfileData.Get(item.ugid, item.name);
                        profile.SetAndCacheAvatarImage(item.avatar);
                        requestsList.Add(profile);
                    }

                    // Outgoing Requests
                    int outgoingRequestsSize = response.outgoing.IsNullOrEmpty() ? 0 : response.outgoing.Length;
                    // The outgoing array is replaced wholesale. A null or empty server list gives
                    // an empty array, never null, which Contains in FriendRequestSend relies on.
                    outgoingFriendRequests = new ProfileData[outgoingRequestsSize];
                    for (int i = 0; i < outgoingRequestsSize; i++)
                    {
                        var item = response.outgoing[i];
                        var profile = ProfileData.Get(item.ugid, item.name);
                        profile.SetAndCacheAvatarImage(item.avatar);
                        outgoingFriendRequests[i] = profile;
                    }

                    // ToList hands listeners a copy, so they cannot change outgoingFriendRequests
                    // through it.
                    onFriendsListsUpdated?.Invoke(friendsList, requestsList, outgoingFriendRequests.ToList());

                    onComplete?.Invoke(pd);
                },
                errorFlags =>
                {
                    Debug.LogError("Where are my friends?");
                }
            );
        }

        private static void RegisterAllFriends()
        {
        }

        /// <summary>
        /// Used after friend actions so the refresh happens eight seconds later rather than at
        /// once. onComplete receives pd if the refresh succeeds.
        /// </summary>
        internal static void RefreshFriendsListsDelayed(ProfileData pd, Action<ProfileData> onComplete)
        {
            TRoutine.Start(RefreshFriendsListsDelayedCoroutine(pd, onComplete));
        }

        internal static IEnumerator RefreshFriendsListsDelayedCoroutine(ProfileData pd, Action<ProfileData> onComplete)
        {
            // WaitForSeconds uses scaled game time, so a changed Time.timeScale stretches or
            // shortens the delay.
            yield return new WaitForSeconds(8);
            RefreshFriendsLists(pd, onComplete);
        }

        /// <summary>
        /// Handles payloads sent by SendPrivateMessage. The dictionary indexer throws if a key is
        /// missing, and an unknown type value falls through to default.
        /// </summary>
        internal static void OnPrivateMessage(Dictionary<string, object> message)
        {
            // Numbers are unboxed as long first and then narrowed. Unboxing a boxed long straight
            // to int or to the enum would throw InvalidCastException.
            MessageType type = (MessageType)(long)message[keyPMType];
            int senderUgid = (int)(long)message[keyPMSender];
            switch (type)
            {
                case MessageType.friendRequest:
                    {
                        UGen.GALogEvent("Friend_Request_Received");
                        ProfileData.Get(senderUgid, (pd) =>
                        {
                            // Incoming, accepted and removed friendships are not applied locally.
                            // Each one waits for the delayed server refresh and then fires its
                            // callback with the sender's profile.
                            RefreshFriendsListsDelayed(pd, onFriendRequest);
                        });
                    }
                    break;

                case MessageType.friendRequestAccepted:
                    {
                        UGen.GALogEvent("Friend_Accept");
                        ProfileData.Get(senderUgid, (pd) =>
                        {
                            // Remove this data from outgoing
                            UGen.RemoveObject(ref outgoingFriendRequests, pd);
                            RefreshFriendsListsDelayed(pd, onFriendRequestAccepted);
                        });

                    }
                    break;

                case MessageType.friendRequestDeclined:
                    {
                        ProfileData.Get(senderUgid, (pd) =>
                        {
                            // Remove this data from outgoing
							UGen.RemoveObject(ref outgoingFriendRequests, pd);
                            onFriendRequestDeclined?.Invoke(pd);
                        });

                    }
                    break;

                case MessageType.friendRemove:
                    {
                        ProfileData.Get(senderUgid, (pd) =>
                        {
                            RefreshFriendsListsDelayed(pd, onFriendRemove);
                        });
                    }
                    break;

                case MessageType.kick:
                    {
                        // Reads the sender key again and acts only when that id differs from the
                        // local player's ugid.
                        int receiverUgid = (int)(long)message[keyPMSender];
                        
                        if (!receiverUgid.Equals(LoginManager.ugid))
                        {
                            InfractionMananger.instance.Kicked((string)message[keyPMMessage]);
						}
                    }
                    break;

                case MessageType.warn:
                    {
						int receiverUgid = (int)(long)message[keyPMSender];
						if (!receiverUgid.Equals(LoginManager.ugid))
                        {
							InfractionMananger.instance.Warned((string)message[keyPMMessage]);
						}
                    }
                    break;

                default: break;
            }
        }

        /// <summary>
        /// Re-adding a player first removes their old entry, so each profile appears once. A key
        /// collision raises the score by 1/1024 until the key is free: with score 100 already used,
        /// the new entry gets 100.0009765625 and sorts just ahead of it. Then the list is trimmed
        /// from the lowest score down to 12 entries.
        /// </summary>
        private static void AddRecentPlayer(ProfileData p, float score)
        {
            int index = recentPlayers.IndexOfValue(p);
            if (index != -1)
            {
                recentPlayers.RemoveAt(index);
            }
            while (recentPlayers.TryGetValue(-score, out var _))
            {
	            score += 1.0f / 1024.0f;
            }
            recentPlayers.Add(-score, p);
            while (maxRecentPlayers < recentPlayers.Count)
            {
                recentPlayers.RemoveAt(recentPlayers.Count - 1);
            }
        }

        internal static void AddRecentPlayersInRoom()
        {
            // In a real room the score is offset by 600 seconds, so players met there rank above
            // pre-lobby players met within the previous ten minutes.
            float timeInLobby = 0;
            if (NetworkManager.isPreLobby)
            {
                timeInLobby = Time.time;
            }
            else
            {
                timeInLobby = Time.time + 600;
            }

            // Values is a live view of the SortedList, so the loop runs backwards to keep the
            // remaining indices valid after each RemoveAt.
            var values = recentPlayers.Values;
            for (int i = values.Count; --i >= 0;)
            {
                if (values[i].isFriend)
                    recentPlayers.RemoveAt(i);
            }

            if (PhotonNetwork.InRoom)
			{
				// Friends and players with no ugid are skipped. Each later player scores 1/1024
				// lower, so players from one call keep the room's player order.
				foreach (Player player in NetworkManager.roomPlayers)
                {
                    if (player == PhotonNetwork.LocalPlayer)
                    {
                        continue;
                    }
                    int otherUgid = player.GetUGID();
                    if (otherUgid == 0)
                    {
                        Debug.LogError("Missing ugid");
                    }
                    else
                    {
	                    int userIdCache = otherUgid;
                        if (friends.Find(f => f.ugid == userIdCache) != null)
                        {
							continue;
						}

						_ = OnlineStatusStatic.current;

						ProfileData profile = ProfileData.Get(otherUgid, player.NickName);
						profile.SetAndCacheAvatarImage(player.GetPortraitUrl());
						AddRecentPlayer(profile, timeInLobby);
						timeInLobby -= 1.0f / 1024.0f;
					}
                }
            }
        }

        /// <summary>
        /// Coroutine that polls the room each frame for the friend's Photon player. It needs the
        /// player to be found on more than three frames (the count is not reset between them), and
        /// it gives up after 16 seconds of game time.
        /// </summary>
        internal static IEnumerator TeleportToFriend(int ugid)
        {
	        var startTime = Time.time;

	        Player player = null;
	        int counter = 0;
	        while (true)
	        {
		        player = null;
		        if (PhotonNetwork.InRoom)
		        {
			        foreach (Player roomPlayer in NetworkManager.roomPlayers)
			        {
				        if (roomPlayer.GetUGID() == ugid)
				        {
					        player = roomPlayer;
					        break;
				        }
			        }
		        }

		        if (player != null)
		        {
			        ++counter;
		        }

		        if (counter > 3)
		        {
			        // we should find him in some frame
			        break;
		        }

		        if (Time.time > startTime + 16)
		        {
					Debug.LogError("Cannot find player");
					yield break;
		        }

		        yield return null;
			}

            // Both characters must still exist after the wait; otherwise the coroutine ends
            // without moving anything.
            PlayerCharacter friendPlayer = player.GetPlayer();
            PlayerCharacter lp = PlayerCharacter.localInstance;

            if (!friendPlayer || !lp)
            {
                Debug.LogError("Someone gone");
                yield break;
            }

            Vector3 dirToFriend = friendPlayer.tr.forward;

            // The local player is rotated to face back against the friend's forward direction,
            // that is, toward the friend from the spot in front of them.
            lp.tr.rotation = Quaternion.LookRotation(-dirToFriend);

            // The target is 3 units along the friend's forward direction, starting 2 units above
            // their position. If construction geometry lies within those 3 units, the player lands
            // at the hit point instead, so they are not placed inside it.
            Vector3 rayStart = friendPlayer.tr.position + Vector3.up * 2.0f;

            var finalPosition = rayStart + dirToFriend * 3.0f;

			if (Physics.Raycast(rayStart, dirToFriend, out RaycastHit hit, 3.0f, Layer.constructionLayersMask))
            {
                finalPosition = hit.point;
            }

            lp.tr.position = finalPosition;
            // Clearing velocity keeps earlier motion from carrying the player off the target spot.
            lp.rb.velocity = Vector3.zero;
        }

        /// <summary>
        /// Appends without a duplicate check; RefreshFriendsLists clears the list before calling
        /// this.
        /// </summary>
        private static void AddFriendInternal(int ugid, string name, string avatarUrl)
        {
            ProfileData profileData = ProfileData.Get(ugid, name);
            profileData.SetAndCacheAvatarImage(avatarUrl);
            friends.Add(profileData);
        }

        /// <summary>
        /// Skips the add when an equal profile is already present, because FriendRequestAccept adds
        /// the friend before the refresh rebuilds the list.
        /// </summary>
        private static void AddFriend(ProfileData profileData)
        {
            if (!friends.Contains(profileData)) friends.Add(profileData);
        }

        private static void RemoveFriend(ProfileData id)
        {
            // Removes every entry with this ugid, regardless of instance.
            friends.RemoveAll(p => p.ugid == id.ugid);
		}

        /// <summary>
        /// Shape of the chat rooms response used by Initialize. Field names must match the server's
        /// JSON keys.
        /// </summary>
        [Serializable]
        [ResponseFastParse]
        [ResponseGET]
        [ResponseSocial]
        internal struct MessagesResponse
        {
            public Room[] rooms;

            [Serializable]
            internal struct Room
            {
                public string id;
                /// <summary>
                /// Ugids active in the room, including the local player. GetRoomPd picks the other
                /// participant from here.
                /// </summary>
                public int[] active;
                public bool priority;
                public Summary[] summary;
                /// <summary>
                /// The @ prefix lets the C# keyword new be used as a field name matching the JSON
                /// key.
                /// </summary>
                public bool @new;

                [Serializable]
                internal struct Summary
                {
                    public int sender;
                    /// <summary>
                    /// Parsed with DateTime.Parse, which throws on a null or malformed value.
                    /// </summary>
                    public string updated_at;
                    public string message;
                }
            }
        }

        [Serializable]
        [ResponseFastParse]
        [ResponseSocial]
        private struct RoomMessagesResponse
        {
            public MessagesResponse.Room room;
        }

        /// <summary>
        /// Serialized by JsonConvert for the chat log POST, so field names become the JSON keys.
        /// </summary>
        private struct ServerChatMessage
        {
            public string id;
            public string receiver;
            public string sent_at;
            public string message;
        }
    }
}
