/*
 * Global display and debug switches for recording and QA, kept in static flags that other code
 * reads, such as showBarrier in ForceFieldEffect. Start maps function keys to lists of actions.
 * Some keys run several toggles at once; for example, F3 flips floating text, barrier and
 * invulnerability display together. Toggle methods only flip flags. HUD objects follow showHud
 * only when ShowOrHideHUD runs, which OnEnable does.
 */
using System;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

public class RecordingTools : SingleMonoBehaviour<RecordingTools>
{
    [Serializable]
    public class RecordingToolsSceneObjects
    {
        public GameObject lobbyHud;
        public GameObject characterStatistics;
        public GameObject qaHud;
    }

    [NonSerialized]
    public static bool showFloatingText = true;

    [NonSerialized]
    public static bool showHud = true;

    [NonSerialized]
    public static bool showUgidOnNameplate = true;

    [NonSerialized]
    public static bool showPlayerNames = true;

    [NonSerialized]
    public static bool showLocalName = true;

    [NonSerialized]
    public static bool showDesaturation = true;

    [NonSerialized]
    public static bool showBarrier = true;

    [NonSerialized]
    public static bool showPlayerInvulnerability = true;

    [NonSerialized]
    public static bool showAdminUI = true;

    public static bool isPaused = false;

    public RecordingToolsSceneObjects sceneObjects;

    //------------------------------------------------------------------------------------

    private void Start()
    {
        // F1's second action applies the flag that the first action just flipped, so the order
        // within that list matters.
        keyCodeToActions = new Dictionary<KeyCode, List<Action>>
        {
            { KeyCode.F1, new List<Action> { ToggleHUD, () => { ShowOrHideHUD(false); } } },
            { KeyCode.F2, new List<Action> { TogglePlayerNames } },
            { KeyCode.F3, new List<Action> { ToggleFloatingText, ToggleBarrier, TogglePlayerShowInvulnerability } },
            { KeyCode.F4, new List<Action> { ToggleCommunications } },
            { KeyCode.F5, new List<Action> { ToggleDesaturation } },
            { KeyCode.F6, new List<Action> { ToggleAdminUI } },
            { KeyCode.F7, new List<Action> { TogglePause } },
            { KeyCode.F8, new List<Action> { TogglePlayerInvulnerability } },
            { KeyCode.F10, new List<Action> { ShowAdminTool } },
            { KeyCode.F11, new List<Action> { LogUploader.Upload } },
            { KeyCode.F12, new List<Action> { KillPlayer } },
        };
    }

    /// <summary>
    /// Filled in Start, so it is null until Start has run.
    /// </summary>
    private Dictionary<KeyCode, List<Action>> keyCodeToActions;

    private void OnEnable()
    {
        ShowOrHideHUD();
    }

    public void ToggleHUD()
    {
        showHud = !showHud;
    }

    public void SetHUD( bool isOn )
    {
        showHud = isOn;
    }

    /// <summary>
    /// Applies showHud to the QA HUD and to each singleton HUD piece. The null-conditional calls
    /// skip any piece whose instance is absent. Nameplates are then refreshed.
    /// </summary>
    public void ShowOrHideHUD( bool init = true )
    {
        if ( sceneObjects.qaHud )
        {
            sceneObjects.qaHud.SetActive( showHud );
        }

        SingleMonoBehaviour<QuickMatchTimerHud>.instance?.gameObject.SetActive(showHud);
        SingleMonoBehaviour<NotificationManager>.instance?.ToggleNotifications(showHud);
        HUDBehaviour<Wallet>.instance?.gameObject.SetActive( showHud );
        SingleMonoBehaviour<MobileInputCanvasController>.instance?.scaledCanvas.SetActive(showHud);
        SingleMonoBehaviour<MobileInputCanvasController>.instance?.constructionControls.SetActive(showHud);

        u.BellaRenChat.RefreshProxyNameplates();
        PlayerOrAi.RefreshNameplates();
    }

    /// <summary>
    /// Unlike SetPlayerNames, this refreshes nameplates immediately.
    /// </summary>
    public void TogglePlayerNames()
    {
        showPlayerNames = !showPlayerNames;

        u.BellaRenChat.RefreshProxyNameplates();
        PlayerOrAi.RefreshNameplates();
    }

    public void SetPlayerNames( bool isEnabled )
    {
        showPlayerNames = isEnabled;
    }

    public void ToggleFloatingText()
    {
        showFloatingText = !showFloatingText;
    }

    public void SetFloatingText( bool isEnabled )
    {
        showFloatingText = isEnabled;
    }

    public void ToggleCommunications()
    {
        Emoji.disabled = !Emoji.disabled;
    }

    public void ToggleDesaturation()
    {
        showDesaturation = !showDesaturation;
    }

    public void ToggleBarrier()
    {
        showBarrier = !showBarrier;
    }

    public void SetBarrier( bool isEnabled )
    {
        showBarrier = isEnabled;
    }

    /// <summary>
    /// Turning the display off also hides every player's InvulnBuffFX child, and turning it back on
    /// does not re-show them. Every player must have that child, since Find's result is used
    /// without a check.
    /// </summary>
    public void TogglePlayerShowInvulnerability()
    {
        showPlayerInvulnerability = !showPlayerInvulnerability;
        // If we are about to turn inviz on and off, hide the listed player's invuln buff

        if ( !showPlayerInvulnerability )
        {
            foreach ( PlayerCharacter pc in PlayerCharacter.allPlayers )
            {
                pc.transform.Find( "InvulnBuffFX" ).gameObject.SetActive( false );
            }
        }
    }

    public void SetPlayerShowInvulnerability( bool isEnabled )
    {
        showPlayerInvulnerability = isEnabled;
        // If we are about to turn inviz on and off, hide the listed player's invuln buff

        if ( !showPlayerInvulnerability )
        {
            foreach ( PlayerCharacter pc in PlayerCharacter.allPlayers )
            {
                pc.transform.Find( "InvulnBuffFX" ).gameObject.SetActive( false );
            }
        }
    }

    /// <summary>
    /// Flips the local player's invulnerability and does nothing when there is no local player.
    /// </summary>
    public void TogglePlayerInvulnerability()
    {
        PlayerCharacter lpc = PlayerCharacter.localInstance;
        if ( !lpc )
        {
            return;
        }

        if ( lpc.isInvulnerable )
        {
            lpc.EndInvulnerability();
        }
        else
        {
            lpc.SetInvulnerable( 8192, false );
        }
    }

    public void ShowAdminTool()
    {
        SingleWindow< AdminTool >.instance.UE_SelectTab( "media" );
        SingleWindow< AdminTool >.instance.Push( false );
    }

    public void ToggleAdminUI()
    {
        showAdminUI = !showAdminUI;
    }

    /// <summary>
    /// A time scale of 0 also freezes Time.time, so timed waits such as WaitForSeconds stall while
    /// paused. Unpausing sets the scale to 1, not to any earlier value.
    /// </summary>
    public void TogglePause()
    {
        isPaused = !isPaused;
        Time.timeScale = isPaused ? 0 : 1;

    }

    /// <summary>
    /// With left Shift held, flips Photon's disableSends and mirrors it in PhotonHandler. Otherwise
    /// it sets the local player's lives to 1 and deals 50 damage to the player, or to its gizmo
    /// when inside one. The local player is used without a null check.
    /// </summary>
    public void KillPlayer()
    {
        // If they press F12 + Shift then disable syncing photon synced variables

        if ( Input.GetKey( KeyCode.LeftShift ) )
        {
            PhotonNetwork.disableSends = !PhotonNetwork.disableSends;
            PhotonHandler.disableSends = PhotonNetwork.disableSends;

            Debug.LogError( "PhotonSendDisabled: " + PhotonNetwork.disableSends );
        }
        else
        {
            PlayerCharacter lpc = PlayerCharacter.localInstance;

            lpc.livesLeft = 1;

            if ( lpc.isInGizmo )
            {
                lpc.GetGizmo().TakeDamage( 50, PlayerOrAi.playerIdLava, WeaponFamily.none, false, Damage.Type.fire );
            }
            else
            {
                lpc.TakeDamage( 50, PlayerOrAi.playerIdLava, WeaponFamily.none, true, Damage.Type.physical );
            }
        }
    }
}
