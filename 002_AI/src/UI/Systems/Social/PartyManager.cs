/*
 * Maintains the local player's single party in a Firebase Realtime Database through
 * BellaRenFirebase, on top of the GroupManager dictionaries. Create or Join sets _party and
 * subscribes to the party's member, chat and queue streams. Firebase callbacks are moved to the
 * Unity thread with SyncContext.RunOnUnityThread, load a ProfileData asynchronously, and then
 * update members and requests through the base handlers. Leaving, kicking and disbanding only
 * write to the database; local teardown happens in HandlePartyDestroyed when the local player's
 * member entry is removed. For queueing, non-leaders request a mode, the leader signals a prefix
 * character, and members react to it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Photon.Pun;
using Photon.Realtime;
using u;
using UI.Systems.Social.Chat;
using UI.Systems.Social.Chat.Data;
using UI.Systems.Social.Profile;
using UnityEngine;
using Testing.Pelvidex;
using static u.BellaRenFirebase;
using static UGen;

namespace UI.Systems.Social
{
    internal class PartyManager : GroupManager<PartyManagerRequestArgs, PartyManagerMemberArgs>
    {
        /// <summary>
        /// The cap counts every stored member, including Pending invitees, both in IsFull and in
        /// SendRequest. With three members and one open invite, no further invite is sent.
        /// </summary>
        public const int MaxPartySize = 4;

        /// <summary>
        /// Mode strings passed to RequestPartyQueueAsync; only these two values get a mode-specific
        /// analytics event.
        /// </summary>
        public const string QueueModeBattle = "b";
        public const string QueueModeRace = "r";

        internal System.Action<FirebaseChatMessage> onChatMessageAdded;
        internal System.Action<string> onChatMessageRemoved;
        
        internal System.Action<PartyManagerMemberArgs> onMemberChanged;

        internal System.Action<PlayerParty> onPartyCreated;
        internal System.Action onPartyDestroyed;

        public static PartyManager instance { get; private set; }

        public static bool Exists => instance != null;

        public bool PartyExists => _party != null;

        /// <summary>
        /// 0 when there is no party, the same value CleanupPreviousParty treats as no stored party.
        /// </summary>
        public long PartyId => _party?.id ?? 0;

        /// <summary>
        /// Taken from the first Leader entry of the party snapshot in SetParty, and updated in
        /// HandleMemberChanged when a member becomes Leader.
        /// </summary>
        public int LeaderUgid { get; private set; }

        public bool IsFull => _members.Count >= MaxPartySize;

        private PlayerParty _party;

        /// <summary>
        /// Set when another member's acceptance leaves more than one active member, and cleared in
        /// Destroy. While true, GroupEstablished is not logged again.
        /// </summary>
        public bool IsValid;

        /// <summary>
        /// With no party, this and MemberCount report false and 0 whatever _members holds.
        /// </summary>
        public override bool HasMember(int ugid)
        {
            return PartyExists && base.HasMember(ugid);
        }

        /// <summary>
        /// Pending invitees are stored in _members but are not active here; only Leader and Member
        /// qualify.
        /// </summary>
        public bool HasActiveMember(int ugid)
        {
            if (PartyExists && _members.TryGetValue(ugid, out PartyManagerMemberArgs member))
                return member.Status == PlayerPartyMemberStatus.Leader || member.Status == PlayerPartyMemberStatus.Member;
            return false;
        }

        public override int MemberCount => PartyExists ? base.MemberCount : 0;

        public int GetMemberCount(PlayerPartyMemberStatus status)
        {
            var returned = 0;

            foreach (var member in _members)
                if (member.Value.Status == status)
                    returned++;

            return returned;
        }

        /// <summary>
        /// Counts every status except Pending, so an Unknown entry would count here although
        /// HasActiveMember rejects it.
        /// </summary>
        public int GetActiveMemberCount()
        {
            int activeCount = 0;

            foreach (KeyValuePair<int, PartyManagerMemberArgs> member in _members)
                if (member.Value.Status != PlayerPartyMemberStatus.Pending)
                    activeCount++;

            return activeCount;
        }

        static PartyManager()
        {
            instance = new PartyManager();
        }

        private PartyManager()
        {

        }

        internal override async void Initialize()
        {
            base.Initialize();
            
            // Leftovers from an earlier session are cleared before this player's invite mailbox is
            // subscribed.
            CleanupPreviousParty();
            
            BellaRenFirebase.SubscribeToPartyInviteMailbox(HandleFirebaseRequestAdded, HandleFirebaseRequestRemoved);
        }

        private async Task CleanupPreviousParty()
        {
            var partyId = await BellaRenFirebase.GetPlayerPartyAsync(LoginManager.ugid);
            // A nonzero id means the database still lists this player in a party.
            if (partyId != 0)
            {
                PlayerParty party = await BellaRenFirebase.GetPartyAsync(partyId);
                if (party != null)
                {
                    // SetParty gives Leave a _party and LeaderUgid to work with. The entries below
                    // use null profiles because Leave only reads ugids and statuses.
                    SetParty(party);
                    
                    // _members is expected to be empty here; Dictionary.Add throws on a duplicate
                    // ugid.
                    foreach (KeyValuePair<int, int> fbMember in party.members)
                        _members.Add(fbMember.Key, PartyManagerMemberArgs.Create(null, (PlayerPartyMemberStatus) fbMember.Value));

                    await Leave();
                 
                    Player localPlayer = PhotonNetwork.LocalPlayer;
                    if (localPlayer != null)
                        PhotonProps.SetPartyId(localPlayer, 0);
                    
                    // Local state is reset directly because no member stream was subscribed for
                    // this party, so no removal event will reach HandlePartyDestroyed.
                    _members.Clear();
                    _outgoingMemberRequests.Clear();

                    _party = null;
                }
            }

            var requests = await BellaRenFirebase.GetPartyRequestsAsync(LoginManager.ugid);
            
            // Every invite still in the mailbox is declined by its party id, so a new session
            // starts with none.
            for (var i = 0; i < requests.Count; i++)
                await BellaRenFirebase.DeclinePartyRequestAsync(requests[i].Item1);
        }

        internal async Task Create()
        {
            // The ugid goes into the upper 32 bits and the current tick count is added. For ugid
            // 3, that is 12884901888 plus DateTime.UtcNow.Ticks.
            var partyId = ((long) LoginManager.ugid << 32) + System.DateTime.UtcNow.Ticks;
            // The streams are subscribed before CreatePartyAsync writes the party, so the handlers
            // are attached when the record appears.
            BellaRenFirebase.SubscribeToPartyEvents(partyId, HandleFirebaseMemberAdded, HandleFirebaseMemberChanged, HandleFirebaseMemberRemoved);
            BellaRenFirebase.SubscribeToPartyChat(partyId, HandleFirebaseChatMessageAdded, HandleFirebaseChatMessageRemoved);
            BellaRenFirebase.SubscribeToPartyQueue(partyId, HandleFirebaseQueueEventSet, HandleFirebaseQueueRequested);
            
            var party = await BellaRenFirebase.CreatePartyAsync(partyId, LoginManager.ugid);
            HandlePartyCreated(party);
        }

        internal async Task Join(long pid)
        {
            var party = await BellaRenFirebase.GetPartyAsync(pid);
            // A null party, e.g. one deleted since the invite, is not joined.
            HandlePartyCreated(party);
            if (party == null)
                return;

            foreach (KeyValuePair<int, int> member in party.members)
            {
                // Profiles load asynchronously, so members can arrive in any order.
                // HandleMemberAdded skips a ugid already stored with the same status, so an entry
                // also delivered by the member stream is not added twice.
                ProfileData.Get(member.Key, p => HandleMemberAdded(PartyManagerMemberArgs.Create(p, (PlayerPartyMemberStatus) member.Value)));
            }
           
            BellaRenFirebase.SubscribeToPartyEvents(party.id, HandleFirebaseMemberAdded, HandleFirebaseMemberChanged, HandleFirebaseMemberRemoved);
            BellaRenFirebase.SubscribeToPartyChat(party.id, HandleFirebaseChatMessageAdded, HandleFirebaseChatMessageRemoved);
            BellaRenFirebase.SubscribeToPartyQueue(party.id, HandleFirebaseQueueEventSet, HandleFirebaseQueueRequested);
        }

        internal async Task Disband()
        {
            // The active size is logged before Destroy, while _members still holds the party.
            var activeCount = GetActiveMemberCount();
            
            GALogEvent("GroupDisbanded", AnalyticsEventFlags.None,
                ("GroupSize",activeCount)
            );
            
            await Destroy();
        }

        private async Task Destroy()
        {
            if (_party == null)
                return;

            // Only outgoing requests and IsValid are reset here; _party and _members are cleared
            // by HandlePartyDestroyed when the local player's member entry is removed.
            _outgoingMemberRequests.Clear();

            IsValid = false;
            await BellaRenFirebase.DestroyPartyAsync(_party.id);
        }

        /// <summary>
        /// Decides whether the party survives losing memberToRemove: the rest must include at least
        /// one Leader or Member, and at least two entries counting Pending ones. Example: a leader
        /// who leaves one Member and one Pending invitee gives 1 + 1 = 2, so the party stays.
        /// Leaving just one Member gives 1, and leaving only a Pending invitee gives memberCount 0,
        /// so both cases are destroyed.
        /// </summary>
        private bool PartyHasCriticalMass(int memberToRemove)
        {
            var memberCount = 0;
            var pendingCount = 0;

            foreach (KeyValuePair<int, PartyManagerMemberArgs> member in _members)
            {
                if (member.Key == memberToRemove)
                    continue;
                
                switch (member.Value.Status)
                {
                    case PlayerPartyMemberStatus.Pending:
                        pendingCount++;
                        break;

                    case PlayerPartyMemberStatus.Member:
                    case PlayerPartyMemberStatus.Leader:
                        memberCount++;
                        break;
                }
            }

            return memberCount != 0 && memberCount + pendingCount >= 2;
        }

        /// <summary>
        /// Picks the smallest ugid with Member status other than memberToRemove, or 0 if there is
        /// none; Leader and Pending entries are never chosen. Example: {7 Leader, 12 Member, 9
        /// Member} with 7 removed gives 9.
        /// </summary>
        private int ChooseNewLeader(int memberToRemove)
        {
            var ugid = 0;

            using (var enumerator = _members.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    var member = enumerator.Current;
                    var memberUgid = member.Key;
                    if (memberUgid == memberToRemove)
                        continue;

                    if (member.Value.Status != PlayerPartyMemberStatus.Member)
                        continue;
                    
                    ugid = ugid == 0 ? memberUgid : Mathf.Min(ugid, memberUgid);
                }
            }

            return ugid;
        }

        internal async Task Leave()
        {
            GALogEvent("GroupQuitted", AnalyticsEventFlags.None);

            // When enough members remain, leadership is handed on first if the local player leads,
            // and then only the local entry is removed; otherwise the whole party is deleted.
            if (PartyHasCriticalMass(LoginManager.ugid))
            {
                if (LeaderUgid == LoginManager.ugid)
                {
                    var newLeader = ChooseNewLeader(LoginManager.ugid);
                    await SetNewLeader(newLeader);
                }

                await BellaRenFirebase.RemovePartyMemberAsync(_party.id, LoginManager.ugid);
            }
            else
            {
                await Destroy();
            }
        }

        internal override async void SendRequest(PartyManagerRequestArgs args)
        {
            GALogEvent("GroupInviteSent", AnalyticsEventFlags.None);
            
            // With no party, if the invitee has already invited us, their invite is accepted
            // instead and the method stops; otherwise a new party is created first.
            if (_party == null)
            {
                var requests = await BellaRenFirebase.GetPartyRequestsAsync(LoginManager.ugid);
                for (var i = 0; i < requests.Count; i++)
                {
                    if (requests[i].Item2 == args.profileData.ugid)
                    {
                        AcceptRequest(PartyManagerRequestArgs.Create(requests[i].Item1, args.profileData));
                        return;
                    }
                }

                await Create();
            }

            // Still null if the create call returned no party, in which case nothing is sent.
            if (_party == null)
                return;

            // Only the leader can invite. LeaderUgid comes from the party snapshot, so a freshly
            // created party passes before the creator's leader entry arrives through HandleMemberAdded.
            if (LeaderUgid != LoginManager.ugid)
                return;

            // Duplicate invites and invites into a full party are ignored without any message.
            if (_outgoingMemberRequests.ContainsKey(args.profileData.ugid))
                return;

            if (_members.Count >= MaxPartySize)
                return;

            // The outgoing entry is recorded locally only after the database write completes.
            await BellaRenFirebase.SendPartyRequestAsync(_party.id, LoginManager.ugid, args.profileData.ugid);

            base.SendRequest(args);
        }

        internal override async void CancelRequest(PartyManagerRequestArgs args)
        {
            GALogEvent("GroupInviteCancelled", AnalyticsEventFlags.None);
            
            // Only the database is written here; the local outgoing entry is removed by
            // HandleFirebaseMemberRemoved or HandleFirebaseMemberChanged when the stream reports
            // that ugid.
            await BellaRenFirebase.CancelPartyRequestAsync(_party.id, args.profileData.ugid);
        }

        internal override async void AcceptRequest(PartyManagerRequestArgs args)
        {
            // Ignored while already in a party. If Join finds no party, nothing is accepted and
            // the incoming entry stays.
            if (_party != null)
                return;

            await Join(args.pid);
            if (_party == null)
                return;
            await BellaRenFirebase.AcceptPartyRequestAsync(args.pid);

            // Removes the incoming entry and raises removed and then accepted.
            base.AcceptRequest(args);
        }

        internal override async void DeclineRequest(PartyManagerRequestArgs args)
        {
            // Invites declined automatically in HandleFirebaseRequestAdded were never stored, so
            // base finds nothing to remove and raises no events.
            await BellaRenFirebase.DeclinePartyRequestAsync(args.pid);

            base.DeclineRequest(args);
        }

        internal async Task KickMember(int ugid)
        {
            GALogEvent("GroupKicked", AnalyticsEventFlags.None);
            
            // Same survival rule as Leave, applied to the kicked ugid; if that ugid leads,
            // leadership passes on before the removal.
            if (PartyHasCriticalMass(ugid))
            {
                if (LeaderUgid == ugid)
                {
                    var newLeader = ChooseNewLeader(ugid);
                    await SetNewLeader(newLeader);
                }

                await BellaRenFirebase.RemovePartyMemberAsync(_party.id, ugid);
            }
            else
            {
                await Destroy();
            }
        }

        internal async Task PromoteToLeader(int ugid)
        {
            GALogEvent("GroupPromotion", AnalyticsEventFlags.None);
            await SetNewLeader(ugid);
        }

        private async Task SetNewLeader(int ugid)
        {
            // Acts only when the local player is stored as Leader. The current leader is demoted,
            // and that write is awaited before the new leader is promoted, so the two writes never
            // leave two Leader entries at once.
            if (GetMemberStatus(LoginManager.ugid) == PlayerPartyMemberStatus.Leader)
            {
                await BellaRenFirebase.SetMemberStatusAsync(_party.id, LeaderUgid, PlayerPartyMemberStatus.Member);
                await BellaRenFirebase.SetMemberStatusAsync(_party.id, ugid, PlayerPartyMemberStatus.Leader);
            }
        }

        internal Task SendMessage(string message)
        {
            return BellaRenFirebase.SendPartyChatAsync(_party.id, LoginManager.ugid, message);
        }

        internal async Task GetRecentChat()
        {
            List<FirebaseChatMessage> messages = await BellaRenFirebase.GetRecentPartyChat(_party.id, 3);
            
            if (messages == null)
                return;
            
            foreach (FirebaseChatMessage fm in messages)
            {
            }
        }

        internal async Task RequestPartyQueue(string mode)
        {
            // Non-leaders ask the leader to queue, and the leader sees the request in
            // HandleFirebaseQueueRequested; a leader calling this does nothing.
            if (GetMemberStatus(LoginManager.ugid) != PlayerPartyMemberStatus.Leader)
            {
                GALogEvent("QueSuggestedGroup", AnalyticsEventFlags.None);
                
                switch (mode)
                {
                    case QueueModeBattle:
                        GALogEvent("QueSuggestedGroupBattle", AnalyticsEventFlags.None);
                        break;
                    
                    case QueueModeRace:
                        GALogEvent("QueSuggestedGroupRace", AnalyticsEventFlags.None);
                        break;
                }
                
                await BellaRenFirebase.RequestPartyQueueAsync(_party.id, LoginManager.ugid, mode);
            }
        }

        internal async Task ClearPartyQueueRequest()
        {
            // Leader-only, like ResetPartyQueueEvent and SignalPartyQueueEvent. GetMemberStatus
            // returns Unknown without a stored entry, so all three do nothing outside a party.
            if (GetMemberStatus(LoginManager.ugid) == PlayerPartyMemberStatus.Leader)
                await BellaRenFirebase.ClearPartyQueueRequestAsync(_party.id);
        }

        internal async Task SignalPartyQueueEvent(char queuePrefix)
        {
            if (GetMemberStatus(LoginManager.ugid) == PlayerPartyMemberStatus.Leader)
            {
                var memberCount = GetActiveMemberCount();

                GALogEvent("QueStartGroup", AnalyticsEventFlags.None, 
                    ("GroupSize", memberCount));
                
                // 'j' and 'q' count as battle and 'r' as race, the same grouping members use in
                // HandleFirebaseQueueEventSet; other prefixes are still signalled, only without a
                // mode event.
                switch (queuePrefix)
                {
                    case 'j':
                    case 'q':
                        GALogEvent("QueStartGroupBattle", AnalyticsEventFlags.None,
                            ("GroupSize", memberCount));
                        break;

                    case 'r':
                        GALogEvent("QueStartGroupRace", AnalyticsEventFlags.None,
                            ("GroupSize", memberCount));
                        break;
                }
                
                await BellaRenFirebase.SignalPartyQueueEventAsync(_party.id, queuePrefix);
            }
        }

        internal async Task ResetPartyQueueEvent()
        {
            if (GetMemberStatus(LoginManager.ugid) == PlayerPartyMemberStatus.Leader)
                await BellaRenFirebase.ResetPartyQueueEventAsync(_party.id);
        }

        public PlayerPartyMemberStatus GetMemberStatus(int ugid)
        {
            if (_members.TryGetValue(ugid, out PartyManagerMemberArgs member))
                return member.Status;
            return PlayerPartyMemberStatus.Unknown;
        }

        private void HandlePartyCreated(PlayerParty party)
        {
            // A null party leaves state untouched and raises nothing.
            if (party == null)
            {
                return;
            }
            
            SetParty(party);

            onPartyCreated?.Invoke(_party);

            ChatManager.instance.LogPartyMessage("Group Created");
        }

        private void SetParty(PlayerParty party)
        {
            // An existing party is kept; _party is set only when none is held.
            if (_party != null)
            {
                return;
            }
            
            _party = party;

            // The party id is published on the local Photon player's properties, and reset to 0 on
            // teardown.
            Player localPlayer = PhotonNetwork.LocalPlayer;
            if (localPlayer != null)
                PhotonProps.SetPartyId(localPlayer, _party.id);
                
            // LeaderUgid takes the first entry whose stored value equals Leader; if none does, it
            // keeps its previous value.
            foreach (KeyValuePair<int, int> member in _party.members)
            {
                if (member.Value == (int) PlayerPartyMemberStatus.Leader)
                {
                    LeaderUgid = member.Key;
                    break;
                }
            }
        }

        private void HandleFirebaseMemberAdded(object sender, Firebase.Database.ChildChangedEventArgs e)
        {
            SyncContext.RunOnUnityThread(o =>
                {
                    // The snapshot key is the member's ugid, and its value is the numeric status.
                    var ugid = System.Convert.ToInt32(e.Snapshot.Key);
                    var status = (PlayerPartyMemberStatus) System.Convert.ToInt32(e.Snapshot.Value);

                    ProfileData.Get(ugid, p => HandleMemberAdded(PartyManagerMemberArgs.Create(p, status)));
                },
                null);
        }

        private protected override void HandleMemberAdded(PartyManagerMemberArgs args)
        {
            // An update that repeats the stored status is dropped before it reaches base or logs a
            // chat line.
            if (_members.TryGetValue(args.profileData.ugid, out PartyManagerMemberArgs member))
                if (member.Status == args.Status)
                    return;

            base.HandleMemberAdded(args);

            // A Pending entry is an invite, so it is announced as invited rather than joined.
            if (args.Status == PlayerPartyMemberStatus.Pending)
            {
                ChatManager.instance.LogPartyMessage($"{args.profileData.name} was invited to the group");
            }
            else
            {
                ChatManager.instance.LogPartyMessage($"{args.profileData.name} has joined the group");
            }
        }

        private void HandleFirebaseMemberChanged(object sender, Firebase.Database.ChildChangedEventArgs e)
        {
            SyncContext.RunOnUnityThread(o =>
                {
                    var ugid = System.Convert.ToInt32(e.Snapshot.Key);
                    var status = (PlayerPartyMemberStatus) System.Convert.ToInt32(e.Snapshot.Value);

                    ProfileData.Get(ugid, p =>
                    {
                        // Any status other than Pending means the invite was answered, so the
                        // matching outgoing request is dropped.
                        if (status != PlayerPartyMemberStatus.Pending)
                            HandleOutgoingRequestRemoved(PartyManagerRequestArgs.Create(_party.id, p));

                        HandleMemberChanged(PartyManagerMemberArgs.Create(p, status));
                    });
                },
                null);
        }

        private protected virtual void HandleMemberChanged(PartyManagerMemberArgs args)
        {
            // Changes for ugids that are not stored are ignored.
            if (_members.ContainsKey(args.profileData.ugid))
            {
                // The old status is read before the entry is replaced so that transitions can be
                // detected.
                var previousStatus = _members[args.profileData.ugid].Status;
                
                _members[args.profileData.ugid] = args;

                switch (args.Status)
                {
                    case PlayerPartyMemberStatus.Member:
                    {
                        // Pending to Member is an accepted invite. The local player's own
                        // acceptance logs both events; for other players, GroupEstablished is
                        // logged once while IsValid is false and more than one member is active.
                        if (previousStatus == PlayerPartyMemberStatus.Pending) //ACCEPT
                        {
                            if (args.profileData.ugid == LoginManager.ugid)
                            {
                                GALogEvent("GroupMemberAdded", AnalyticsEventFlags.None);
                                GALogEvent("GroupEstablished", AnalyticsEventFlags.None);
                            }
                            else if (GetActiveMemberCount() > 1)
                            {
                                if (!IsValid)
                                {
                                    GALogEvent("GroupEstablished", AnalyticsEventFlags.None);
                                }
                                
                                IsValid = true;
                            }
                            
                            ChatManager.instance.LogPartyMessage($"{args.profileData.name} has joined the group");
                        }
                        break;
                    }

                    case PlayerPartyMemberStatus.Leader:
                    {
                        LeaderUgid = args.profileData.ugid;

                        // Announced only on a change into Leader. The old leader's demotion to
                        // Member is not announced, because its previous status was not Pending.
                        if (previousStatus != PlayerPartyMemberStatus.Leader)
                            ChatManager.instance.LogPartyMessage($"{args.profileData.name} is now the group leader");

                        break;
                    }
                }

                // Raised for every change of a stored member, including repeated statuses and
                // statuses other than Member and Leader.
                onMemberChanged?.Invoke(args);
            }
        }

        private void HandleFirebaseQueueRequested(object sender, Firebase.Database.ValueChangedEventArgs e)
        {
            // A null snapshot means the queue request was cleared, so any open suggestion prompt
            // is closed.
            if (e == null || e.Snapshot?.Value == null)
            {
                SyncContext.RunOnUnityThread(o =>
                {
                    if (GroupSuggestionPrompt.instance.isPushed)
                        GroupSuggestionPrompt.instance.Pop();
                }, null);
                
                return;
            }

            // Only the leader is shown requests. The first child's key is the requesting ugid and
            // its value the mode; requests from ugids not in _members are ignored.
            if (GetMemberStatus(LoginManager.ugid) == PlayerPartyMemberStatus.Leader)
                if (e.Snapshot.ChildrenCount > 0)
                    using (var enumerator = e.Snapshot.Children.GetEnumerator())
                        if (enumerator.MoveNext())
                        {
                            var ugid = System.Convert.ToInt32(enumerator.Current.Key);
                            var mode = enumerator.Current.Value as string;

                            if (_members.TryGetValue(ugid, out PartyManagerMemberArgs args))
                            {
                                SyncContext.RunOnUnityThread(o =>
                                {
                                    GroupSuggestionPrompt.instance.ShowRecieved(args.profileData, mode);
                                }, null);
                            }
                        }
        }

        private void HandleFirebaseQueueEventSet(object sender, Firebase.Database.ValueChangedEventArgs e)
        {
            var queueValue = e?.Snapshot?.Value as string;
            // Null or empty values are ignored, as are events while in an active match.
            if (string.IsNullOrEmpty(queueValue))
                return;

            if (GameStateManager.isInActiveMatch)
                return;

            // Only plain Members react; the leader who signalled and any Pending invitees do not.
            if (GetMemberStatus(LoginManager.ugid) != PlayerPartyMemberStatus.Member)
                return;

            SyncContext.RunOnUnityThread(o =>
                {
                    // Dispatches on the prefix character that SignalPartyQueueEvent wrote; any
                    // other character does nothing.
                    switch (queueValue[0])
                    {
                        case 'j':
                        case 'q':
                            ChatManager.instance.LogPartyMessage("Group queued for battle!");
                            PlayTerminal.instance.QueuePartyBattle(queueValue[0]);
                            break;

                        case 'r':
                            ChatManager.instance.LogPartyMessage("Group queued for race!");
                            PlayTerminal.instance.QueuePartyRace(queueValue[0]);
                            break;
                    }
                },
                null);
        }

        private void HandleFirebaseChatMessageAdded(object sender, Firebase.Database.ChildChangedEventArgs e)
        {
            FirebaseChatMessage fm;
            var msg = e.Snapshot.GetRawJsonValue();
            // A message that fails to parse is dropped silently. The database key becomes the
            // message id, the same key HandleFirebaseChatMessageRemoved reports on removal.
            try
            {
                fm = JsonUtility.FromJson<FirebaseChatMessage>(msg);
                fm.firebaseMessageId = e.Snapshot.Key;
            }
            catch
            {
                return;
            }
            
            SyncContext.RunOnUnityThread(o => HandleChatMessageAdded(fm), null);
        }

        private void HandleChatMessageAdded(FirebaseChatMessage fm)
        {
            onChatMessageAdded?.Invoke(fm);
            
            // timestampUtc is read as DateTime ticks in UTC, and a senderId of 0 sets the flag
            // argument that follows the two empty lists.
            var messageData = new ChatMessageData(Chat.Chat.chatIdParty, 
                fm.senderId,
                fm.firebaseMessageId,
                fm.text,
                new List<ChatMessageData.Reaction>(),
                new List<int>(),
                fm.senderId == 0,
                new System.DateTime(fm.timestampUtc, System.DateTimeKind.Utc),
                false);

            ChatManager.instance.InboundMessage(messageData);
        }

        private void HandleFirebaseChatMessageRemoved(object sender, Firebase.Database.ChildChangedEventArgs e)
        {
            SyncContext.RunOnUnityThread(o => HandleChatMessageRemoved(e.Snapshot.Key), null);
        }

        private void HandleChatMessageRemoved(string messageId)
        {
            onChatMessageRemoved?.Invoke(messageId);
        }

        private void HandleFirebaseMemberRemoved(object sender, Firebase.Database.ChildChangedEventArgs args)
        {
            // Key and value are read before switching threads. The value is the status the member
            // had when removed, which selects the Pending case below.
            var ugid = System.Convert.ToInt32(args.Snapshot.Key);
            var status = (PlayerPartyMemberStatus) System.Convert.ToInt32(args.Snapshot.Value);

            SyncContext.RunOnUnityThread(o =>
                {
                    ProfileData.Get(ugid, p =>
                    {
                        ChatManager.instance.LogPartyMessage($"{p.name} has left the group");
                        
                        HandleMemberRemoved(PartyManagerMemberArgs.Create(p, status));

                        // A profile that loaded late can land after the local player's removal tore the party down.
                        if (_party == null)
                            return;

                        var requestArgs = PartyManagerRequestArgs.Create(_party.id, p);
                        // A removed invitee with an outgoing entry counts as a declined invite;
                        // the plain removals after it then find nothing to remove.
                        if (_outgoingMemberRequests.ContainsKey(ugid))
                            HandleOutgoingRequestDeclined(requestArgs);

                        HandleOutgoingRequestRemoved(requestArgs);
                        HandleIncomingRequestRemoved(requestArgs);

                        // The local player's own removal tears the party down locally.
                        if (ugid == LoginManager.ugid)
                        {
                            HandlePartyDestroyed();
                        }
                        else if (LeaderUgid == LoginManager.ugid && status == PlayerPartyMemberStatus.Pending)
                        {
                            // When the leader sees a Pending invitee vanish and the remaining
                            // members fail the PartyHasCriticalMass rule, the whole party is
                            // deleted.
                            if (!PartyHasCriticalMass(ugid))
                                Destroy();
                        }
                    });
                },
                null);
        }

        private void HandleFirebaseRequestAdded(object sender, Firebase.Database.ChildChangedEventArgs e)
        {
            SyncContext.RunOnUnityThread(o =>
                {
                    // The mailbox key is the inviting party's id, and the value is the inviter's
                    // ugid.
                    var pid = System.Convert.ToInt64(e.Snapshot.Key);
                    var ugid = System.Convert.ToInt32(e.Snapshot.Value);

                    ProfileData.Get(ugid, p =>
                    {
                        var args = PartyManagerRequestArgs.Create(pid, p);

                        // One invite at a time: an invite to the current party is ignored, one to
                        // another party is declined, and any further invite while one is pending
                        // is declined too.
                        if (PartyExists)
                        {
                            if (args.pid == PartyId)
                                return;

                            DeclineRequest(args);
                        }
                        else if (_incomingMemberRequests.Count > 0)
                        {
                            DeclineRequest(args);
                        }
                        else
                        {
                            HandleIncomingRequestAdded(PartyManagerRequestArgs.Create(pid, p));
                        }
                    });
                },
                null);
        }

        private void HandleFirebaseRequestRemoved(object sender, Firebase.Database.ChildChangedEventArgs e)
        {
            var pid = System.Convert.ToInt64(e.Snapshot.Key);
            var ugid = System.Convert.ToInt32(e.Snapshot.Value);

            SyncContext.RunOnUnityThread(o =>
                {
                    // Removing an invite that was never stored, such as an auto-declined one,
                    // changes nothing.
                    ProfileData.Get(ugid, p => HandleIncomingRequestRemoved(PartyManagerRequestArgs.Create(pid, p)));
                },
                null);
        }

        private void HandlePartyDestroyed()
        {
            // Unsubscribing needs _party.id, so these calls must run before _party is cleared.
            BellaRenFirebase.UnsubscribeFromPartyEvents(_party.id, HandleFirebaseMemberAdded, HandleFirebaseMemberChanged, HandleFirebaseMemberRemoved);
            BellaRenFirebase.UnsubscribeFromPartyChat(_party.id, HandleFirebaseChatMessageAdded, HandleFirebaseChatMessageRemoved);
            BellaRenFirebase.UnsubscribeFromPartyQueue(_party.id, HandleFirebaseQueueEventSet, HandleFirebaseQueueRequested);
            
            ChatManager.instance.LogPartyMessage("The group was destroyed");

            Player localPlayer = PhotonNetwork.LocalPlayer;
            if (localPlayer != null)
                PhotonProps.SetPartyId(localPlayer, 0);

            // Incoming invites are kept; only members and outgoing requests are cleared.
            _members.Clear();
            _outgoingMemberRequests.Clear();

            _party = null;

            onPartyDestroyed?.Invoke();
        }
    }
}
