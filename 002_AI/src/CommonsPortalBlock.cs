/*
 * A portal voxel that, when grabbed or triggered, logs a travel analytics event and moves the
 * player to a lobby id. Enabled portals sit in the static instances array. On each mode change a
 * portal hides itself until the player has played a match. In destruction, or in build-outpost
 * construction, it then takes a lobby index from its array position and sets its label and
 * thumbnail from tables indexed by that number.
 */
using DarkTonic.MasterAudio;
using static UGen;
using UnityEngine;
using EvviNex;
using EvviNex.UI;
using u;

public class CommonsPortalBlock : VoxelData
{
    static internal CommonsPortalBlock[] instances = { };
    int lobbyId = 1;
    [SerializeField] TMPro.TextMeshPro commonsPortalText;
    [SerializeField] Canvas worldSpaceUICanvas;
    [SerializeField] AnimatedSpritesImage treasureHuntIconImage;
    MeshRenderer meshRenderer;

    /// <summary>
    /// Always interactable, whatever the hand holds.
    /// </summary>
    public override bool CanInteract(bool hasWeapon, IHandInteractable currentlyHolding)
    {
        return true;
    }

    bool IsUnlocked
    {
        // Unlocked once the logged-in player has at least one match.
        get => LoginManager.player.matches > 0;
    }

    /// <summary>
    /// Grabbing never attaches the block; it fires the portal and returns null.
    /// </summary>
    public override GameObject Grabbed()
    {
        Triggered();
        return null;
    }

    int GetIdInMap()
    {
        return UGen.FindIndexObject(instances, this);
    }

    int GetDelta()
    {
        // The first portal in instances gives lobbyCount minus one and every other portal gives
        // one; for example, with lobbyCount 4 the first gives 3.
        return GetIdInMap() == 0 ? UGen.lobbyCount - 1 : 1 ;
    }

    public override void ModeChanged(GameState priorState)
    {
        base.ModeChanged(priorState);

        // Deactivating runs OnDisable, which removes this portal from instances and so shifts the
        // positions that later portals compute.
        if (!IsUnlocked) {
            gameObject.SetActive(false);
            return;
        }

        // Activating runs OnEnable, which adds this portal back into instances.
        gameObject.SetActive(true);

        if (GameStateManager.isStateDestruction || (GameStateManager.IsBuildOutpost && GameStateManager.isStateConstruction))
        {
            int idInCommons = instances.GetIndexOfObject(this);
            var thumbObject = transform.Find("Label").GetComponent<TMPro.TextMeshPro>();
            // In the commons, array positions 0, 1 and 2 map to indices 0, 2 and 3, skipping 1;
            // elsewhere every portal uses index 1. The index also becomes lobbyId and selects from
            // both the name table and the thumbnail list, so both need enough entries.
            int index = NetworkManager.currentOutpostType == OvermapOutpostType.Commons ? (idInCommons >=1 ? idInCommons+1 : idInCommons) : 1;
            lobbyId = index;
            thumbObject.text = u.BellaRenChat.commonsInstanceNames[index];
            
            // Needs a child named ThumbBG. Reading .material gives this renderer its own material
            // instance before the texture is set.
            meshRenderer = transform.Find("ThumbBG").GetComponent<MeshRenderer>();
            if (meshRenderer != null)
            {
                meshRenderer.material.mainTexture = SingleMonoBehaviour<SaveLoadManager>.instance.commonsThumbnails[index];
            }
        }
    }
    
    void OnDisable()
    {
        // Keeps instances limited to enabled portals, so enable order decides each portal's
        // position.
        RemoveObject(ref instances, this);
    }

    protected void OnEnable()
    {
        Add(ref instances, this);
    }
    
    void DisableAllComponents()
    {
        // Turns off every mesh renderer and TextMeshPro below this object, inactive ones included,
        // and then its own collider, while the GameObject stays active.
        var rs = GetComponentsInChildren<MeshRenderer>(true);
        if (rs.IsGreaterThanZero()) {
            rs.ForEach((r) => r.enabled = false);
        }
        
        var ts = GetComponentsInChildren<TMPro.TextMeshPro>(true);
        if (ts.IsGreaterThanZero()) {
            ts.ForEach((t) => t.enabled = false);
        }
        
        var c = GetComponent<Collider>();
        if (c!=null) {
            c.enabled = false;
        }
    }

    public void UpdateCommonsPortalText(int currentCommonsId)
    {

    }

    public void Triggered()
    {
        OnEnterCommonsPortal();
    }

    void OnEnterCommonsPortal()
    {
        // Travel works only in the destruction state or in a build outpost.
        if (!GameStateManager.isStateDestruction && !GameStateManager.IsBuildOutpost) return;
        
        // The analytics read the current outpost flags, so they run before SetLobbyId.
        LogTravelingAnalytics();
        NetworkManager.SetLobbyId(lobbyId, true, true);
        BellaRenAnalytics.SendCohortEvent("ActivityInCommons");
    }

    void LogTravelingAnalytics()
    {
        // Maps the destination lobby to an outpost type; a type with no case keeps the Unknown
        // name.
        var type = NetworkManager.CommonsInstanceToOutpost(lobbyId);
        string eventName = "PortalCommons2Unknown";
        switch (type)
        {
            case OvermapOutpostType.Discovery:
                eventName = "PortalCommons2Finders";
                break;
            case OvermapOutpostType.PVP_0:
                eventName = "PortalCommons2Backyard";
                break;
            case OvermapOutpostType.PVP_1:
                eventName = "PortalCommons2Backyard";
                break;
            case OvermapOutpostType.PVP_2:
                eventName = "PortalCommons2Backyard";
                break;
            case OvermapOutpostType.Movement:
                eventName = "PortalCommons2Speedway";
                break;
            case OvermapOutpostType.Toybox:
                eventName = "PortalCommons2ToyBox";
                break;
            // For a Commons destination, the event is named after the outpost being left, read
            // from the current flags; if none matches, the Unknown name stays.
            case OvermapOutpostType.Commons:
            {
                if (GameStateManager.IsPvPOutpost) 
                {
                    eventName = "PortalBackyard2Commons";
                }
                else if (GameStateManager.IsMovementOutpost) 
                {
                    eventName = "PortalSpeedway2Commons";
                }
                else if (GameStateManager.IsDiscoveryOutpost) 
                {
                    eventName = "PortalFinders2Commons";
                }
                else if (!GameStateManager.IsBuildOutpost && !GameStateManager.IsSelfieOutpost && GameStateManager.IsToyboxOutpost) 
                {
                    eventName = "PortalToyBox2Commons";
                }
            }
            break;
        }
        UGen.GALogEvent(eventName);
    }
}
