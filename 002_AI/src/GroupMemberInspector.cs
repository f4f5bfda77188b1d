/*
 * Shows a popup of party actions for one member slot and keeps it lined up horizontally under that
 * slot. Inspect works as a toggle. Inspecting the same slot again hides the popup. Inspecting
 * another slot opens or slides the popup, moves the selection highlight, and calls Populate to
 * choose the visible buttons. Those buttons depend on whether the slot is the local player,
 * whether the local player leads the party, and whether the slot is a pending invitee. Each frame,
 * Update advances the slide and hides the popup when a click or touch lands outside both the
 * member row and the popup. The UE_ handlers act on the stored profile through PartyManager or
 * other windows and then hide the popup.
 */
using UnityEngine;
using TMPro;

using UI.Systems.Social.Profile;
using UI.Systems.Social;

internal sealed class GroupMemberInspector : MonoBehaviour
{

    [System.Serializable]
    private class Components
    {
        [SerializeField] internal RectTransform container;
        [SerializeField] internal RectTransform inlet;
        [SerializeField] internal RectTransform memberContainer;
        [SerializeField] internal GameObject nameContainer;
        [SerializeField] internal TextMeshProUGUI nameLabel;
        [Space(15)]
        [SerializeField] internal GameObject leaveGroupButton;
        [SerializeField] internal GameObject disbandGroupButton;
        [SerializeField] internal GameObject teleportToButton;
        [SerializeField] internal GameObject kickFromGroupButton;
        [SerializeField] internal GameObject promoteToLeaderButton;
        [SerializeField] internal GameObject cancelInvitation;
        [SerializeField] internal GameObject moreButton;
        /// <summary>
        /// Not serialized. This is the slot currently inspected, and it is null while the popup is
        /// hidden, so Inspect and Hide use it to know what to unhighlight.
        /// </summary>
        internal GroupWidgetMember groupWidgetMember;
    }
    [System.Serializable]
    private class Data
    {
        /// <summary>
        /// This is a lower bound on the container's anchored x, which keeps the popup from sliding
        /// past the row's start. movementRate is the slide speed in world units per second.
        /// </summary>
        [SerializeField] internal float minXposition;
        /// <summary>
        /// This is the world-space x the inlet slides toward while animating is true.
        /// </summary>
        internal float movementTarget;
        [SerializeField] internal float movementRate;
        internal bool animating;
        internal ProfileData profileData;
    }

    [SerializeField] private Components _components;
    [SerializeField] private Data _data;

    /// <summary>
    /// This runs every frame even while the popup is hidden. A stray click then calls Hide again,
    /// which only deactivates the popup and finds no slot to clear.
    /// </summary>
    private void Update()
    {
        UpdateMovement();
        UpdateDismissalBounds();
    }
    
    internal void Inspect(GroupWidgetMember groupWidgetMember, ProfileData profileData)
    {
        // The same slot tapped twice closes the popup and drops the selection.
        if (groupWidgetMember == _components.groupWidgetMember)
        {
            Hide();
            return;
        }

        // A closed popup snaps straight to the slot. An open one slides there from its current
        // spot.
        if (!_components.container.gameObject.activeSelf)
        {
            _components.container.gameObject.SetActive(true);
            MoveImmidiate(groupWidgetMember.transform.position.x);
        }
        else
        {
            MoveAnimated(groupWidgetMember.transform.position.x);
            if(_components.groupWidgetMember != null && groupWidgetMember != _components.groupWidgetMember)
            {
                _components.groupWidgetMember.Unselected();
            }
        }
        if(groupWidgetMember != _components.groupWidgetMember)
        {
            groupWidgetMember.Selected();
        }
        // This must be set before Populate, because Populate reads isPending from this slot in the
        // leader branch.
        _components.groupWidgetMember = groupWidgetMember;
        Populate(profileData);
        _components.nameLabel.text = profileData.name;
    }
    /// <summary>
    /// Populate starts with every button off and then enables a subset. On the local player's own
    /// slot it shows leave, plus disband if the player leads. A leader viewing a pending invitee
    /// sees only cancel invitation. A leader viewing a member sees promote, kick, teleport and
    /// more. Anyone else viewing another player sees teleport and more.
    /// </summary>
    public void Populate(ProfileData profileData)
    {
        _data.profileData = profileData;

        SetAllActive(false);

        // The name row is hidden on the player's own slot.
        _components.nameContainer.SetActive(profileData.ugid != LoginManager.ugid);

        bool isLeader = PartyManager.instance.GetMemberStatus(LoginManager.ugid) == u.BellaRenFirebase.PlayerPartyMemberStatus.Leader;

        if (profileData.ugid == LoginManager.ugid)
        {
            _components.leaveGroupButton.SetActive(true);
            _components.disbandGroupButton.SetActive(isLeader);
            return;
        }

        if (isLeader)
        {
            if (_components.groupWidgetMember.isPending)
            {
                SetAllActive(false);
                _components.cancelInvitation.SetActive(true);
                return;
            }

            // Enabling all the buttons and then switching off three leaves exactly promote, kick,
            // teleport and more.
            SetAllActive(true);
            _components.cancelInvitation.SetActive(false);
            _components.disbandGroupButton.SetActive(false);
            _components.leaveGroupButton.SetActive(false);
        }
        else
        {
            _components.teleportToButton.SetActive(true);
            _components.moreButton.SetActive(true);
        }

    }
    /// <summary>
    /// Both the container and its pointer inlet are placed at the world x. Only the container is
    /// clamped, so the inlet still points at the slot when the panel is pinned. Example: with
    /// minXposition 100, if the target gives an anchored x of 60, the panel sits at 100 while the
    /// inlet stays at the target.
    /// </summary>
    private void MoveImmidiate(float target)
    {
        Vector3 position = _components.container.position;
        position.x = target;
        _components.container.position = position;
        if (_components.container.anchoredPosition.x < _data.minXposition)
        {
            position = _components.container.anchoredPosition;
            position.x = _data.minXposition;
            _components.container.anchoredPosition = position;
        }
        position = _components.inlet.position;
        position.x = target;
        _components.inlet.position = position;
    }
    /// <summary>
    /// This only records the target. UpdateMovement does the motion on later frames.
    /// </summary>
    private void MoveAnimated(float target)
    {
        _data.animating = true;
        _data.movementTarget = target;
    }
    private void UpdateMovement()
    {
        if (!_data.animating)
        {
            return;
        }
        // The step is movementRate × deltaTime. For example, 1000 × 0.016 gives 16 units per
        // frame. Progress is measured from the inlet, because the container's x may be held by the
        // clamp.
        float rate = _data.movementRate * Time.deltaTime;
        float targetPosition = Mathf.MoveTowards(_components.inlet.position.x, _data.movementTarget, rate);
        MoveImmidiate(targetPosition);
        // MoveTowards returns the target itself on the final step, so the animation ends once the
        // inlet's x equals the target.
        _data.animating = !_components.inlet.position.x.Equals(_data.movementTarget);
    }
    /// <summary>
    /// Hide forgets the slot so that the next Inspect of any slot opens the popup fresh.
    /// _data.profileData is kept.
    /// </summary>
    internal void Hide()
    {
        _components.container.gameObject.SetActive(false);

        if(_components.groupWidgetMember != null)
        {
            _components.groupWidgetMember.Unselected();
            _components.groupWidgetMember = null;
        }

    }
    private void Show()
    {
        _components.container.gameObject.SetActive(true);
    }
    /// <summary>
    /// The popup closes only when pointer input is outside both the member row and the popup. With
    /// no input, both checks pass.
    /// </summary>
    private void UpdateDismissalBounds()
    {
        bool memberTouch = CheckContainsTouch(_components.memberContainer);
        bool inspectorTouch = CheckContainsTouch(_components.container);

        if (!(memberTouch || inspectorTouch))
        {
            Hide();
        }
    }
    /// <summary>
    /// This returns false when a held left mouse button, or any single active touch, lies outside
    /// the rect. It returns true when there is no input at all.
    /// </summary>
    private bool CheckContainsTouch(RectTransform rectTransform)
    {
        if (Input.GetMouseButton(0) && !RectTransformUtility.RectangleContainsScreenPoint(rectTransform, Input.mousePosition, CameraManager.uiCamera))
        {
            return false;
        }
        if (Input.touchCount > 0)
        {
            foreach(Touch touch in Input.touches)
            {
                if (!RectTransformUtility.RectangleContainsScreenPoint(rectTransform, touch.position, CameraManager.uiCamera))
                {
                    return false;
                }
            }
        }
        return true;
    }
    private void SetAllActive(bool value)
    {
        _components.promoteToLeaderButton.SetActive(value);
        _components.kickFromGroupButton.SetActive(value);
        _components.disbandGroupButton.SetActive(value);
        _components.leaveGroupButton.SetActive(value);
        _components.teleportToButton.SetActive(value);
        _components.cancelInvitation.SetActive(value);
        _components.moreButton.SetActive(value);

    }

    public void UE_LeaveGroup()
    {
        PartyManager.instance.Leave();
        Hide();
    }
    public void UE_DisbandGroup()
    {
        PartyManager.instance.Disband();
        Hide();
    }
    /// <summary>
    /// Logs an analytics event and then joins the inspected member's instance.
    /// </summary>
    public void UE_TeleportTo()
    {
        UGen.GALogEvent("TeleportToTeammate");
        GroupManager<PartyManagerRequestArgs, PartyManagerMemberArgs>.JoinInstance(_data.profileData);
        Hide();
    }
    /// <summary>
    /// Kick can hide first because Hide leaves _data.profileData in place for the ugid.
    /// </summary>
    public void UE_KickFromGroup()
    {
        Hide();
        PartyManager.instance.KickMember(_data.profileData.ugid);
    }
    public void UE_PromoteToLeader()
    {
        PartyManager.instance.PromoteToLeader(_data.profileData.ugid);
        Hide();
    }
    public void UE_More()
    {
        Hide();
        SingleWindow<PeerProfileView>.instance.Show(_data.profileData);
    }
    /// <summary>
    /// The request is cancelled only while a party exists. It is rebuilt from the current party id
    /// and the inspected profile.
    /// </summary>
    public void UE_CancelInvintation()
    {
        Hide();
        if (PartyManager.instance.PartyExists)
        {
            PartyManager.instance.CancelRequest(PartyManagerRequestArgs.Create(PartyManager.instance.PartyId, _data.profileData));
        }
    }
}
