/*
 * Window listing players the local player can invite to a party, one row per candidate. Show
 * pushes the window and fills it from a supplied profile list, or else from online friends plus
 * players in the current Photon room who are not in a party. Profiles of unknown room players load
 * asynchronously, and rows are built once every load has returned. PartyManager events subscribed
 * in Init then refresh, remove or clear rows, and the window closes itself once the party is full.
 * Push and Pop also log analytics for entering and leaving the group screen.
 */
using System.Collections.Generic;
using UI.Systems.Social;
using UI.Systems.Social.Profile;
using UnityEngine;

namespace Testing.Pelvidex
{
    internal sealed class GroupInviteView : SingleWindow<GroupInviteView>
    {
        [System.Serializable]
        private class Components
        {
            [SerializeField]
            internal RectTransform friendsContianer;

            internal List<GroupInviteViewFriend> groupInviteViewFriends = new List<GroupInviteViewFriend>();
        }

        [System.Serializable]
        private class Data
        {
        }

        [System.Serializable]
        private class Prefabs
        {
            [SerializeField]
            internal GroupInviteViewFriend groupInviteViewFriend;
        }

        #region Member Variables

        [SerializeField]
        private GroupInviteView.Components _components;

        [SerializeField]
        private GroupInviteView.Data _data;

        [SerializeField]
        private Prefabs _prefabs;

        /// <summary>
        /// Candidate profiles keyed by ugid, rebuilt by each Populate that gets no list;
        /// onProfileDataLoaded adds to it.
        /// </summary>
        private Dictionary<int, ProfileData> _localPlayers = new Dictionary<int, ProfileData>();
        /// <summary>
        /// Ugids whose profiles are still loading; the rows are created when this set empties.
        /// </summary>
        private HashSet<int> _pendingLocalPlayers = new HashSet<int>();

        #endregion

        public override void Init()
        {
            base.Init();
            
            // Party events keep the rows in step with invitations and membership after the list is
            // built.
            PartyManager.instance.onPartyDestroyed += HandlePartyDestroyed;

            PartyManager.instance.onOutgoingRequestAdded += HandleOutgoingRequestAdded;
            PartyManager.instance.onOutgoingRequestRemoved += HandleOutgoingRequestRemoved;

            PartyManager.instance.onMemberAdded += HandleMemberAdded;
            PartyManager.instance.onMemberChanged += HandleMemberChanged;
            PartyManager.instance.onMemberRemoved += HandleMemberRemoved;
        }

        public override void Push(bool isModal = false)
        {
            base.Push(isModal);

            // Sends the current active member count with the entry event, then per-outpost entry
            // events; the three PVP outpost types all log under one Backyard name.
            UGen.GALogEvent("EntryInGroup", AnalyticsEventFlags.None,
                ("GroupSize", (object) PartyManager.instance.GetActiveMemberCount()));
            UGen.GALogEventByOutpostType("EntryInGroupToybox", OvermapOutpostType.Toybox);
            UGen.GALogEventByOutpostType("EntryInGroupCommons", OvermapOutpostType.Commons);
            UGen.GALogEventByOutpostType("EntryInGroupFinders", OvermapOutpostType.Discovery);
            UGen.GALogEventByOutpostType("EntryInGroupSpeedway", OvermapOutpostType.Movement);
            UGen.GALogEventByOutpostType("EntryInGroupBackyard", OvermapOutpostType.PVP_0);
            UGen.GALogEventByOutpostType("EntryInGroupBackyard", OvermapOutpostType.PVP_1);
            UGen.GALogEventByOutpostType("EntryInGroupBackyard", OvermapOutpostType.PVP_2);
        }

        public override void Pop()
        {
            base.Pop();
            
            // Mirrors Push: each timed exit event names the entry event logged there as its second
            // argument, with the same outpost type.
            UGen.GALogEvent("GroupExit", AnalyticsEventFlags.None,
                ("GroupSize", (object) PartyManager.instance.GetActiveMemberCount()));
            UGen.GALogTimedEventByOutpostType("GroupExitToybox", "EntryInGroupToybox", OvermapOutpostType.Toybox, false);
            UGen.GALogTimedEventByOutpostType("GroupExitCommons", "EntryInGroupCommons", OvermapOutpostType.Commons,
                false);
            UGen.GALogTimedEventByOutpostType("GroupExitFinders", "EntryInGroupFinders", OvermapOutpostType.Discovery,
                false);
            UGen.GALogTimedEventByOutpostType("GroupExitSpeedway", "EntryInGroupSpeedway",
                OvermapOutpostType.Movement, false);
            UGen.GALogTimedEventByOutpostType("GroupExitBackyard", "EntryInGroupBackyard", OvermapOutpostType.PVP_0,
                false);
            UGen.GALogTimedEventByOutpostType("GroupExitBackyard", "EntryInGroupBackyard", OvermapOutpostType.PVP_1,
                false);
            UGen.GALogTimedEventByOutpostType("GroupExitBackyard", "EntryInGroupBackyard", OvermapOutpostType.PVP_2,
                false);
        }
        
        /// <summary>
        /// Request and membership add or remove events only refresh the matching row's status
        /// display; no rows are added or removed here.
        /// </summary>
        private void HandleOutgoingRequestAdded(PartyManagerRequestArgs args)
        {
            RefreshFriend(args.profileData);
        }

        private void HandleOutgoingRequestRemoved(PartyManagerRequestArgs args)
        {
            RefreshFriend(args.profileData);
        }

        private void HandleMemberAdded(PartyManagerMemberArgs args)
        {
            RefreshFriend(args.profileData);
        }

        private void HandleMemberChanged(PartyManagerMemberArgs args)
        {
            // Any status other than Pending, such as an accepted member, removes that player's
            // row; a change that stays Pending keeps it.
            if (args.Status != u.BellaRenFirebase.PlayerPartyMemberStatus.Pending)
            {
                RemoveFriend(args.profileData);
            }

            // A full party has no room for more invites, so the window closes.
            if (PartyManager.instance.IsFull)
            {
                Pop();
            }
        }

        private void HandleMemberRemoved(PartyManagerMemberArgs args)
        {
            RefreshFriend(args.profileData);
        }

        private void HandlePartyDestroyed()
        {
            Clear();
        }

        internal void Show(ProfileData[] profileDatas = null)
        {
            Push();

            Populate(profileDatas);
        }

        private void Populate(ProfileData[] profileDatas = null)
        {
            // Old rows are destroyed first, so calling Show again replaces the list rather than
            // appending to it.
            Clear();

            if (profileDatas != null)
            {
                CreateFriends(profileDatas);
                return;
            }

            // Starts from online friends only; offline entries in FriendManager's members are left
            // out.
            _localPlayers =
                new Dictionary<int, ProfileData>(FriendManager.instance._members.Count);

            foreach (KeyValuePair<int, FriendManagerMemberArgs> entry in FriendManager.instance._members)
            {
                if (entry.Value.status.isOnline)
                {
                    _localPlayers[entry.Key] = entry.Value.profileData;
                }
            }

            List<int> missingLocalPlayers = new List<int>();

            //Add players who accepted request to join party while this player was offline from being known (loaded since this player is a new member of the party) to local player list 
            if (Photon.Pun.PhotonNetwork.InRoom)
            {
                List<Photon.Realtime.Player> roomPlayers =
                    new List<Photon.Realtime.Player>(NetworkManager.roomPlayers);

                if (roomPlayers != null)
                {
                    for (int i = 0; i < roomPlayers.Count; i++)
                    {
                        Photon.Realtime.Player photonPlayer = roomPlayers[i];
                        // Skips the local player and any room player whose UGID property is 0.
                        if (photonPlayer != Photon.Pun.PhotonNetwork.LocalPlayer && PhotonProps.GetUGID(photonPlayer) != 0)
                        {
                            int playerUgid = PhotonProps.GetUGID(photonPlayer);

                            // A room player already in a party is dropped even if they are an
                            // online friend; one in no party and not yet known is queued for
                            // loading. Example: friends 5 and 9 online, room players 9 (party 3)
                            // and 12 (no party) leave 5 known and load 12.
                            if (PhotonProps.GetPartyId(photonPlayer) != 0)
                            {
                                //remove players from already loaded local players that formed party locally
                                _localPlayers.Remove(playerUgid);
                            } else if (!_localPlayers.ContainsKey(playerUgid))
                            {
                                //do not add players that already exist in store
                                missingLocalPlayers.Add(playerUgid);
                            }
                        }
                    }
                }
            }

            // Nothing to load, so rows are built right away from the friend list.
            if (missingLocalPlayers.Count == 0)
            {
                CreateFriendsFromLocalProfiles();

                return;
            }
            
            // Filled before any request is issued, so a callback that arrives during the loop
            // still sees the other ugids as pending.
            _pendingLocalPlayers = new HashSet<int>(missingLocalPlayers);
            
            for (int i = 0; i < missingLocalPlayers.Count; i++) ProfileData.Get(missingLocalPlayers[i], onProfileDataLoaded);
        }

        /// <summary>
        /// Each loaded profile joins the candidates; rows are built only when the last pending ugid
        /// arrives, so the whole list, friends included, appears at once.
        /// </summary>
        private void onProfileDataLoaded(ProfileData profileData)
        {
            _pendingLocalPlayers.Remove(profileData.ugid);
            
            _localPlayers.Add(profileData.ugid, profileData);

            if (_pendingLocalPlayers.Count == 0)
            {
                CreateFriendsFromLocalProfiles();
            }
        }

        private void CreateFriendsFromLocalProfiles()
        {
            ProfileData[] profileDatas = new ProfileData[_localPlayers.Count];
            _localPlayers.Values.CopyTo(profileDatas, 0);
            
            CreateFriends(profileDatas);
        }

        private void CreateFriends(ProfileData[] profileDatas)
        {
            // A null or empty list leaves the window without rows and skips the layout rebuild.
            if (UGen.IsNullOrEmpty(profileDatas))
            {
                return;
            }

            foreach (ProfileData requestedProfileData in profileDatas)
            {
                u.BellaRenFirebase.PlayerPartyMemberStatus status =
                    PartyManager.instance.GetMemberStatus(requestedProfileData.ugid);

                // Only players whose status is Invalid, which UE_Click treats as invitable, or
                // Pending get a row; other statuses are left out.
                if (status == u.BellaRenFirebase.PlayerPartyMemberStatus.Invalid ||
                    status == u.BellaRenFirebase.PlayerPartyMemberStatus.Pending)
                {
                    CreateFriend(requestedProfileData);
                }
            }

            // One layout rebuild after all rows are added sizes the container to its new children.
            SingleMonoBehaviour<UIManager>.instance.RebuildLayoutRecursive(transform as RectTransform);
        }

        private void CreateFriend(ProfileData profileData)
        {
            // Instantiated under the container with worldPositionStays false so the row fits into
            // the container's layout; it is tracked for later refresh, removal and Clear.
            GameObject gameObject = Object.Instantiate(_prefabs.groupInviteViewFriend.gameObject,
                _components.friendsContianer, false);
            GroupInviteViewFriend groupFriend = gameObject.GetComponent<GroupInviteViewFriend>();
            groupFriend.Populate(profileData);

            _components.groupInviteViewFriends.Add(groupFriend);
        }

        /// <summary>
        /// Finds the first row with the profile's ugid; players without a row are ignored.
        /// </summary>
        private void RefreshFriend(ProfileData profileData)
        {
            for (int i = 0; i < _components.groupInviteViewFriends.Count; i++)
            {
                GroupInviteViewFriend groupInviteViewFriend = _components.groupInviteViewFriends[i];

                if (groupInviteViewFriend.ugid == profileData.ugid)
                {
                    groupInviteViewFriend.Refresh();

                    return;
                }
            }
        }

        private void RemoveFriend(ProfileData profileData)
        {
            for (int i = 0; i < _components.groupInviteViewFriends.Count; i++)
            {
                GroupInviteViewFriend groupInviteViewFriend = _components.groupInviteViewFriends[i];

                if (groupInviteViewFriend.ugid == profileData.ugid)
                {
                    // Removed from the list before the object is destroyed and the method returns,
                    // so the loop never reads a shifted index.
                    _components.groupInviteViewFriends.RemoveAt(i);

                    Object.Destroy(groupInviteViewFriend.gameObject);

                    return;
                }
            }
        }

        /// <summary>
        /// Destroys every row object and empties the list; the candidate dictionary stays as it is.
        /// </summary>
        private void Clear()
        {
            foreach (GroupInviteViewFriend groupInviteViewFriend in _components.groupInviteViewFriends)
            {
                Object.Destroy(groupInviteViewFriend.gameObject);
            }

            _components.groupInviteViewFriends.Clear();
        }
    }
}
