/*
 * Opens the window for another player's profile and fills it from the given data.
 */
using UI.Systems.Social.Profile;
using UnityEngine;

internal sealed class PeerProfileView : SingleWindow<PeerProfileView>
{
    [SerializeField] internal ProfileView profileView;

    internal void Show(ProfileData profileData)
    {
        Push();
        profileView.Populate(profileData);
    }
}
