/*
 * A HUD widget that mirrors PartyManager state in a fixed pool of member slots, an add button and
 * an incoming-invite notification. Awake empties the slots and subscribes to PartyManager events,
 * and OnDestroy unsubscribes when the manager still exists. A join fills the slot already holding
 * that profile or else the first empty one. A removal or a disband returns slots to empty.
 * Incoming requests are queued in _pendingRequests, and _data.request is the one that
 * UE_ViewInvite opens. Visibility is set by RefreshForContext and then narrowed by Refresh while a
 * menu or the overmap is shown.
 */
using UnityEngine;

using UI.Systems.Social.Profile;

using static u.BellaRenFirebase;
using UI.Systems.Social;
using Testing.Pelvidex;

internal sealed class GroupWidget : HUDBehaviour<GroupWidget>
{

    [System.Serializable]
    private class Components
    {
        [SerializeField] internal GameObject container;
        [SerializeField] internal GameObject addContainer;
        [SerializeField] internal GameObject notificationContainer;
        [SerializeField] internal GroupMemberInspector groupMemberInspector;
        [SerializeField] internal GroupWidgetMember[] groupWidgetMembers;
    }
    [System.Serializable]
    private class Data
    {
        /// <summary>
        /// This is the invite the notification button opens, and it is null when none is stored.
        /// </summary>
        internal PartyManagerRequestArgs request;
    }

    [SerializeField] private Components _components;
    [SerializeField] private Data _data;

    /// <summary>
    /// Only RefreshForContext sets this, and Refresh does nothing while it is false.
    /// </summary>
    private bool _activeInContext;
    /// <summary>
    /// Incoming requests are kept in arrival order, so a replacement can be picked when the shown
    /// one is withdrawn.
    /// </summary>
    private readonly System.Collections.Generic.List<PartyManagerRequestArgs> _pendingRequests = new System.Collections.Generic.List<PartyManagerRequestArgs>();

    internal GroupMemberInspector groupMemberInspector { get { return _components.groupMemberInspector; } }

    protected override void Awake()
    {
        base.Awake();
        // Rebase runs before subscribing, so every slot starts empty and hidden and the inspector
        // starts closed.
        Rebase();
        PartyManager.instance.onIncomingRequestAdded += ShowInvite;
        PartyManager.instance.onIncomingRequestRemoved += RemoveInvite;
        PartyManager.instance.onOutgoingRequestAdded += OutgoingRequestAdded;
        PartyManager.instance.onOutgoingRequestDeclined += OutgoingRequestDeclined;
        PartyManager.instance.onMemberAdded += GroupMemberJoined;
        PartyManager.instance.onMemberChanged += GroupMemberChanged;
        PartyManager.instance.onMemberRemoved += GroupMemberRemoved;
        PartyManager.instance.onPartyCreated += Created;
        PartyManager.instance.onPartyDestroyed += Disbanded;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Unsubscribing is skipped when PartyManager.Exists is false at teardown.
        if (PartyManager.Exists)
        {
            PartyManager.instance.onIncomingRequestAdded -= ShowInvite;
            PartyManager.instance.onIncomingRequestRemoved -= RemoveInvite;
            PartyManager.instance.onOutgoingRequestAdded -= OutgoingRequestAdded;
            PartyManager.instance.onOutgoingRequestDeclined -= OutgoingRequestDeclined;
            PartyManager.instance.onMemberAdded -= GroupMemberJoined;
            PartyManager.instance.onMemberChanged -= GroupMemberChanged;
            PartyManager.instance.onMemberRemoved -= GroupMemberRemoved;
            PartyManager.instance.onPartyCreated -= Created;
            PartyManager.instance.onPartyDestroyed -= Disbanded;
        }
    }
    protected override GameObject container { get { return _components.container; } }

    internal override void RefreshForContext()
    {
        // The party UI belongs in pre-lobby, the personal space and the commons outpost, but not
        // while an outpost race or a backyard brawl session is running.
        bool hasPartyContext = NetworkManager.isPreLobby || NetworkManager.isPersonalDaldatec || GameStateManager.IsCommonsOutpost;
        bool isActualLobby = MiniGame.OutpostRace.SessionIsActive || BackyardBrawlMiniGame.SessionIsActive;

        _activeInContext = hasPartyContext && !isActualLobby;

        _components.container.SetActive(_activeInContext);
    }
    internal override void Refresh()
    {
        if (!_activeInContext) { return; }
        _components.container.SetActive(!SingleMonoBehaviour<GameStateManager>.instance.menuOn && !OvermapManager.IsOverMapVisible);
    }
    /// <summary>
    /// Empties the departed member's slot. The add button is shown only to the leader and is moved
    /// after the slots.
    /// </summary>
    internal void GroupMemberRemoved(PartyManagerMemberArgs args)
    {
        ProfileData profileData = args.profileData;

        GroupWidgetMember member = GetGroupMemberByProfileData(profileData);
        if (member != null)
        {
            member.Rebase();
        }
        _components.addContainer.SetActive(PartyManager.instance.GetMemberStatus(LoginManager.ugid) == u.BellaRenFirebase.PlayerPartyMemberStatus.Leader);
        _components.addContainer.transform.SetAsLastSibling();
    }

    /// <summary>
    /// An existing slot for the profile, such as a pending invitee who has now joined, is reused.
    /// Otherwise the first empty slot is used. If no slot is free, the join is not drawn.
    /// </summary>
    internal void GroupMemberJoined(PartyManagerMemberArgs args)
    {
        ProfileData profileData = args.profileData;
        GroupWidgetMember member = GetGroupMemberByProfileData(profileData);
        if (member != null)
        {
            member.Populate(profileData, args.Status);
        }
        else
        {
            member = GetEmptyGroupMember();
            if (member != null)
            {
                member.Populate(profileData, args.Status);
            }
        }

        _components.addContainer.transform.SetAsLastSibling();
        // The add button stays after the slots and is shown only to a leader whose party still has
        // room.
        _components.addContainer.SetActive(PartyManager.instance.GetMemberStatus(LoginManager.ugid) == u.BellaRenFirebase.PlayerPartyMemberStatus.Leader && !IsGroupFull());

    }
    internal void GroupMemberChanged(PartyManagerMemberArgs args)
    {
        ProfileData profileData = args.profileData;
        GroupWidgetMember member = GetGroupMemberByProfileData(profileData);
        if (member != null)
        {
            member.Refresh(profileData, args.Status);
            // The inspector is closed because its buttons were chosen from the previous status.
            _components.groupMemberInspector.Hide();
        }
    }
    /// <summary>
    /// On creation, chat switches to the party chat. Disbanded switches back to general chat and
    /// empties the slots.
    /// </summary>
    private void Created(PlayerParty party)
    {
        SingleWindow<UI.Systems.Social.Chat.ChatManager>.instance.SelectChat(UI.Systems.Social.Chat.Chat.chatIdParty); // the party chat
        SingleWindow<UI.Systems.Social.Chat.ChatManager>.instance.contextualChatWidget.Refresh();
    }

    internal void Disbanded()
    {
        SingleWindow<UI.Systems.Social.Chat.ChatManager>.instance.SelectChat(SingleWindow<UI.Systems.Social.Chat.ChatManager>.instance.GetGeneralChat().chatId);
        SingleWindow<UI.Systems.Social.Chat.ChatManager>.instance.contextualChatWidget.Refresh();
        Rebase();
    }
    /// <summary>
    /// Resets to no party: all slots empty, inspector closed, add button shown, notification
    /// hidden.
    /// </summary>
    internal void Rebase()
    {
        foreach (GroupWidgetMember member in _components.groupWidgetMembers)
        {
            member.Rebase();
        }
        _components.groupMemberInspector.Hide();
        _components.addContainer.SetActive(true);
        _components.notificationContainer.SetActive(false);
    }
    /// <summary>
    /// Every request is queued. While already in a party, the request is stored silently and the
    /// shown request and buttons stay as they are.
    /// </summary>
    internal void ShowInvite(PartyManagerRequestArgs args)
    {
        _pendingRequests.Add(args);
        if (PartyManager.instance.PartyExists) { return; }
        _data.request = args;

        _components.addContainer.SetActive(false);
        _components.notificationContainer.SetActive(true);
    }
    internal void RemoveInvite(PartyManagerRequestArgs args)
    {
        // Matching is by ugid, so several requests from the same player are removed together.
        _pendingRequests.RemoveAll(r => object.Equals(r.profileData.ugid, args.profileData.ugid));
        // When PartyManager reports no incoming requests, the local queue is cleared outright.
        if (PartyManager.instance.IncomingRequestCount == 0)
        {
            _data.request = null;
            _pendingRequests.Clear();
        }
        else if (_data.request != null && object.Equals(_data.request.profileData.ugid, args.profileData.ugid))
        {
            // The withdrawn shown request is replaced by the newest remaining one. Example: the
            // queue holds A, B, C with C shown. Removing C leaves A and B, and B is shown.
            _data.request = _pendingRequests.Count > 0 ? _pendingRequests[_pendingRequests.Count - 1] : null;
        }

        // The add button is shown only outside a party with no invites. The notification is shown
        // while any incoming request remains.
        _components.addContainer.SetActive(!PartyManager.instance.PartyExists && PartyManager.instance.IncomingRequestCount == 0);
        _components.notificationContainer.SetActive(PartyManager.instance.IncomingRequestCount > 0);
    }
    /// <summary>
    /// Closes the invite window once the party becomes full.
    /// </summary>
    internal void OutgoingRequestAdded(PartyManagerRequestArgs args)
    {
        if (PartyManager.instance.IsFull && SingleWindow<GroupInviteView>.instance != null && SingleWindow<GroupInviteView>.instance.isPushed)
        {
            SingleWindow<GroupInviteView>.instance.Pop();
        }
    }
    private void OutgoingRequestDeclined(PartyManagerRequestArgs args)
    {
        if (PartyManager.instance.PartyExists)
        {
            SingleWindow<SocialManager>.instance.ShowNotification(args.profileData.name + " declined your group invitation");
        }
    }
    internal void ClearInvite(bool joined)
    {
        _components.addContainer.SetActive(!joined);
        _components.notificationContainer.SetActive(false);
    }
    internal bool Contains(ProfileData profileData)
    {
        return PartyManager.instance.HasMember(profileData.ugid);
    }
    internal GroupWidgetMember GetGroupMemberByProfileData(ProfileData profileData)
    {
        foreach (GroupWidgetMember member in _components.groupWidgetMembers)
        {
            if (member.profileData == profileData)
            {
                return member;
            }
        }
        return null;
    }

    /// <summary>
    /// A slot counts as empty when profileData is null, which is what Rebase sets.
    /// </summary>
    internal GroupWidgetMember GetEmptyGroupMember()
    {
        foreach (GroupWidgetMember member in _components.groupWidgetMembers)
        {
            if (member.profileData == null)
            {
                return member;
            }
        }
        return null;
    }

    internal bool IsGroupFull()
    {
        return PartyManager.instance.IsFull;
    }

    internal bool IsGroupEmpty()
    {
        return PartyManager.instance._members.Count == 0;
    }

    /// <summary>
    /// Logs an event, opens the invite window and closes the inspector.
    /// </summary>
    public void UE_AddMember()
    {
        UGen.GALogEvent("GroupButton");
        SingleWindow<GroupInviteView>.instance.Show();
        groupMemberInspector.Hide();
    }

    /// <summary>
    /// Opens the invite prompt for _data.request, which is null when no invite is stored.
    /// </summary>
    public void UE_ViewInvite()
    {
        SingleWindow<GroupInvitePrompt>.instance.ShowLeaderInvite(_data.request);
    }
}
