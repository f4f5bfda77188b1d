/*
 * One avatar slot in the party row. Populate fills it from a profile and status, shows it and
 * orders it: the local player first, the leader second, others last. Refresh updates only the
 * pending mark and the crown. Rebase hides and empties the slot. The inspector drives the
 * selection look through the onSelected and onUnselected events, and tapping the slot calls
 * UE_Inspect.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UI.Systems.Social.Profile;

using static u.BellaRenFirebase;

internal sealed class GroupWidgetMember : MonoBehaviour
{

    [System.Serializable]
    private class Components
    {
        [SerializeField] internal Image avatarImage;
        [SerializeField] internal GameObject crown;
        [SerializeField] internal GameObject friendBorder;
        [SerializeField] internal GameObject personalBorder;
        [SerializeField] internal GameObject pendingContainer;
    }
    [System.Serializable]
    private class Data
    {
        /// <summary>
        /// Null means the slot is free. GroupWidget finds empty slots this way.
        /// </summary>
        internal ProfileData profileData;
        internal bool isPending;
    }

    [System.Serializable]
    private class Events
    {
        [SerializeField] internal UnityEvent onSelected;
        [SerializeField] internal UnityEvent onUnselected;
        [SerializeField] internal UnityEvent onRebase;
    }

    [SerializeField] private Components _components;
    [SerializeField] private Data _data;
    [SerializeField] private Events _events;

    internal bool isPending { get { return _data.isPending; } }
    internal ProfileData profileData { get { return _data.profileData; } }

    internal void Populate(ProfileData profileData, PlayerPartyMemberStatus status)
    {
        _data.profileData = profileData;
        // The inspector reads this flag to offer only cancel invitation.
        _data.isPending = status == PlayerPartyMemberStatus.Pending;

        _components.pendingContainer.SetActive(_data.isPending);
        _components.crown.SetActive(status == PlayerPartyMemberStatus.Leader);

        gameObject.SetActive(true);
        bool isLocalPlayer = profileData.ugid == LoginManager.ugid;

        AvatarPortraitCache.Get(profileData.ugid, _components.avatarImage);
        _components.friendBorder.SetActive(!isLocalPlayer);
        _components.personalBorder.SetActive(isLocalPlayer);
        if (isLocalPlayer) { transform.SetAsFirstSibling(); return; }
        // The leader goes to index 1, behind the local player. If the local player is the leader,
        // the first-sibling branch above applies instead.
        if (status == PlayerPartyMemberStatus.Leader) { transform.SetSiblingIndex(1); return; }
        transform.SetAsLastSibling();
    }

    /// <summary>
    /// Leaves the portrait, borders and sibling order unchanged.
    /// </summary>
    internal void Refresh(ProfileData profileData, PlayerPartyMemberStatus status)
    {
        _data.profileData = profileData;
        _data.isPending = status == PlayerPartyMemberStatus.Pending;
        _components.pendingContainer.SetActive(_data.isPending);
        _components.crown.SetActive(status == PlayerPartyMemberStatus.Leader);
    }

    /// <summary>
    /// The slot is moved last before hiding, so empty slots gather at the end. Clearing profileData
    /// marks it free.
    /// </summary>
    internal void Rebase()
    {
        transform.SetAsLastSibling();
        gameObject.SetActive(false);
        _data.profileData = null;
        _events.onRebase.Invoke();
    }

    internal void Selected()
    {
        _events.onSelected.Invoke();
    }
    internal void Unselected()
    {
        _events.onUnselected.Invoke();
    }

    /// <summary>
    /// Tapping an already inspected slot closes the inspector.
    /// </summary>
    public void UE_Inspect()
    {
        GroupWidget.instance.groupMemberInspector.Inspect(this, _data.profileData);
    }
}
