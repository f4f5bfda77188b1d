/*
 * Keeps the local player's friend state in step with u.SocialServer. Initialize hooks the server
 * events, and each full list the server pushes is compared with the inherited ugid-keyed
 * dictionaries by AddRemoveProfileData. That comparison calls the add and remove handlers, so only
 * real changes raise events. User actions (send, cancel, accept, decline, remove) call the server
 * and update local state through the base class. A separate recent-players dictionary is synced
 * the same way. While started, a TRoutine polls the online status of members and outgoing-request
 * ugids every 3.5 seconds and publishes OnlineMemberCount once per round.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvviNex.TRoutines;

namespace UI.Systems.Social
{
    internal class FriendManager : GroupManager<FriendManagerRequestArgs, FriendManagerMemberArgs>
    {
        /// <summary>
        /// The add and remove events fire only when the recent-players dictionary actually changes;
        /// onRecentPlayersListUpdated fires once after each server push, even if nothing changed.
        /// </summary>
        internal Action<FriendManagerMemberArgs> onRecentPlayerAdded;
        internal Action<FriendManagerMemberArgs> onRecentPlayerRemoved;
        internal Action onRecentPlayersListUpdated;

        public static FriendManager instance { get; private set; }

        /// <summary>
        /// These scratch buffers are shared by every AddRemoveProfileData call and cleared on
        /// entry, so their contents are valid only during one call. A callback that started another
        /// comparison would reset the set being enumerated.
        /// </summary>
        private static List<Profile.ProfileData> _profilesToAdd = new List<Profile.ProfileData>();
        private static HashSet<int> _profilesToRemove = new HashSet<int>();
        static FriendManager()
        {
            // The instance is created eagerly by the static constructor, and the private
            // constructor keeps it the single instance.
            instance = new FriendManager();
        }

        /// <summary>
        /// Recent players keyed by ugid; HandleRecentPlayerAdded and HandleRecentPlayerRemoved
        /// change it only when the key is absent or present, so events match real changes.
        /// </summary>
        internal Dictionary<int, FriendManagerMemberArgs> _recentPlayers = new Dictionary<int, FriendManagerMemberArgs>();

        private FriendManager()
        {
        }

        internal override void Initialize()
        {
            base.Initialize();
            // Server callbacks are wrapped into request args and passed to base handlers, which
            // act only when that ugid is present in the matching request dictionary.
            u.SocialServer.onFriendRequestDeclined += (p) => HandleOutgoingRequestDeclined(FriendManagerRequestArgs.Create(p));
            u.SocialServer.onFriendRequestAccepted += (p) => HandleIncomingRequestAccepted(FriendManagerRequestArgs.Create(p));
            // This event carries three complete lists at once; HandleMemberListsUpdated compares
            // each with its dictionary.
            u.SocialServer.onFriendsListsUpdated += HandleMemberListsUpdated;
            u.SocialServer.onRecentPlayersUpdated += OnRecentPlayersUpdated;
        }

        internal override void SendRequest(FriendManagerRequestArgs args)
        {
            UGen.GALogEvent("Friend_Requested");
            UGen.GALogEventByOutpostType("SpeedwayFriendAdd", OvermapOutpostType.Movement);
            UGen.GALogEventByOutpostType("FindersFriendAdd", OvermapOutpostType.Discovery);
            UGen.GALogEventByOutpostType("CommonsFriendAdd", OvermapOutpostType.Commons);
            UGen.GALogEventByOutpostType("BackyardFriendAdd", OvermapOutpostType.PVP_0);
            UGen.GALogEventByOutpostType("BackyardFriendAdd", OvermapOutpostType.PVP_1);
            UGen.GALogEventByOutpostType("BackyardFriendAdd", OvermapOutpostType.PVP_2);
            if (GameStateManager.IsCommonsOutpost) UGen.GALogEvent("Friend_Requested_Outposts");
            if (SingleWindow<SocialManager>.instance.gameObject.activeSelf) UGen.GALogEvent("Friend_Requested_List");
            // If the target has already sent us a request, accepting it replaces sending a new
            // one; base.SendRequest then records the ugid as outgoing after either branch.
            if (_incomingMemberRequests.ContainsKey(args.profileData.ugid))
                AcceptRequest(args);
            else
                u.SocialServer.FriendRequestSend(args.profileData);
            base.SendRequest(args);
        }

        internal override void CancelRequest(FriendManagerRequestArgs args)
        {
            base.CancelRequest(args);
            u.SocialServer.CancelFriendRequest(args.profileData);
        }

        internal override void AcceptRequest(FriendManagerRequestArgs args)
        {
            // The first callback completes the acceptance locally, dropping the incoming entry and
            // raising removed then accepted. The second only drops the incoming entry, rebuilt
            // from the profile the server passes back.
            u.SocialServer.FriendRequestAccept(args.profileData, p => base.AcceptRequest(args), p => HandleIncomingRequestRemoved(FriendManagerRequestArgs.Create(p)));
        }

        internal override void DeclineRequest(FriendManagerRequestArgs args)
        {
            // Same callback split as AcceptRequest, except that the first callback raises removed
            // then declined.
            u.SocialServer.FriendRequestDecline(args.profileData, p => base.DeclineRequest(args), p => HandleIncomingRequestRemoved(FriendManagerRequestArgs.Create(p)));
        }

        internal void RemoveMember(FriendManagerMemberArgs args)
        {
            // Local state and onMemberRemoved are updated before the server call, and the chat for
            // that profile is removed as well.
            HandleMemberRemoved(args);
            SingleWindow<Chat.ChatManager>.instance.RemoveChat(args.profileData);
            u.SocialServer.FriendRemove(args.profileData);
            SingleWindow<SocialManager>.instance.RefreshSearchVisibility();
        }

        private void HandleRecentPlayerAdded(FriendManagerMemberArgs args)
        {
            if (!_recentPlayers.ContainsKey(args.profileData.ugid))
            {
                _recentPlayers[args.profileData.ugid] = args;
                onRecentPlayerAdded?.Invoke(args);
            }
        }

        private void HandleRecentPlayerRemoved(FriendManagerMemberArgs args)
        {
            if (_recentPlayers.Remove(args.profileData.ugid))
            {
                onRecentPlayerRemoved?.Invoke(args);
            }
        }

        private protected void OnRecentPlayersUpdated(List<Profile.ProfileData> newRecentPlayers)
        {
            AddRemoveProfileData(newRecentPlayers,
                               _recentPlayers,
                               HandleRecentPlayerAdded,
                               HandleRecentPlayerRemoved,
                               FriendManagerMemberArgs.Create);
            // Fires after every per-player add or remove event raised by the comparison above.
            onRecentPlayersListUpdated?.Invoke();
        }

        private void HandleMemberListsUpdated(List<Profile.ProfileData> members,
           List<Profile.ProfileData> incomingRequests,
           List<Profile.ProfileData> outgoingRequests)
        {
            // All three dictionaries are updated before onMemberListsUpdated fires, so its
            // listeners see one consistent snapshot.
            UpdateIncomingRequests(incomingRequests);
            UpdateOutgoingRequests(outgoingRequests);
            UpdateMembers(members);
            onMemberListsUpdated?.Invoke();
        }

        private void UpdateMembers(List<Profile.ProfileData> newMembers)
        {
            AddRemoveProfileData(newMembers,
                               _members,
                               HandleMemberAdded,
                               HandleMemberRemoved,
                               FriendManagerMemberArgs.Create);
        }

        private void UpdateOutgoingRequests(List<Profile.ProfileData> newOutgoingRequests)
        {
            AddRemoveProfileData(newOutgoingRequests,
                               _outgoingMemberRequests,
                               HandleOutgoingRequestAdded,
                               HandleOutgoingRequestRemoved,
                               FriendManagerRequestArgs.Create);
        }

        private void UpdateIncomingRequests(List<Profile.ProfileData> newIncomingRequests)
        {
            AddRemoveProfileData(newIncomingRequests,
                                 _incomingMemberRequests,
                                 HandleIncomingRequestAdded,
                                 HandleIncomingRequestRemoved,
                                 FriendManagerRequestArgs.Create);
        }

        /// <summary>
        /// Compares a full server list with a ugid-keyed dictionary. Entries missing from the list
        /// are removed, new ugids are built with factory and added, and ugids in both are left
        /// untouched, so their stored args are not refreshed. Example: old keys {1,2,3} and new
        /// list [2,4]: 2 is struck from the removal set and 4 goes to the add list, so 1 and 3 are
        /// removed and then 4 is added.
        /// </summary>
        private protected static void AddRemoveProfileData<T>(List<Profile.ProfileData> newProfiles,
                                                   Dictionary<int, T> oldProfiles,
                                                   Action<T> addCallback,
                                                   Action<T> removeCallback,
                                                   Func<Profile.ProfileData, T> factory) where T : IProfileDataProvider
        {
            _profilesToAdd.Clear();
            _profilesToRemove.Clear();
            // Every old ugid starts as a removal; each one found in the new list is struck out
            // below.
            _profilesToRemove.UnionWith(oldProfiles.Keys);

            foreach (var newProfile in newProfiles)
            {
                if (!oldProfiles.ContainsKey(newProfile.ugid))
                {
                    _profilesToAdd.Add(newProfile);
                    continue;
                }
                _profilesToRemove.Remove(newProfile.ugid);
            }

            // Removals enumerate the copied key set, not oldProfiles, because the remove callbacks
            // delete from oldProfiles and changing a Dictionary while enumerating it throws.
            // Removals run before additions.
            foreach (var removeId in _profilesToRemove)
            {
                removeCallback.Invoke(oldProfiles[removeId]);
            }

            foreach (var profileToAdd in _profilesToAdd)
            {
                // A ugid listed twice in the new list is queued twice; the add handlers check
                // ContainsKey, so the second one is ignored.
                addCallback.Invoke(factory.Invoke(profileToAdd));

            }
        }


        /// <summary>
        /// Holds the count for one polling round. It is copied to OnlineMemberCount only after all
        /// queries finish, so readers never see a partial count.
        /// </summary>
        private int _newOnlineMemberCount;

        TRoutine _updateFriendStatusCoroutine;
        public void BeginFriendStatusUpdate()
        {
            // The guard prevents a second polling loop; EndFriendStatusUpdate resets the handle to
            // TRoutine.Null so polling can start again.
            if (_updateFriendStatusCoroutine == TRoutine.Null)
            {
                _updateFriendStatusCoroutine = TRoutine.Start(UpdateFriendStatusCoroutine());
            }
        }

        public void EndFriendStatusUpdate()
        {
            if (_updateFriendStatusCoroutine != TRoutine.Null)
            {
                _updateFriendStatusCoroutine.Stop();
                _updateFriendStatusCoroutine = TRoutine.Null;

            }
        }

        IEnumerator UpdateFriendStatusCoroutine()
        {
            while (true)
            {
                _newOnlineMemberCount = 0;
                // Keys are copied into a new list so dictionary changes during a round don't
                // affect it. Outgoing-request ugids are queried as well, and their online results
                // add to the count.
                var friends = new List<int>(_members.Keys);
                friends.AddRange(_outgoingMemberRequests.Keys);
                var queryTasks = new Task[friends.Count];
                for (int i = 0; i < friends.Count; i++)
                {
                    queryTasks[i] = u.BellaRenFirebase.GetStatusAsync(friends[i], onFriendStatusUpdated);
                }
                // WhenAll over an empty array completes at once, giving a count of 0. Otherwise
                // the loop below yields one frame at a time until every query has finished or
                // faulted.
                var waiter = Task.WhenAll(queryTasks);
                while (!waiter.IsCompleted && !waiter.IsFaulted) yield return null;
                OnlineMemberCount = _newOnlineMemberCount;
                SingleMonoBehaviourAuto<UI.Systems.Social.Friends.FriendManagerView>.instance.onFriendsOnlineStatusUpdated();
                // The next round starts 3.5 seconds after this one finishes, so the interval is
                // not a fixed rate.
                yield return TRoutine.WaitRealSeconds(3.5F);
            }
        }

        private void onFriendStatusUpdated(int ugid, u.BellaRenFirebase.PlayerInfo.Status status)
        {
            // Every online result is counted, but status is stored only on members;
            // outgoing-request ugids have no member entry to update.
            if (status.isOnline) ++_newOnlineMemberCount;
            if (_members.TryGetValue(ugid, out var member))
            {
                member.status = status;
            }
        }
    }
}
