/*
 * A portal voxel that queues the player for a game mode when grabbed or triggered. Enabled portals
 * register in the static instances array. When a mode change enters destruction, or construction
 * in a build outpost, each portal takes its mode from its position there and writes that mode's
 * name into its labels. Triggering works only in destruction; it logs one analytics event and asks
 * the PlayTerminal window to queue the chosen mode.
 */
using DarkTonic.MasterAudio;
using static UGen;
using UnityEngine;
using EvviNex;
using EvviNex.UI;

public class GameModePortalBlock : VoxelData
{
    static internal GameModePortalBlock[] instances = { };
    int gameModeId = 1;
    const int gameModeCount = 3;
    [SerializeField] TMPro.TextMeshPro[] gameModePortalTexts;

    /// <summary>
    /// Any id outside 1 to 3 falls back to the battle name.
    /// </summary>
    string GetGameModeName()
    {
        switch (gameModeId)
        {
            case 1: return "BattleGround";
            case 2: return OvermapGameModeType.Playground.ToString();
            case 3: return OvermapGameModeType.Race.ToString();
        }

        return "BattleGround";
    }

    public override bool CanInteract(bool hasWeapon, IHandInteractable currentlyHolding)
    {
        return true;
    }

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
        // The first portal in instances gives 2 and every other portal gives 1.
        return GetIdInMap() == 0 ? 2 : 1;
    }

    public override void ModeChanged(GameState priorState)
    {
        base.ModeChanged(priorState);

        if (GameStateManager.isStateDestruction || (GameStateManager.IsBuildOutpost && GameStateManager.isStateConstruction))
        {
            // Position follows the order in which portals were added to instances: 0 gives battle,
            // 1 playground, 2 race, and any other position battle.
            int idInGameModeCollection = GetIdInMap();
            if (idInGameModeCollection == 0)
            {
                gameModeId = 1;
            }
            else if (idInGameModeCollection == 1)
            {
                gameModeId = 2;
            }
            else if (idInGameModeCollection == 2)
            {
                gameModeId = 3;
            }
            else
            {
                gameModeId = 1;
            }
            
            string nameText = GetGameModeName();

            // A null array, an empty array and null entries are all skipped.
            if (gameModePortalTexts != null && gameModePortalTexts.Length != 0)
            {
                gameModePortalTexts.ForEach((text) =>
                {
                    text?.SetText(nameText);
                });
            }
        }
    }

    void OnDisable()
    {
        RemoveObject(ref instances, this);
    }

    protected void OnEnable()
    {
        Add(ref instances, this);
    }

    /// <summary>
    /// Turns off every mesh renderer and TextMeshPro below this object, inactive ones included, and
    /// then its own collider, while the GameObject stays active.
    /// </summary>
    void DisableAllComponents()
    {
        var rs = GetComponentsInChildren<MeshRenderer>(true);
        if (rs.IsGreaterThanZero())
        {
            rs.ForEach((r) => r.enabled = false);
        }

        var ts = GetComponentsInChildren<TMPro.TextMeshPro>(true);
        if (ts.IsGreaterThanZero())
        {
            ts.ForEach((t) => t.enabled = false);
        }

        var c = GetComponent<Collider>();
        if (c != null)
        {
            c.enabled = false;
        }
    }

    public void Triggered()
    {
        OnEnterGameModePortal();
    }

    void OnEnterGameModePortal()
    {
        // Unlike the commons portal, this one works only in the destruction state, not in build
        // outposts.
        if (!GameStateManager.isStateDestruction) return;
        
        LogTravelingAnalytics();
        // Ids of 1 or less queue a battle; the null-conditional means nothing is queued when no
        // PlayTerminal window exists.
        if (gameModeId <= 1) {
            SingleWindow<PlayTerminal>.instance?.QueueBattle(false, false);
        } else if (gameModeId == 2) {
            SingleWindow<PlayTerminal>.instance?.UE_QueuePlayground();
        } else if (gameModeId == 3) {
            SingleWindow<PlayTerminal>.instance?.QueueRace(false, false);
        }
    }

    void LogTravelingAnalytics()
    {
        UGen.GALogEvent("PortalCommons2GameMode");
    }
}
