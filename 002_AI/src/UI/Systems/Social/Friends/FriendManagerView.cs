/*
 * Keeps the social panel's friend rows, incoming-request rows and recent-player rows in step with
 * FriendManager, whose events it handles after Initialize creates the row lists and subscribes.
 * Each row is matched to its player by profileData.ugid, and handlers create, refresh, replace or
 * destroy rows on that key. Outgoing requests appear as pending Friend rows in the friends
 * container, and OnMemberAdded swaps them for real friend rows. OnEnable and OnDisable start and
 * stop FriendManager's status updates, and onFriendsOnlineStatusUpdated reorders the friend rows
 * and refreshes the counter and badges. The search fields hide or show existing rows by name.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using System;
using TMPro;
using u;
using UI.Systems.Social.Notifications;
using UI.Systems.Social.Profile;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

namespace UI.Systems.Social.Friends
{
    internal sealed class FriendManagerView : SingleMonoBehaviourAuto<FriendManagerView>
    {
        /// <summary>
        /// Inspector references for the online counter text, its singular and plural suffixes, the
        /// empty-list nudge and the two request badges.
        /// </summary>
        [SerializeField] private FriendsCount _friendsCount = default;
        [SerializeField] private Components _components = default;
        [SerializeField] private Prefabs _prefabs = default;

        private const float friendStatusUpdateRate = 3.0f;

        [Serializable]
        private struct FriendsCount
        {
            [SerializeField] internal GameObject addFriendsNudge;
            [SerializeField] internal string friendOnlineSuffix;
            [SerializeField] internal string friendsOnlineSuffix;
            [SerializeField] internal TextMeshProUGUI friendsText;
            [SerializeField] internal GameObject friendRequestBangA;
            [SerializeField] internal GameObject friendRequestBangB;
        }

        /// <summary>
        /// Scene references plus the runtime row lists; the three lists are neither public nor
        /// marked SerializeField, so Unity leaves them unserialized and they stay null until
        /// Initialize assigns them.
        /// </summary>
        [Serializable]
        private struct Components
        {
            [Header("Friends")]
            //Friends
            [SerializeField] internal RectTransform friendsContainer;

            [Header("Friend Requests")]
            //Friend Requests
            [SerializeField] internal RectTransform friendRequestHeader;
            [SerializeField] internal RectTransform friendRequestContainer;
            [SerializeField] internal RectTransform friendRequestScrollContainer;
            [SerializeField] internal RectTransform friendsSpacer;

            [Header("Recent Players")]
            //Recent Players
            [SerializeField] internal RectTransform recentPlayersContainer;
            [SerializeField] internal DismissableNotification dismissableNotification;

            /// <summary>
            /// Holds both accepted friend rows and pending outgoing-request rows, because both are
            /// Friend components under friendsContainer.
            /// </summary>
            internal List<Friend> friends;
            /// <summary>
            /// Rows only for incoming requests; FriendRequest.Destroy removes its own entry through
            /// DestroyedFriendRequest.
            /// </summary>
            internal List<FriendRequest> friendRequests;
            internal List<RecentPlayer> recentPlayers;

            //Recents Search
            [SerializeField] internal GameObject recentSearchHeader;
            [SerializeField] internal GameObject recentSearchContent;
            [SerializeField] internal TMP_InputField recentSearchInput;
            [SerializeField] internal GameObject recentSearchClear;

            //Friends Search
            [SerializeField] internal TMP_InputField friendSearchInput;
            [SerializeField] internal GameObject friendSearchClear;
        }

        /// <summary>
        /// Row templates; friend and outgoingFriendRequest share the Friend type, so the pending
        /// flag on a Friend is what tells them apart.
        /// </summary>
        [Serializable]
        private struct Prefabs
        {
            [SerializeField] internal Friend friend;
            [SerializeField] internal Friend outgoingFriendRequest;
            [SerializeField] internal FriendRequest incommingFriendRequest;
            [SerializeField] internal RecentPlayer recentPlayer;
        }

        /// <summary>
        /// Must run before any FriendManager event or search input reaches this view, since every
        /// handler reads the lists created here.
        /// </summary>
        internal void Initialize()
        {
            _components.friends = new List<Friend>();
            _components.recentPlayers = new List<RecentPlayer>();
            _components.friendRequests = new List<FriendRequest>();

            FriendManager.instance.onIncomingRequestAdded += OnIncomingRequestAdded;
            FriendManager.instance.onIncomingRequestRemoved += OnIncomingRequestRemoved;
            FriendManager.instance.onIncomingRequestAccepted += OnIncomingRequestAccepted;
            FriendManager.instance.onIncomingRequestDeclined += OnIncomingRequestDeclined;

            FriendManager.instance.onOutgoingRequestAdded += OnOutgoingRequestAdded;
            FriendManager.instance.onOutgoingRequestRemoved += OnOutgoingRequestRemoved;
            FriendManager.instance.onOutgoingRequestAccepted += OnOutgoingRequestAccepted;
            FriendManager.instance.onOutgoingRequestDeclined += OnOutgoingRequestDeclined;

            FriendManager.instance.onMemberAdded += OnMemberAdded;
            FriendManager.instance.onMemberRemoved += OnMemberRemoved;
            FriendManager.instance.onMemberListsUpdated += UpdatePlayerLists;

            FriendManager.instance.onRecentPlayerAdded += OnRecentPlayerAdded;
            FriendManager.instance.onRecentPlayerRemoved += OnRecentPlayerRemoved;
            FriendManager.instance.onRecentPlayersListUpdated += UpdateRecentPlayers;

            _components.recentSearchInput.onValueChanged.AddListener(OnlyShowRecentsContaining);
            _components.friendSearchInput.onValueChanged.AddListener(OnlyShowFriendsContaining);
        }

        private void OnEnable()
        {
            FriendManager.instance.BeginFriendStatusUpdate();
        }

        private void OnDisable()
        {
            FriendManager.instance.EndFriendStatusUpdate();
        }

        public void UE_ClearRecentSearch()
        {
            _components.recentSearchInput.text = string.Empty;
            OnlyShowRecentsContaining(string.Empty);
        }

        public void UE_ClearFriendSearch()
        {
            _components.friendSearchInput.text = string.Empty;
            OnlyShowFriendsContaining(string.Empty);
        }

        /// <summary>
        /// Creates a row only when none with this ugid exists, so an existing pending outgoing row
        /// is kept rather than duplicated; OnMemberAdded later replaces such a row.
        /// </summary>
        internal void HandleFriend(ProfileData profileData)
        {
            if (_components.friends.Find(f => f.profileData.ugid == profileData.ugid) == null)
                CreateFriend(profileData);

            SingleWindow<SocialManager>.instance.RefreshSearchVisibility();
        }

        /// <summary>
        /// Handler for onMemberListsUpdated: shows or hides the request section by list size, then
        /// puts the request rows in name order.
        /// </summary>
        internal void UpdatePlayerLists()
        {
            RefreshFriendRequestContainerVisibility();
            SortFriendRequests();
        }

        private void OnRecentPlayerAdded(FriendManagerMemberArgs args)
        {
            CreateRecentPlayer(args.profileData);
        }

        private void OnRecentPlayerRemoved(FriendManagerMemberArgs args)
        {
            RemoveRecentPlayerFromList(args.profileData);
        }

        /// <summary>
        /// Handler for onRecentPlayersListUpdated; the recent section is shown only while at least
        /// one recent row exists.
        /// </summary>
        internal void UpdateRecentPlayers()
        {
            SortRecentPlayers();
            RefreshRecentSearchVisibility();
        }

        /// <summary>
        /// The create methods share one pattern: instantiate under a container, activate, reset
        /// scale to one, populate from the profile and track the row in its list.
        /// </summary>
        private void CreateFriend(ProfileData profileData)
        {
            GameObject friendGO = Instantiate(_prefabs.friend.gameObject, _components.friendsContainer);
            friendGO.SetActive(true);
            friendGO.transform.localScale = Vector3.one;
            Friend friend = friendGO.GetComponent<Friend>();
            friend.Populate(profileData);
            _components.friends.Add(friend);
        }

        private void CreateRecentPlayer(ProfileData profileData)
        {
            GameObject recentPlayerGO = Instantiate(_prefabs.recentPlayer.gameObject, _components.recentPlayersContainer);
            recentPlayerGO.SetActive(true);
            recentPlayerGO.transform.localScale = Vector3.one;
            RecentPlayer recentPlayer = recentPlayerGO.GetComponent<RecentPlayer>();
            recentPlayer.Populate(profileData);
            _components.recentPlayers.Add(recentPlayer); 
        }

        private void CreateIncomingFriendRequest(ProfileData profileData)
        {
            GameObject friendGO = Instantiate(_prefabs.incommingFriendRequest.gameObject, _components.friendRequestContainer);
            friendGO.SetActive(true);
            friendGO.transform.localScale = Vector3.one;
            FriendRequest friend = friendGO.GetComponent<FriendRequest>();
            friend.Populate(profileData);
            _components.friendRequests.Add(friend);
        }

        /// <summary>
        /// Parented to friendsContainer and added to the friends list, so search, removal and
        /// status sorting treat pending outgoing rows like friends.
        /// </summary>
        private void CreateOutgoingFriendRequest(ProfileData profileData)
        {
            GameObject outgoingFriendRequestGO = Instantiate(_prefabs.outgoingFriendRequest.gameObject, _components.friendsContainer);
            outgoingFriendRequestGO.SetActive(true);
            outgoingFriendRequestGO.transform.localScale = Vector3.one;
            Friend friend = outgoingFriendRequestGO.GetComponent<Friend>();
            friend.Populate(profileData);
            _components.friends.Add(friend);
        }

        /// <summary>
        /// Sorts friend rows into three groups by sibling order: online, then pending, then
        /// offline. Each group is sorted by name descending and each row is moved to first sibling,
        /// so the last row moved ends up first and every group reads A to Z. For offline names Bo
        /// and Al, descending gives Bo, Al; Bo goes first, then Al goes in front of it, leaving Al,
        /// Bo. The online group is moved last, so it ends up on top. Rows whose ugid is missing
        /// from FriendManager._members get no status update and are never moved, so they fall below
        /// all three groups.
        /// </summary>
        public void onFriendsOnlineStatusUpdated()
        {
            // Iterates over a copy, so the live list is only read while statuses are updated.
            List<Friend> orderedFriends = new List<Friend>(_components.friends);
            List<Friend> friendsOnline = new List<Friend>();
            List<Friend> pendingRequests = new List<Friend>();
            List<Friend> friendsOffline = new List<Friend>();

            foreach (var friend in orderedFriends)
            {
                if (FriendManager.instance._members.TryGetValue(friend.profileData.ugid, out var member))
                {
                    friend.UpdateStatus(member.status);
                    if (friend.pending)
                        pendingRequests.Add(friend);
                    else if (friend.isOnline)
                        friendsOnline.Add(friend);
                    else
                        friendsOffline.Add(friend);
                }
            }

            //Sort friends offline alphabetically
            friendsOffline = friendsOffline.OrderByDescending(n => n.profileData.name).ToList();
            foreach (var friend in friendsOffline)
                friend.transform.SetAsFirstSibling();

            //Sort friend requests alphabetically
            pendingRequests = pendingRequests.OrderByDescending(n => n.profileData.name).ToList();
            foreach (var friend in pendingRequests)
                friend.transform.SetAsFirstSibling();

            //Sort friends online alphabetically
            friendsOnline = friendsOnline.OrderByDescending(n => n.profileData.name).ToList();
            foreach (var friend in friendsOnline)
                friend.transform.SetAsFirstSibling();

            SingleWindow<SocialManager>.instance.CorrectAllLayoutGroups();
            SetAddFriendsNudgeVisibility();
            DisplayFriendsOnlineCount();
        }

        private void SortRecentPlayers()
        {
            SingleWindow<SocialManager>.instance.CorrectAllLayoutGroups();
        }

        /// <summary>
        /// string.Compare sorts ascending, and moving each row to last sibling in that order
        /// rebuilds the container in the same order.
        /// </summary>
        private void SortFriendRequests()
        {
            _components.friendRequests.Sort((x, y) => string.Compare(x.profileData.name, y.profileData.name));
            foreach (var friend in _components.friendRequests)
                friend.transform.SetAsLastSibling();

            SingleWindow<SocialManager>.instance.CorrectAllLayoutGroups();
        }

        /// <summary>
        /// Callback from FriendRequest.Destroy; the header, scroll area and spacer hide once the
        /// last request is gone.
        /// </summary>
        internal void DestroyedFriendRequest(FriendRequest friendRequest)
        {
            _components.friendRequests.Remove(friendRequest);
            RefreshFriendRequestContainerVisibility();
        }

        private void RefreshFriendRequestContainerVisibility()
        {
            bool hasRequests = _components.friendRequests.Count > 0;
            _components.friendRequestHeader.gameObject.SetActive(hasRequests);
            _components.friendRequestScrollContainer.gameObject.SetActive(hasRequests);
            _components.friendsSpacer.gameObject.SetActive(hasRequests);
        }

        /// <summary>
        /// Does nothing when no row matches the ugid. The add-friends nudge shows only when there
        /// are no friend or pending rows and no incoming request rows.
        /// </summary>
        internal void RemoveFriendFromList(ProfileData profileData)
        {
            Friend friendToRemove = _components.friends.Find(f => f.profileData.ugid == profileData.ugid);
            if (friendToRemove == null)
                return;

            _components.friends.Remove(friendToRemove);
            friendToRemove.Destroy();
            _friendsCount.addFriendsNudge.SetActive(_components.friends.Count == 0 && _components.friendRequests.Count == 0);
            SingleWindow<SocialManager>.instance.CorrectAllLayoutGroups();
        }

        /// <summary>
        /// Removal from the list is left to the row: its Destroy calls back into
        /// DestroyedFriendRequest before the GameObject is destroyed.
        /// </summary>
        internal void RemoveFriendRequestFromList(ProfileData profileData)
        {
            FriendRequest friendToRemove = _components.friendRequests.Find(f => f.profileData.ugid == profileData.ugid);
            if (friendToRemove == null)
                return;

            friendToRemove.Destroy();
        }

        internal void RemoveRecentPlayerFromList(ProfileData profileData)
        {
            RecentPlayer recentToRemove = _components.recentPlayers.Find(f => f.profileData.ugid == profileData.ugid);
            if (recentToRemove == null)
                return;

            _components.recentPlayers.Remove(recentToRemove);
            recentToRemove.Destroy();
            RefreshRecentSearchVisibility();
        }

        /// <summary>
        /// A repeated event for a known ugid only reloads that row's avatar.
        /// </summary>
        private void OnIncomingRequestAdded(FriendManagerRequestArgs args)
        {
            FriendRequest existingFriendRequest = _components.friendRequests.Find(f => f.profileData.ugid == args.profileData.ugid);
            if (existingFriendRequest == null)
                CreateIncomingFriendRequest(args.profileData);
            else
                existingFriendRequest.RefreshImage();
        }

        private void OnIncomingRequestRemoved(FriendManagerRequestArgs args)
        {
            RemoveFriendRequestFromList(args.profileData);
        }

        /// <summary>
        /// Count is read before the row is removed, so "&gt; 1" means another request will still be
        /// listed after this one: with one request the alert is turned off.
        /// </summary>
        private void OnIncomingRequestAccepted(FriendManagerRequestArgs args)
        {
            MasterAudio.PlaySoundAndForget("FriendRequestAccepted");

            bool hasRequests = _components.friendRequests.Count > 1;
            HUDBehaviour<NavigationPanel>.instance.ShowAlertFor(NavigationNotificationType.Friends, hasRequests);
            
            RemoveFriendRequestFromList(args.profileData);
            HandleFriend(args.profileData);
        }

        private void OnIncomingRequestDeclined(FriendManagerRequestArgs args)
        {
        }

        /// <summary>
        /// When no row exists yet, sending the request removes the player's recent row, adds a
        /// pending row, plays a sound and queues a notice. A known pending row only reloads its
        /// avatar, and a known accepted friend is left unchanged.
        /// </summary>
        private void OnOutgoingRequestAdded(FriendManagerRequestArgs args)
        {
            Friend existingFriend = _components.friends.Find(f => f.profileData.ugid == args.profileData.ugid);
            if (existingFriend == null)
            {
                TryRemoveOutgoingFromRecent(args.profileData);
                CreateOutgoingFriendRequest(args.profileData);
                MasterAudio.PlaySoundAndForget("RequestFriend");
                _components.dismissableNotification.Enqueue("FRIEND REQUEST SENT");

                bool hasRequests = _components.friendRequests.Count > 1;
                HUDBehaviour<NavigationPanel>.instance.ShowAlertFor(NavigationNotificationType.Friends, hasRequests);
            }
            else if (existingFriend.pending)
            {
                existingFriend.RefreshImage();
            }

            DisplayFriendsOnlineCount();
        }

        private void OnOutgoingRequestRemoved(FriendManagerRequestArgs args)
        {
            RemoveFriendFromList(args.profileData);
            DisplayFriendsOnlineCount();
        }

        /// <summary>
        /// Events about the logged-in user's own ugid are ignored. Otherwise the player gains a
        /// friend row if none exists and is dropped from the recent list.
        /// </summary>
        private void OnOutgoingRequestAccepted(FriendManagerRequestArgs args)
        {
            if (args.profileData.ugid == LoginManager.ugid) {return;}
            HandleFriend(args.profileData);
            RemoveRecentPlayerFromList(args.profileData);
            DisplayFriendsOnlineCount();
        }

        private void OnOutgoingRequestDeclined(FriendManagerRequestArgs args)
        {
        }

        /// <summary>
        /// A pending row for this ugid is destroyed and replaced by a row built from the friend
        /// prefab, which turns the outgoing request into a friend. An existing accepted row only
        /// reloads its avatar.
        /// </summary>
        private void OnMemberAdded(FriendManagerMemberArgs args)
        {
            Friend existingFriend = _components.friends.Find(f => f.profileData.ugid == args.profileData.ugid);
            if (existingFriend == null)
            {
                CreateFriend(args.profileData);
                return;
            }

            if (existingFriend.pending)
            {
                _components.friends.Remove(existingFriend);
                Destroy(existingFriend.gameObject);
                CreateFriend(args.profileData);
            }
            else
            {
                existingFriend.RefreshImage();
            }
        }

        private void OnMemberRemoved(FriendManagerMemberArgs args)
        {
            RemoveFriendFromList(args.profileData);
        }

        /// <summary>
        /// Reads counts from FriendManager, not from the local rows. The singular suffix is used
        /// only for exactly one online friend, so 1 shows "1" plus friendOnlineSuffix, while 0 and
        /// 2 use friendsOnlineSuffix. Both badges and the navigation alert follow whether any
        /// incoming request is pending.
        /// </summary>
        internal void DisplayFriendsOnlineCount()
        {
            int onlineFriends = FriendManager.instance.OnlineMemberCount;
            bool hasRequests = FriendManager.instance.IncomingRequestCount > 0;
            string suffix = onlineFriends == 1 ? _friendsCount.friendOnlineSuffix : _friendsCount.friendsOnlineSuffix;

            _friendsCount.friendsText.text = onlineFriends.ToString() + suffix;
            HUDBehaviour<NavigationPanel>.instance.ShowAlertFor(NavigationNotificationType.Friends, hasRequests);

            _friendsCount.friendRequestBangA.SetActive(hasRequests);
            _friendsCount.friendRequestBangB.SetActive(hasRequests);
        }

        private void SetAddFriendsNudgeVisibility()
        {
            _friendsCount.addFriendsNudge.SetActive(_components.friends.Count == 0 && _components.friendRequests.Count == 0);
        }

        /// <summary>
        /// Destroys the GameObject directly and, unlike RemoveRecentPlayerFromList, does not
        /// refresh the recent-section visibility.
        /// </summary>
        private void TryRemoveOutgoingFromRecent(ProfileData profileData)
        {
            RecentPlayer recentPlayer = _components.recentPlayers.Find(p => p.profileData.ugid == profileData.ugid);
            if (recentPlayer == null)
                return;

            _components.recentPlayers.Remove(recentPlayer);
            Destroy(recentPlayer.gameObject);
        }

        /// <summary>
        /// Matching ignores case because both sides are upper-cased: "al" becomes "AL" and matches
        /// "Alex" and "Sal". Empty text shows every row and hides the clear button. Only rows
        /// present at call time are filtered.
        /// </summary>
        private void OnlyShowRecentsContaining(string text)
        {
            SingleWindow<SocialManager>.instance.CorrectAllLayoutGroups();

            text = text.ToUpper();
            _components.recentSearchClear.SetActive(text != "");
            
            foreach(RecentPlayer player in _components.recentPlayers)
            {
                bool show = text == "" || player.profileData.name.ToUpper().Contains(text);
                player.gameObject.SetActive(show);
            }
        }

        /// <summary>
        /// Controls the whole recent section by whether any recent row exists, independent of the
        /// current filter.
        /// </summary>
        private void RefreshRecentSearchVisibility()
        {
            bool requests = _components.recentPlayers.Count > 0;
            _components.recentSearchHeader.SetActive(requests);
            _components.recentSearchContent.SetActive(requests);
        }

        /// <summary>
        /// Same filter as the recent search, but applied to friend rows, including pending outgoing
        /// rows.
        /// </summary>
        private void OnlyShowFriendsContaining(string text)
        {
            SingleWindow<SocialManager>.instance.CorrectAllLayoutGroups();

            text = text.ToUpper();
            _components.friendSearchClear.SetActive(text != "");
            
            foreach(Friend player in _components.friends)
            {
                bool show = text == "" || player.profileData.name.ToUpper().Contains(text);
                player.gameObject.SetActive(show);
            }
        }
    }
}
