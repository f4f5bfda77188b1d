/*
 * Portal voxel that sends the player to another lobby when grabbed in destruction mode, if the
 * outpost that lobby maps to is unlocked by player level or match count. Every enabled portal sits
 * in the static instances array. When the mode changes, its position in that array picks its lobby
 * id, and its text labels show the matching commons instance name. A child object shown while the
 * portal is locked is toggled on mode change and at the end of the frame after enabling;
 * RefreshAllLockStatus refreshes every portal at once. Grabbing a locked portal opens a window
 * stating the requirement.
 */
using System.Collections;
using EvviNex;
using UnityEngine;

public class OutpostPortalBlock : VoxelData {
    [SerializeField] TMPro.TextMeshPro[] outpostPortalTexts;
    [SerializeField] private Transform unlockedParentTransform;

    /// <summary>
    /// Enabled portals in enable order: added in OnEnable, removed in OnDisable.
    /// </summary>
    internal static OutpostPortalBlock[] instances = new OutpostPortalBlock[0];

    bool IsUnlocked => GetIsUnlocked();

    /// <summary>
    /// Returns true when no player is logged in, and for outpost types not listed, such as Selfie.
    /// </summary>
    bool GetIsUnlocked(bool forceSelfie = false) {
        if (LoginManager.player != null)
            switch (NetworkManager.CommonsInstanceToOutpost(lobbyId)) {
                case OvermapOutpostType.None: return true;
                // Level must exceed the threshold. For example, PVP_1 opens from level 6, matching
                // the "REACH LEVEL 6" message.
                case OvermapOutpostType.PVP_1: return ProgressionDataManager.PlayerLevel > 5;
                case OvermapOutpostType.Commons: return LoginManager.player.matches > 0;
                case OvermapOutpostType.Discovery: return ProgressionDataManager.PlayerLevel > 6;
                case OvermapOutpostType.Movement: return ProgressionDataManager.PlayerLevel > 2;
                case OvermapOutpostType.Build: return ProgressionDataManager.PlayerLevel > 7;
                case OvermapOutpostType.Toybox: return true;
            }

        return true;
    }

    public override bool CanInteract(bool hasWeapon, IHandInteractable currentlyHolding) => true;

    /// <summary>
    /// When unlocked, the portal triggers travel and returns null, so nothing is held. When locked,
    /// it shows the requirement; locked types with no case here, such as Commons, show nothing.
    /// </summary>
    public override GameObject Grabbed() {
        if (IsUnlocked) {
            Triggered();
            return null;
        }

        switch (NetworkManager.CommonsInstanceToOutpost(lobbyId)) {
            case OvermapOutpostType.None:
            case OvermapOutpostType.PVP_1:
                SingleWindow<OutpostPortalLocked>.instance.Show("BACKYARD BRAWL", "REACH LEVEL 6");
                return null;
            case OvermapOutpostType.Discovery:
                SingleWindow<OutpostPortalLocked>.instance.Show("FINDERS FALLS", "REACH LEVEL 7");
                return null;
            
            case OvermapOutpostType.Movement:
                SingleWindow<OutpostPortalLocked>.instance.Show("GIZMO SPEEDWAY", "REACH LEVEL 3");
                return null;
            
            case OvermapOutpostType.Build:
                SingleWindow<OutpostPortalLocked>.instance.Show("BLOCK PARTY", "REACH LEVEL 8");
                return null;
            
            case OvermapOutpostType.Selfie:
                // Besides the message, this passes a callback that pushes the selfie camera
                // window.
                SingleWindow<OutpostPortalLocked>.instance.Show("VANITY SQUARE", "TAKE A SELFIE", () => { SingleWindow<SelfieCameraController>.instance.Push(false); });

                return null;
        }

        return null;
    }


    public void Triggered() {
        OnEnterOutpostPortal();
    }
    

    int GetIdInMap() => UGen.FindIndexObject(instances, this);
    int GetDelta() => GetIdInMap() == 0 ? UGen.lobbyCount - 1 : 1;

    /// <summary>
    /// Stays 1 until ModeChanged assigns a lobby from the portal's index.
    /// </summary>
    int lobbyId = 1;

    public override void ModeChanged(GameState priorState) {
        base.ModeChanged(priorState);

        // Runs in destruction mode, or in construction mode inside the build outpost.
        if(GameStateManager.isStateDestruction ||
            GameStateManager.IsBuildOutpost && GameStateManager.isStateConstruction) {

            if (unlockedParentTransform != null && unlockedParentTransform.gameObject != null)
                unlockedParentTransform?.gameObject?.SetActive(!IsUnlocked);
            
            var index = GetIdInMap();
            var newCommons = 0;
            // In the commons, index 0 keeps lobby 0 and an index n of 1 or more maps to n + 1, so
            // indices 0, 1 and 2 give lobbies 0, 2 and 3. Outside the commons, every portal
            // targets lobby 1.
            if (NetworkManager.currentOutpostType == OvermapOutpostType.Commons) {
            newCommons = index;    
            if (newCommons>=1) //no index 1 commons because of photon bug
                    newCommons = newCommons+1;
            }else {
                    newCommons = 1;
            }

            lobbyId = newCommons;
            
            // Labels show the commons instance name stored at the chosen lobby index.
            outpostPortalTexts?.ForEach(text => text?.SetText(u.BellaRenChat.commonsInstanceNames[newCommons]));
        }
    }

    void OnDisable() {
        UGen.RemoveObject(ref instances, this);
    }

    protected void OnEnable() {
        // The first lock check runs at the end of the frame through a coroutine, after the portal
        // is added to instances.
        EvviNex.TRoutines.TRoutine.Start(this, DelayChackLockStatus(), true);
        UGen.Add(ref instances, this);
    }

    /// <summary>
    /// Hides every mesh renderer and text in children, including inactive ones, and disables this
    /// object's collider.
    /// </summary>
    void DisableAllComponents() {
        var rendererList = GetComponentsInChildren<MeshRenderer>(true);
        if (rendererList.IsGreaterThanZero()) {
            rendererList.ForEach(r => r.enabled = false);
        }
        var textList = GetComponentsInChildren<TMPro.TextMeshPro>(true);
        if (textList.IsGreaterThanZero()) {
            textList.ForEach(t => t.enabled = false);
        }
        var collider = GetComponent<Collider>();
        if (collider != null)
            collider.enabled = false;
    }

    private IEnumerator DelayChackLockStatus() {
        yield return new WaitForEndOfFrame();
        RefreshLockStatus();
    }

    internal void RefreshLockStatus(bool forceSelfie = false) {
        // With forceSelfie set, a portal leading to the Selfie outpost keeps its locked object
        // shown even though it counts as unlocked.
        var staySelfieLocked = NetworkManager.CommonsInstanceToOutpost(lobbyId) == OvermapOutpostType.Selfie;
        if (unlockedParentTransform != null) {
            unlockedParentTransform?.gameObject?.SetActive(!IsUnlocked || (staySelfieLocked && forceSelfie));
        }
    }

    void OnEnterOutpostPortal() {
        // Travel needs destruction mode and an unlocked portal, even when this method is called
        // through Triggered.
        if(!GameStateManager.isStateDestruction || !IsUnlocked) return;

        LogTravelingAnalytics();

        NetworkManager.SetLobbyId(lobbyId, true, true);
        BellaRenAnalytics.SendCohortEvent("ActivityInCommons", true);
    }

    void LogTravelingAnalytics() {
        // we are outside the portal now,
        var out_ = NetworkManager.CommonsInstanceToOutpost(lobbyId);
        var analyticsName = "PortalCommons2Unknown";

        // Portals from the commons are named by destination. A portal into the commons is named by
        // the current outpost. Unmatched cases keep PortalCommons2Unknown.
        switch (out_) {
            case OvermapOutpostType.PVP_1:
                analyticsName = "PortalCommons2Backyard";
                break;
            case OvermapOutpostType.Discovery:
                analyticsName = "PortalCommons2Finders";
                break;
            case OvermapOutpostType.Movement:
                analyticsName = "PortalCommons2Speedway";
                break;
            case OvermapOutpostType.Toybox:
                analyticsName = "PortalCommons2ToyBox";
                break;
            case OvermapOutpostType.Commons:
                // here we are inside a portal
                if (GameStateManager.IsPvPOutpost) {
                    analyticsName = "PortalBackyard2Commons";
                } else if (GameStateManager.IsMovementOutpost) {
                    analyticsName = "PortalSpeedway2Commons";
                } else if (GameStateManager.IsDiscoveryOutpost) {
                    analyticsName = "PortalFinders2Commons";
                } else if (!GameStateManager.IsBuildOutpost && !GameStateManager.IsSelfieOutpost && GameStateManager.IsToyboxOutpost) {
                    analyticsName = "PortalToyBox2Commons";
                }
                break;
        }

        UGen.GALogEvent(analyticsName);
    }

    /// <summary>
    /// Returns the first enabled portal whose lobby maps to the given outpost type, or null if none
    /// does.
    /// </summary>
    internal static OutpostPortalBlock GetByType(OvermapOutpostType overmapOutpostType) {
        foreach (var outpostPortalBlock in instances) {
            if (NetworkManager.CommonsInstanceToOutpost(outpostPortalBlock.lobbyId) == overmapOutpostType)
                return outpostPortalBlock;
        }

        return null;
    }

    internal static void RefreshAllLockStatus(bool forceSelfie = false) {
        foreach (var outpostPortalBlock in instances) {
            outpostPortalBlock.RefreshLockStatus(forceSelfie);
        }
    }
}
