/*
 * Party popup with two modes in one window. ShowLeaderInvite stores the request, shows the
 * sender's name and portrait, and pushes the window. ShowJoinDeclined shows a notice that someone
 * declined. Accept and Decline pop the window, clear the group widget's invite and pass the stored
 * request to PartyManager, so they depend on ShowLeaderInvite having run; Okay only closes.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UI.Systems.Social;
using UI.Systems.Social.Profile;

internal sealed class GroupInvitePrompt : SingleWindow<GroupInvitePrompt> {
    #region Classes

    [System.Serializable]
    private class Components {
        [SerializeField] internal GameObject         leaderInviteContainer;
        [SerializeField] internal Image              leaderProfileImage;
        [SerializeField] internal TextMeshProUGUI    leaderInviteLabel;
        [SerializeField] internal GameObject         joinDeclinedContainer;
        [SerializeField] internal TextMeshProUGUI    joinDeclinedLabel;
    }

    #endregion

    [SerializeField] private Components _components;

    /// <summary>
    /// Set only by ShowLeaderInvite; ShowJoinDeclined leaves it unchanged, so Accept and Decline
    /// act on the most recent invite.
    /// </summary>
    private PartyManagerRequestArgs _inviteRequest;

    internal void ShowLeaderInvite(PartyManagerRequestArgs request) {
        _inviteRequest = request;
        _components.leaderInviteContainer.SetActive(true);
        _components.joinDeclinedContainer.SetActive(false);
        _components.leaderInviteLabel.text = request.profileData.name + " invited you to join a group!";
        // The portrait is looked up by the profile's ugid, and AvatarPortraitCache applies it to
        // the image.
        AvatarPortraitCache.Get(request.profileData.ugid, _components.leaderProfileImage);
        Push(false);
    }

    internal void ShowJoinDeclined(ProfileData profileData) {
        _components.leaderInviteContainer.SetActive(false);
        _components.joinDeclinedContainer.SetActive(true);
        _components.joinDeclinedLabel.text = profileData.name + " has declined to join your group";
        Push(false);
    }

    #region Interactions

    public void UE_Accept() {
        Pop();
        GroupWidget.instance.ClearInvite(true);
        PartyManager.instance.AcceptRequest(_inviteRequest);
    }

    public void UE_Decline() {
        Pop();
        GroupWidget.instance.ClearInvite(false);
        PartyManager.instance.DeclineRequest(_inviteRequest);
    }

    public void UE_Okay() {
        Pop();
    }

    #endregion
}
