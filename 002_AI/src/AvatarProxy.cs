/*
 * Represents another player that can be grabbed or triggered like a hand-interactable object, with
 * its appearance rebuilt on request. Grabbing opens that player's profile, and triggering offers
 * to join them in a mode chosen from info.startMode. UpdateAvatar hides the renderers, lets
 * PlayerAvatar apply the parts, bakes them into one atlased mesh, and then shows them again.
 */
using System;
using u;
using UI.Systems.Social.Profile;
using UnityEngine;

public class AvatarProxy : MonoBehaviour, IHandInteractable
{
    internal StartMode startMode => info.startMode;
    bool isPreLobby       => info.startMode == StartMode.preLobby;
    bool isPersonalDaldatec  => info.startMode == StartMode.personalDaldatec;

    [HideInInspector] public HealthbarBillboard Healthbar;

    [NonSerialized] public								BellaRenFirebase.PlayerInfo info;
    [NonSerialized] public								int                     ugid;
    PlayerAvatar										playerAvatar;

    /// <summary>
    /// Interaction is allowed only with no weapon and nothing held.
    /// </summary>
    public bool CanInteract(bool hasWeapon, IHandInteractable currentlyHolding){
        return !hasWeapon && currentlyHolding == null;
    }

    public void Dropped(bool thrown){

    }

    /// <summary>
    /// Opens the profile and returns null, so nothing ends up held.
    /// </summary>
    public GameObject Grabbed(){
        ShowProfile();
        return null;
    }

    public void Droped(bool isThrow){

    }

    void Awake(){
        playerAvatar = GetComponent<PlayerAvatar>();
        Healthbar = UIManager.CreateHealthbar(transform);
    }

    public void Triggered(){
        BellaRenAnalytics.Dispatch(BellaRenAnalytics.Trigger.PlayerClicksAnotherPlayer, name);
    
        // Arena modes offer quick-play matchmaking ('q'), a personal home base joins this player's
        // ugid, and race modes use 'r'. Any other mode only shows a notification.
        switch (info.startMode){
            case (StartMode.arena1):
            case (StartMode.arena_18):
            case (StartMode.arena_22):
                var modeText = info.startMode == StartMode.playground ? "Would you like to join in the Playground?" : "Would you like to join in Quick Play?";
                SingleModalContent<DialogBox>.instance.Open(modeText, () => NetworkManager.StartMatchmaking('q', true), "Yes", null, "");
                break;

            case (StartMode.personalDaldatec):
                var pqText = "Would you like to join " + info.name + " in their Home Base?";
                SingleModalContent<DialogBox>.instance.Open(pqText, 
                    () => SaveLoadManager.JoinPersonalDaldatec(ugid), 
                    "Yes", null, "");
                break;

            case (StartMode.race):
            case (StartMode.race_18):
                var raceText = "Would you like to join in Race?";
                SingleModalContent<DialogBox>.instance.Open(raceText, () => NetworkManager.StartMatchmaking('r', true), "Yes", null, "");
                break;

            default:
                SingleModalContent<DialogBox>.instance.OpenNotification(info.name + " can not be joined right now.");
                break;
        }
    }

    public void UpdateAvatar(int ugid, byte[] appearance){
        this.ugid = ugid;
        StartCoroutine(UpdateAvatarParts(ugid, appearance));
    }

    public void SetAvatarVisibility(bool meshesVisible){
        // Includes inactive children. Parts deactivated by the atlas bake stay hidden even when
        // their renderers are re-enabled.
        foreach (var smr in GetComponentsInChildren<SkinnedMeshRenderer>(true)){
            smr.enabled = meshesVisible;
        }
    }

    System.Collections.IEnumerator UpdateAvatarParts(int ugid, byte[] appearance)
    {
        SetAvatarVisibility(false);

        // forceUpdate is false, so PlayerAvatar returns a null routine while this object is
        // inactive.
        yield return playerAvatar.UpdateAvatar(ugid, appearance, null, false).Wait();

        var atlasTex = GetComponentInChildren<AtlasAvatarTextures>();

        // Check if playerAvatar is null, because the corotine can run after the object is destroyed
        if (playerAvatar != null)
        {
            // The team color comes from the torso in the appearance PlayerAvatar just applied.
            // Renderers are shown again only after the bake, and stay hidden if playerAvatar is
            // gone.
            yield return StartCoroutine(atlasTex.AtlasSkinMeshTextures(AvatarOutfitData.GetTorsoTeamColor(playerAvatar.appearance), playerAvatar));
            SetAvatarVisibility(true);
        }
    }

    internal ProfileData GetProfileData() => ProfileData.Get(ugid, info.name);

    internal void ShowProfile()
    {
        if (!SingleWindow<PeerProfileView>.instance) return;

        UGen.GALogEvent("OthersTap", AnalyticsEventFlags.None);
        SingleWindow<PeerProfileView>.instance.Show(GetProfileData());
    }
}
