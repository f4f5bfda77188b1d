/*
 * Holds the process-wide game state in static fields and moves the application between early
 * menus, pre-game, construction, lobby and destruction, and out to other start modes. Each frame,
 * Update waits until a room is joined and the level data is ready. It then picks construction or
 * lobby and spawns the local avatar, and on the master client it routes on to destruction or a
 * match intro screen; in a pre-lobby or match lobby it requests destruction. SetGameState applies
 * a local transition by notifying the construction and destruction managers, UI, camera, music,
 * AIs and players in a fixed order. The wrapper methods adjust ScoreManager.gameMode before asking
 * ConstructionManager.CmdSetGameState for a state. ExitLevelToNewStartMode guards itself with
 * isRestarting and runs a coroutine that leaves the Photon room and restarts the NetworkManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AI;
using AI.Core;
using DarkTonic.MasterAudio;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using EvviNex.TRoutines;
using UnityEngine;
using u;
using EvviNex;
using UnityEngine.Video;
using UI.Systems.Social.Chat;
using UnityEngine.SceneManagement;
using MiniGame;
using Random = UnityEngine.Random;

/// <summary>
/// The Game State Manager is a singleton persistent object that stores data about the current game state, and
/// takes care of putting the application into a new game state.
/// It handles transitioning the application into the main menu, the lobby, the construction editor, and the game itself.
/// It also includes various utility functions relevant to those transitions.
/// </summary>
public class GameStateManager : SingleMonoBehaviour<GameStateManager> {
    /// <summary>
    /// The state the game should be set to on Awake calls.
    /// This is useful in debugging scenes other than the main menu, because you need to be able to set
    /// what state the game is going to be in regardless of the original default game state.
    /// </summary>
    public GameState serializedGameState = GameState.earlyMenus;

    /// <summary>
    /// After the transition to Destruction Mode, this constant in seconds is how long people get to look around before
    /// the game starts.
    /// </summary>
    public const float gameStartDelay = 3f;

    /// <summary>
    /// This boolean flags whether the countdown to start the game is finished.
    /// </summary>
    [NonSerialized] public static bool gameStarted;

    public static string[] gameStateDescriptions = new string[] {
        "",
        "Building",
        "In Lobby",
        "Playing",
        "Menu",
    };

    /// <summary>
    /// Process-wide current state shared by every reader of the isState properties; it is assigned
    /// in Awake from serializedGameState and otherwise only in SetGameState, which records the
    /// previous value before overwriting it.
    /// </summary>
    [NonSerialized] public static GameState gameState = GameState.earlyMenus;

    /// <summary>
    /// Deferred quit request: Update clears it before calling StatisticsManager.Quit, so one
    /// request yields one call, and it is not looked at while isRestarting makes Update return
    /// early.
    /// </summary>
    internal static bool pleaseQuit;

    /// <summary>
    /// Boolean flag to prevent quitting the game while the transition from destruction to lobby is occurring.
    /// </summary>
    public static bool isRestarting;

    public MeshRenderer groundPlaneConstruction;
    public MeshRenderer groundPlaneDestruction;

    public GameObject gridCornerTL,
        gridCornerTR,
        gridCornerBL,
        gridCornerBR;

    public GameObject groundPlaneGizmo;

    public GameObject canvasScale;

    public GameObject joinPlayerPrompt;

    public GameObject lobbyHud;

    public GameObject inDaldatecMenu;

    public GameObject flock;

    public GameObject floatingTextPrefab;
    public GameObject tmProPrefab;
    public GameObject matchIntroScreenPrefab;
    public GameObject selectGameModePrefab;
    public GameObject teamSelectButtonPrefab;

    public GameObject lineDrawPrefab;

    public Material lineMaterialVRUI;
    public Material lineMaterialWeaponAim;
    public Material lineMaterialGrapplingHook;
    public Material gradientMaterial;

    public GameObject[] explosionPrefabs;
    public GameObject[] blockExplosionPrefabs;
    public GameObject[] explosionPotatoPrefabs;
    public GameObject[] gizmoExplosionPrefabs;
    public GameObject[] blockExplosionPotatoPrefabs;

    public GameObject[] hitEffectZap;
    public GameObject[] hitEffectMelee;

    public Material auraMaterial;

    public Material infectionMaterial;

    /// <summary>
    /// Length of the pre-match intro countdown in seconds: 10 while the NUX target is
    /// PlayAssociation, 30 otherwise; both intro coroutines add it to Time.time to get the end time
    /// handed to the window.
    /// </summary>
    public static float introScreenDuration {
        get {
            return (NUXManager.instance.target == NUXTarget.PlayAssociation) ? 10f : 30f;
        }
    }

    public static bool IsQuitting() {
        return StatisticsManager.isQuitting;
    }

    /// <summary>
    /// In avatar customization it is loading until that controller is active; in overmap mode until
    /// the overmap is visible; in any other start mode until the state is construction, lobby or
    /// destruction, so earlyMenus and preGame count as loading.
    /// </summary>
    internal static bool isLoading {
        get {
            return NetworkManager.startMode == StartMode.avatarCustomization
                ? !AvatarCustomizationController.isActive
                : NetworkManager.startMode == StartMode.overmap
                    ? !OvermapManager.IsOverMapVisible
                    : !isStateConstructionOrLobby && !isStateDestruction;
        }
    }

    public GameObject constructionMenu { get { return SingleWindow<BuildModeMenuController>.instance.gameObject; } }

    public GameObject inGamePanel { get { return SingleWindow<ActiveMatchMenuController>.instance.gameObject; } }

    /// <summary>
    /// True only when the singleton exists and its inDaldatecMenu object is active itself,
    /// regardless of whether its parents are active.
    /// </summary>
    public static bool isInDaldatecMenu => SingleMonoBehaviour<GameStateManager>.instance != null && SingleMonoBehaviour<GameStateManager>.instance.inDaldatecMenu.activeSelf;

    /// <summary>
    /// Admin preview combined with an admin login selects the LobbyMenuController window; every
    /// other case falls back to the MobileLobbyMenuController window. SetGameState uses the result
    /// as the base window for the lobby.
    /// </summary>
    public GameObject lobbyEnterPanel {
        get {
            return UGen.IsAdminPreview && LoginManager.isAdmin && UGen.IsAdminPreview 
                ? SingleWindow<LobbyMenuController>.instance.gameObject 
                : SingleWindow<MobileLobbyMenuController>.instance.gameObject;
        }
    }

    /// <summary>
    /// Realtime timestamp taken when Update first leaves earlyMenus or preGame; the lobby branch of
    /// Update compares against it to force a match start after 60 seconds.
    /// </summary>
    internal static float localMapStartTime;
    [NonSerialized] private bool _menuOn;

    public Material outlineMaterial;

    /// <summary>
    /// Time delta between this client and the host, for showing cooldowns starting on another clients time.
    /// </summary>
    public static float hostTimeDelta;

    /// <summary>
    /// The last photon update will put us ahead of this much. The difference is our local rate advantage.
    /// </summary>
    internal static double serverTimeOffset;

    /// <summary>
    /// Stores the frame number on which this.menuOn was last changed. Used by the gadget loadout tray
    /// to determine whether to change its state as it's dragged out from and into the menu.
    /// </summary>
    [NonSerialized] public int menuChangeFrame;

    /// <summary>
    /// Read by isKindOfPreviewMode, SetGameStateFromMatchToLobby and the camera switch in
    /// SetGameState.
    /// </summary>
    internal static bool isPreviewMode;

    internal static bool isPreviewWeaponless;

    /// <summary>
    /// Converts Photon's millisecond server clock to seconds; the float form loses sub-second
    /// precision once the clock value is large, which is why a double variant sits beside it.
    /// </summary>
    public static float GetServerTime() {
        return PhotonNetwork.NetworkingClient.LoadBalancingPeer.ServerTimeInMilliSeconds * 0.001f; }
    public static double GetServerTimeAsDouble() {
        return PhotonNetwork.NetworkingClient.LoadBalancingPeer.ServerTimeInMilliSeconds * 0.001; }
    /// <summary>
    /// Uses the local fixed-step clock plus serverTimeOffset rather than asking Photon, so physics
    /// steps read a value that advances with Time.fixedUnscaledTime between network updates.
    /// </summary>
    public static double GetServerTimeForFixedUpdate() {
        return Time.fixedUnscaledTime + serverTimeOffset; }

    public GameObject constructionObject;
    public GameObject destructionObject;

    /// <summary>
    /// Every assignment, even one that keeps the same value, stamps menuChangeFrame with the
    /// current frame; SetGameState assigns false on each transition.
    /// </summary>
    public bool menuOn { get { return _menuOn; } set { _menuOn = value; menuChangeFrame = Time.frameCount; } }

    /// <summary>
    /// Makes SetGameStateFromMatchToLobby return early while set; the exit coroutine clears it
    /// during teardown.
    /// </summary>
    bool waitForRestartPending;

    /// <summary>
    /// The name of the last match played, for sharing your progress.
    /// </summary>
    [NonSerialized]
    public string lastPlayedMatch;

    /// <summary>
    /// Window pushed when the menu is opened by EscapeMenu, or at once for the master in a lobby;
    /// SetGameState chooses it per state, and null means Escape opens nothing.
    /// </summary>
    GameObject windowBase;
    public static bool isStateEarlyMenus { get { return gameState == GameState.earlyMenus; } }
    public static bool isStateConstruction { get { return gameState == GameState.construction; } }
    public static bool isStateLobby { get { return gameState == GameState.lobby; } }
    /// <summary>
    /// Combined checks over the single static state; isStateDestructionOrLobby is the condition
    /// GetVoxelData and SetGameState use for the destruction-side voxel path.
    /// </summary>
    public static bool isStateConstructionOrLobby { get { return isStateConstruction || isStateLobby; } }
    public static bool isStateDestructionOrLobby { get { return isStateDestruction || isStateLobby; } }
    public static bool isStateDestruction { get { return gameState == GameState.destruction; } }
    public static bool isStateQuit { get { return gameState == GameState.quit; } }
    public static bool isStatePreGame { get { return gameState == GameState.preGame; } }
    /// <summary>
    /// Reads the build toggle of the BuildTopBar singleton, so it needs that instance to exist.
    /// </summary>
    public static bool isBuildPlaying {
        get {
            return SingleMonoBehaviour<BuildTopBar>.instance.buildtoggleIsOn;
        }
    }

    /// <summary>
    /// True in a build outpost while the build toggle is off, i.e. while the player is building
    /// rather than playing.
    /// </summary>
    public static bool isBuildOutpostBuilding => IsBuildOutpost && !isBuildPlaying;
    /// <summary>
    /// Construction state combined with the level being a gizmo; SetGameState then refreshes gizmo
    /// stats after entering construction.
    /// </summary>
    public static bool isGizmoBuild { get {
            return isStateConstruction && SaveLoadManager.isLevelGizmo;
        }
    }

    /// <summary>
    /// This is used to flag whether you're supposed to be in a match and has a custom level loaded.
    /// </summary>
    public static bool isInActiveMatch {
        // Destruction alone is not enough: pre-lobby, pre-tutorial, tutorial levels and personal
        // Daldatec spaces are excluded, so for example a tutorial level in destruction returns
        // false.
        get {
            return isStateDestruction && !NetworkManager.isPreLobby && !NetworkManager.isPreTutorial && !ScoreManager.isTutorialLevel && !NetworkManager.isPersonalDaldatec;
        }
    }

    /// <summary>
    /// Gadgets are allowed in a real match or in a PvP outpost even outside one.
    /// </summary>
    public static bool canUseGadgets { get { return isInActiveMatch || IsPvPOutpost; } }

    public static string CurrentCommonsName {
        get {
            // The commons instance is wrapped by UGen.lobbyCount before the name lookup; with
            // instance 7 and a count of 5 the name for id 2 is returned.
            return BellaRenChat.GetNameById(NetworkManager.commonsInstance % UGen.lobbyCount);
        }
    }

    /// <summary>
    /// Doesn't include Boss lairs and challenges.
    /// </summary>
    public static bool IsPassiveSpace {
        // Passive when in a pre-lobby or personal Daldatec space, unless it is a PvP outpost with
        // an active Backyard Brawl session.
        get => (NetworkManager.isPreLobby || NetworkManager.isPersonalDaldatec) 
               && (!IsPvPOutpost || !BackyardBrawlMiniGame.SessionIsActive);
    }

    public static bool IsCommonsOutpost {
        get {
            return IsCurrentOutpost(OvermapOutpostType.Commons);
        }
    }

    /// <summary>
    /// Any of the three PvP outpost types counts.
    /// </summary>
    public static bool IsPvPOutpost {
        get {
            return IsCurrentOutpost(OvermapOutpostType.PVP_0) || IsCurrentOutpost(OvermapOutpostType.PVP_1) || IsCurrentOutpost(OvermapOutpostType.PVP_2);
        }
    }

    public static bool IsDiscoveryOutpost {
        get {
            return IsCurrentOutpost(OvermapOutpostType.Discovery);
        }
    }

    public static bool IsMovementOutpost {
        get {
            return IsCurrentOutpost(OvermapOutpostType.Movement);
        }
    }

    public static bool IsBuildOutpost {
        get {
            return IsCurrentOutpost(OvermapOutpostType.Build);
        }
    }

    public static bool IsSelfieOutpost {
        get {
            return IsCurrentOutpost(OvermapOutpostType.Selfie);
        }
    }

    public static bool IsToyboxOutpost {
        get {
            return IsCurrentOutpost(OvermapOutpostType.Toybox);
        }
    }

    /// <summary>
    /// Every Is*Outpost property funnels through here into UGen.IsActive with one outpost type.
    /// </summary>
    public static bool IsCurrentOutpost(OvermapOutpostType outpostType) {
        return UGen.IsActive(outpostType);
    }

    /// <summary>
    /// Same condition as NetworkManager.isPreLobby; SetGameState uses it to show the overmap in
    /// commons on each transition.
    /// </summary>
    public static bool IsInOutpost => NetworkManager.isPreLobby; 

    internal static bool isKindOfPreviewMode {
        get {
            // Preview mode counts only when the preview is not configured as destruction and the
            // mode is not Daldatec ball or keep away; DoStartCountdown skips the countdown when it
            // is true.
            return isPreviewMode && !Config.previewIsDestruction && !ScoreManager.isDaldatecBallOrKeepAway;
        }
    }

    /// <summary>
    /// Construction reads from the construction level; destruction and lobby share the destruction
    /// level; early menus, pre-game and quit log an error and return null, so callers must handle
    /// null.
    /// </summary>
    public static VoxelData GetVoxelData(long id) {
        if (isStateConstruction) {
            return ConstructionGameStateManager.GetVoxelData(id);
        } else if (isStateDestructionOrLobby) {
            return DestructionGameStateManager.GetVoxelData(id);
        } else {
            Debug.LogError("Get Voxel Data called outside of destruction mode: " + id + " " + gameState);
            return null;
        }
    }

    /// <summary>
    /// Static state is overwritten from the inspector field here, which lets a scene other than the
    /// main menu start in a chosen state.
    /// </summary>
    protected override void Awake() {
        base.Awake();
        gameState = serializedGameState;
    }

    /// <summary>
    /// Primes the melee effect and coin pools once when the object starts, before any state change
    /// needs them.
    /// </summary>
    private void Start() {
        MeleeEffectPool.Initialize();
        Coin.PrimePool();
    }

    /// <summary>
    /// Handle for the running start countdown; SetGameState restarts it through this field each
    /// time destruction is entered.
    /// </summary>
    EvviNex.TRoutines.TRoutine startMatchCountdownTRoutine = EvviNex.TRoutines.TRoutine.Null;

    /// <summary>
    /// Handle for the exit coroutine; ExitLevelToNewStartMode stops it before starting a new one
    /// and stores the new handle here.
    /// </summary>
    TRoutine exitToLevelTRoutine = TRoutine.Null;

    /// <summary>
    /// Per-frame driver. It skips everything during a restart, runs the time monitors, advances
    /// states waiting for level data, forces lobbies into destruction, then handles quit requests
    /// and pending score events.
    /// </summary>
    private void Update() {
        // While an exit is in progress no state polling, quitting or score events run, so the
        // restart coroutine has sole control.
        if (isRestarting)
            return;

        // Runs before UpdateTimePlaying each frame; both read and reset _lastRegulationTimeLogged.
        UpdateStateBasedTimeMonitoring();
        UpdateTimePlaying();
        switch (gameState) {
            case GameState.preGame:   // the level chosen (SelectLevel), waiting for its room and data
            case GameState.earlyMenus:
                // Advances only once every requirement holds together: in a Photon room, blocks
                // loaded, gizmo cache not dirty, and either a new level or remote level data
                // present. Until then the method just waits for a later frame.
                if (PhotonNetwork.InRoom && SingleMonoBehaviour<SaveLoadManager>.instance.AreBlocksLoaded() &&
                    !SaveLoadManager.gizmoCacheDirty && (SaveLoadManager.isLevelOrGizmoNew
                                                         || SaveLoadManager.remoteLevelData != null)) {

                    // The 3.5 unit camera lift happens in both branches; only the canvas rescale
                    // depends on canvasScale being assigned.
                    if (canvasScale) {
                        Transform trans = canvasScale.transform;

                        SingleMonoBehaviour<CameraManager>.instance.targetCameraTransform.Translate(0f, 3.5f, 0f);
                        trans.localScale = UGen._xxx(0.001875f);
                    }
                    else {
                        SingleMonoBehaviour<CameraManager>.instance.targetCameraTransform.Translate(0f, 3.5f, 0f);
                    }

                    bool supportsConstruction = SaveLoadManager.active.supportsConstruction;
                    // Levels that support construction open in the build state; others go straight
                    // to the lobby.
                    SetGameState(supportsConstruction ? GameState.construction : GameState.lobby);
                    // The avatar is spawned at a random point 128 to 256 units up, over a 256 by
                    // 256 square centred on the origin, and is placed properly just below.
                    InstantiateAvatar(
                        new Vector3(Random.Range(-128f, 128f),
                            Random.Range(128f, 256f),
                            Random.Range(-128f, 128f)),
                        Quaternion.identity);

                    // The state change above ran before InstantiateAvatar, so placement is done
                    // again here once the avatar has been created.
                    if (supportsConstruction) {
                        SetupPlayerForConstruction();
                    } else {
                        PlacePlayerNearFlag();
                    }

                    // Starting point for the 60 second force-start timeout in the lobby branch
                    // below.
                    localMapStartTime = Time.realtimeSinceStartup;

                    // Quickmatch analytics only: deathmatch variants also equip the current
                    // weapon, and race logs its own timed event.
                    if (NetworkManager.isQuickmatch) {
                        if (ScoreManager.isDeathMatchAny) {
                            SingleMonoBehaviourAuto<GadgetLoadoutTray>.instance?.EquipCurrentWeapon();
                            UGen.GALogTimedEvent("LobbyBattle", "QueStartBattle");
                            UGen.GALogEventWithCondition("D0LobbyBattle", LoginManager.IsD0);
                        }
                        else if (!ScoreManager.isRampage && !ScoreManager.isInfection && !ScoreManager.isKeepAway &&
                                 ScoreManager.isRace) {
                            UGen.GALogTimedEvent("LobbyRace", "QueStartRace");
                        }
                    }

                    // A non-master client first syncs with the room's state, records whether it
                    // joined while destruction was already running, and then shows the match intro
                    // or starts the match flow locally.
                    if (!PhotonNetwork.IsMasterClient) {
                        NetworkManager.instance.CheckRoomStateAndMode();
                        // Captures whether the state is destruction at this point, after
                        // CheckRoomStateAndMode has run.
                        StatisticsManager.playerJoinedInProgress = isStateDestruction;
                        if (NetworkManager.isMatch) {
                            StartMatchIntroScreen();
                        }
                        else if (!NetworkManager.isPreLobby && !NetworkManager.isPreTutorial &&
                                 !ScoreManager.isTutorialLevel && !PhotonNetwork.IsMasterClient) {
                            // Non-match levels outside the pre-lobby and tutorial spaces start the
                            // player's own match flow.
                            PlayerCharacter.localInstance.CheckMatchFlowStart();
                        }
                    }
                    else {
                        // The master pushes its state settings first; then, unless the level was
                        // loaded into construction mode, it moves passive spaces straight to
                        // destruction and match, race challenge and AI test levels to the intro
                        // screen.
                        NetworkManager.instance.UpdateGameStateSettings();
                        if (!SaveLoadManager.loadIntoConstructionMode) {
                            if (NetworkManager.isPreLobby || NetworkManager.isPreTutorial ||
                                ScoreManager.isTutorialLevel || NetworkManager.isPersonalDaldatec) {
                                SetGamestateDestructionWrapper();
                            }
                            else if (NetworkManager.isMatch) {
                                StartMatchIntroScreen();
                            }
                            else if (NetworkManager.isRaceChallenge) {
                                StartMatchIntroScreen();
                            }
                            else if (NetworkManager.isAiTest) {
                                StartMatchIntroScreen();
                            }
                        }
                    }
                }

                break;
            case GameState.construction:
            case GameState.lobby:
            case GameState.destruction:
                // Construction and destruction need no per-frame work here; only the lobby can be
                // forced on.
                if (gameState == GameState.lobby) {
                    if (NetworkManager.isPreLobby) {
                        // A pre-lobby space never stays in the lobby: the destruction request is
                        // issued on every frame the state is still lobby.
                        ConstructionManager.instance.CmdSetGameState(GameState.destruction, ScoreManager.gameMode,
                            false);
                    }
                    else if (NetworkManager.isMatch) {
                        // The host forces the match to start once the pregame window (or the
                        // playground/race one) is gone, or once 60 seconds have passed since the map loaded.
                        if (!SingleWindow<PregameMultiplayer>.instance.isActiveAndEnabled && !(SingleWindow<PlaygroundFlowStart>.instance != null && SingleWindow<PlaygroundFlowStart>.instance.isActiveAndEnabled) ||
                            Time.realtimeSinceStartup >
                            localMapStartTime + 60f) // Wait at least a minute before trying to force start.
                        {
                            ConstructionManager.instance.CmdSetGameState(GameState.destruction, ScoreManager.gameMode,
                                false);
                        }
                    }
                }

                break;
        }

        // Handled after the state work so a quit requested this frame still runs once; the return
        // skips the score event below.
        if (pleaseQuit) {
            pleaseQuit = false;
            StatisticsManager.Quit();
            return;
        }

        // The change event only fires in destruction, but the dirty flag is cleared in every
        // state, so changes flagged elsewhere raise no event.
        if (ScoreManager.scoresOrLivesDirty) {
            if (isStateDestruction)
                ScoreManager.scoreOrLivesChanged?.Invoke();

            ScoreManager.scoresOrLivesDirty = false;
        }
    }

    /// <summary>
    /// Destroys the game object of each entry in Buff.all, walking the list from the last index
    /// down.
    /// </summary>
    void CleanupBuffsAndCoins() {
        for (int i = Buff.all.Count; --i >= 0;) {
            Destroy(Buff.all[i].gameObject);
        }
    }

    /// <summary>
    /// Leaves the Photon room and sets PhotonHandler.SendAsap so the leave goes out without waiting
    /// for the next send interval.
    /// </summary>
    internal static void ExitRoomFromMatchEnd() {
        NetworkManager.instance.LeaveRoom();
        PhotonHandler.SendAsap = true;
    }

    /// <summary>
    /// Applies a local state transition. It runs exit hooks for the old state, swaps the static
    /// value, then updates camera, managers, windows, AIs, the grid, music, voxels, countdown, UI
    /// and players, in that order.
    /// </summary>
    public void SetGameState(GameState newGameState) {
        // A repeated call with the current state does nothing, so none of the side effects below
        // run twice.
        if (gameState == newGameState) {
            return;
        }

        // Persist advances in coins / upgrades / etc on every transition where this either gets called or was called somewhere else first.
        PlayerPrefs.Save();

        // Logs the transition as "old => new" for crash reports before any of it happens.
        UGen.LogCrashlytics(gameState + " => " + newGameState);

        // Exit hooks read the old value: leaving construction records completion and clears
        // selections; leaving destruction records a quit result and ends destruction scoring.
        switch (gameState) {
            case GameState.construction:
                UserMetricsManager.UserCompletedConstruction();

                if (SingleMonoBehaviour<SelectionStateManager>.instance) {
                    SingleMonoBehaviour<SelectionStateManager>.instance.ClearSelectionThings();
                }

                break;
            case GameState.destruction:
                UserMetricsManager.UserCompletedDestruction(UserMetricsManager.LevelResult.quit);
                SingleMonoBehaviour<ScoreManager>.instance.DestructionModeEnded();
                break;
        }

        // The old state is kept for the manager, voxel and player callbacks, which all receive
        // both old and new.
        GameState oldGameState = gameState;
        gameState = newGameState;

        // Any state change cancels a finished countdown; DoStartCountdown sets it again after
        // entering destruction.
        gameStarted = false;

        SingleMonoBehaviour<CameraManager>.instance.showingChat = false;

        // Only the build state uses an orthographic UI; the oblique frustum is recomputed after
        // the switch.
        if (isStateConstruction) {
            UIManager.SetOrthographic(true);
        }
        else {
            UIManager.SetOrthographic(false);
        }

        CameraManager.UpdateObliqueFrustrum();

        if (gameState == GameState.construction) {
            UserMetricsManager.ConstructionStart();
            SingleMonoBehaviour<BuildPaletteController>.instance.InitPalettes();
            SingleMonoBehaviour<BuildPaletteController>.instance?.ResetPaletteUI();
        }
        else if (gameState == GameState.destruction) {
            UserMetricsManager.DestructionStart();
        }

        // Both level managers are told before the windows, AIs and voxels are touched below.
        DestructionGameStateManager.GameStateChanged(oldGameState, newGameState);
        constructionObject.GetComponent<ConstructionGameStateManager>().GameStateChanged(oldGameState, newGameState);

        // Entering construction or lobby hides a visible overmap and fades out the splash screen;
        // destruction resets the hit feed; other states only log an error when the value is not a
        // known state.
        switch (gameState) {
            case GameState.construction:
            case GameState.lobby:
                if (OvermapManager.IsOverMapVisible) {
                    OvermapManager.instance?.Hide();
                }

                SingleMonoBehaviour<SplashScreen>.instance.FadeOut();
                break;
            case GameState.destruction:
                HitFeed hitFeed = SingleMonoBehaviour<HitFeed>.instance;
                hitFeed?.ResetFeed();
                break;
            case GameState.preGame:
                break;
            case GameState.earlyMenus:
                break;
            case GameState.quit:
                break;
            default:
                Debug.LogError("Invalid game state");
                break;
        }

        // Team colours and health bars are refreshed after DestructionStarted so they reflect the
        // new round.
        if (isStateDestruction) {
            SingleMonoBehaviour<ScoreManager>.instance.DestructionStarted();
            Team.SetTeamColorAll();
            RefreshHealthbars();
        }

        // The lobby wait panel stays visible only while in the lobby.
        if (!isStateLobby)
            LobbyWaitController.instance?.SetVisible(false);

        // Chooses the base window: the build menu in construction, the in-game panel in
        // destruction and the lobby panel in the lobby. It is null in personal Daldatec,
        // pre-lobby, a visible overmap, match, race challenge or AI test contexts.
        if (isStateConstruction) {
            if (NetworkManager.isPersonalDaldatec) {
                windowBase = null;
            }
            else {
                windowBase = constructionMenu;
                CameraManager.Data.targetBuildPosition = new Vector3(0f, 14f, -50f);
                SingleMonoBehaviour<MobileConstructionController>.instance.UpdateHeight(14);
            }
        }
        else if (isStateDestruction) {
            if (NetworkManager.isPreLobby || NetworkManager.isPersonalDaldatec || OvermapManager.IsOverMapVisible) {
                windowBase = null;
            }
            else {
                windowBase = inGamePanel;
            }
        }
        else if (isStateLobby) {
            if (NetworkManager.isMatch || NetworkManager.isRaceChallenge || NetworkManager.isAiTest) {
                windowBase = null;
            }
            else {
                windowBase = lobbyEnterPanel;
            }
        }
        else {
            windowBase = null;
        }

        // All non-dialog windows are dropped and the menu is turned off on every transition; only
        // the master in a non-pre-lobby lobby gets the base window pushed straight back.
        WindowManager.ClearAllButDialogBoxes();
        bool popWindowWindowBase = false;

        menuOn = false;

        if (gameState == GameState.lobby && PhotonNetwork.IsMasterClient && !NetworkManager.isPreLobby) {
            popWindowWindowBase = true;
        }

        if (popWindowWindowBase && windowBase != null) {
            WindowManager.WindowPushThenSetMenuOn(windowBase.GetComponent<Window>());
        }

        // Debris left from the previous state is removed on every transition.
        SingleMonoBehaviour<DebrisHandler>.instance.Cleanup();

        // Only AIs this client has authority over are collected from both AI lists, then destroyed
        // through Photon after both loops finish; buffs are cleared as well.
        if (oldGameState == GameState.destruction) {
            List<GameObject> aisToKill = new List<GameObject>();
            foreach (var ai in AIManager.allAis) {
                if (ai.hasAuthority) {
                    aisToKill.Add(ai.gameObject);
                }
            }

            foreach (var aiSwarm in AiWander.allAis) {
                if (aiSwarm.hasAuthority) {
                    aisToKill.Add(aiSwarm.gameObject);
                }
            }

            foreach (var go in aisToKill) {
                PhotonNetwork.Destroy(go);
            }

            CleanupBuffsAndCoins();
        }

        // The construction ground plane is enabled only in the build state, and the grid scale and
        // corners are recomputed to match.
        groundPlaneConstruction.enabled = isStateConstruction;
        UpdateGridScale();

        // Leaving construction for any other state ends build mode.
        if (!isStateConstruction) {
            ConstructionManager.EndBuildMode();
        }

        SingleMonoBehaviour<BuildModeInstructionController>.instance?.Hide();

        // The player is re-placed at the flag in the lobby, and on a direct
        // construction-to-destruction jump; an open postgame window is popped at the same moments.
        if (gameState == GameState.lobby || (gameState == GameState.destruction && oldGameState == GameState.construction)) {
            if (PlayerCharacter.localInstance) {
                PlacePlayerNearFlag();
            }

            if (PostgameMultiplayer.isActive) {
                SingleWindow<PostgameMultiplayer>.instance?.Pop();
            }
        }

        // Entering construction plays the tutorial song, tells each level child its mode changed,
        // and positions the player for building. Instructions and a construction reset happen only
        // when arriving from another state.
        if (isStateConstruction) {
            SingleMonoBehaviour<MusicManager>.instance.Play(MusicManager.Song.tutorial);
            foreach (Transform t in ConstructionGameStateManager.level.transform) {
                t.GetComponent<VoxelData>().ModeChanged(oldGameState);
            }

            SetupPlayerForConstruction();

            // Instructions are shown and ConstructionManager is reset only when arriving from
            // another state.
            if (oldGameState != GameState.construction) {
                SingleMonoBehaviour<BuildModeInstructionController>.instance?.Show();
                ConstructionManager.Reset();
            }

            if (isGizmoBuild) {
                ConstructionGameStateManager.instance.UpdateGizmoStats();
            }
        }
        else if (isStateLobby) {
            if (!NetworkManager.isTutorial && !NetworkManager.isPreLobby) {
                SingleMonoBehaviour<MusicManager>.instance.Stop();
            }
        }
        else if (isStateDestruction) {
            if (SettingBlockStatic.IsSet(SettingBlock.Setting.startAtFlag)) {
                PlacePlayerNearFlag();
            }
        }
        else if (!isStatePreGame) {
            if (SingleMonoBehaviour<MusicManager>.instance) {
                SingleMonoBehaviour<MusicManager>.instance.Stop();
            }
        }

        // Destruction and lobby both use the voxel array; null slots are skipped and each voxel
        // gets the old state to react to.
        bool toDestruction = isStateDestruction || isStateLobby;
        if (toDestruction) {
            for (int i = 0, m = VoxelLevel.voxels.Length; i < m; i++) {
                var voxel = VoxelLevel.voxels[i];
                if (voxel == null)
                    continue;

                voxel.ModeChanged(oldGameState);
            }
        }

        // The third-person camera is set unless the dev camera or preview mode is active;
        // construction instead sets first-person build mode, paint state and inBuildMode.
        if (toDestruction && !SingleMonoBehaviour<CameraManager>.instance.isDevCamera && !isPreviewMode) {
            SingleMonoBehaviour<CameraManager>.instance.SetCameraType(CameraManager.CameraType.thirdPerson);
        }
        else if (isStateConstruction) {
            SingleMonoBehaviour<MobileConstructionController>.instance?.SetBuildMode(BuildModeToggle.BuildMode.FirstPerson);
            SingleMonoBehaviour<MobileConstructionController>.instance?.SetToggle(0);
            ConstructionManager.SetBuildState(ConstructionManager.BuildState.Paint);
            if (ConstructionManager.instance) {
                ConstructionManager.inBuildMode = true;
            }
        }

        // Each entry to destruction restarts the countdown through the stored handle.
        if (gameState == GameState.destruction) {
            startMatchCountdownTRoutine = TRoutineEx.Restart(startMatchCountdownTRoutine, this, DoStartCountdown());
            // Infection starts the roulette only while nobody is infected yet; in all other cases
            // a running roulette is ended.
            if (ScoreManager.isInfection && !MiniGame.Infection.HasInfected()) {
                RoulettePicker.instance?.SetPortraitList();
                RoulettePicker.instance?.StartRoulette();
            }
            else {
                RoulettePicker.instance?.ForceEndRoulette();
            }

            if (NetworkManager.isPreLobby) {
                ShowCommonsInitMenus();
                // The push token is copied to the user meta only when the meta has none and
                // Firebase has one, then saved.
                if (LoginManager.user.meta.FMToken == null &&
                    BellaRenFirebase.firebaseMessagingToken != null) {
                    LoginManager.user.meta.FMToken = BellaRenFirebase.firebaseMessagingToken;
                    LoginManager.user.meta.Save();
                }
            }
            else if (NetworkManager.isOvermap) {
                SingleWindow<LoginCalendar>.instance.TryShow();
            }
        }

        // In case the UI misses an early change to quirkiverse.
        UIManager.Refresh();
        UIManager.RefreshForContextChange();

        OvermapManager.instance?.UpdateHomeBaseNodes();

        // A fallback check to see if anything can be done with the last queued generic reward.
        SingleWindow<GenericRewardManager>.instance?.TryShowQueued();

        // Every player is notified last, after UI and overmap updates, with both old and new
        // states.
        foreach (PlayerCharacter p in PlayerCharacter.allPlayers) {
            p.GameStateChangedNotify(oldGameState, gameState);
        }

        if (IsInOutpost) {
            OvermapManager.instance?.ShowOvermapInCommonsOnStartup();
        }

        ContextSpecificSubvoxel.ChangeDependantStates();
    }

    /// <summary>
    /// Moves the local player to the camera's initial build position and tilts the camera 62
    /// degrees down; gizmo levels then adjust the player further. Nothing happens without a local
    /// player.
    /// </summary>
    static void SetupPlayerForConstruction() {
        PlayerCharacter player = PlayerCharacter.localInstance;
        if (player) {
            player.tr.position = SingleMonoBehaviour<CameraManager>.instance.InitBuildPos;
            SingleMonoBehaviour<CameraManager>.instance.SetInitBuildPos();
            SingleMonoBehaviour<CameraManager>.instance.transform.rotation = Quaternion.Euler(62f, 0f, 0f);
            if (SaveLoadManager.isLevelGizmo) {
                player.PlaceForGizmoLevel();
            }
        }
    }

    /// <summary>
    /// Scales the build grid from the voxel span, 50 voxels per unit of scale. For example, a span
    /// of 100 by 50 gives scales of 2 and 1, a plane scale of (20, 1, 10), corners at x ±100 and z
    /// ±50, and a texture tiling of (100, 50).
    /// </summary>
    public void UpdateGridScale(bool forceHide = false) {
        float gridScaleX  = (Grid.gridSpanInVoxelsX / 50f);
        float gridScaleZ  = (Grid.gridSpanInVoxelsZ / 50f);


        groundPlaneConstruction.transform.localScale = new Vector3(10f * gridScaleX, 1f, 10f * gridScaleZ);
        
        // This sets the square markers using real values.
        Vector2 gridCornerScale = new Vector2(100f * gridScaleX, 100f * gridScaleZ) / 2f;
        
        // Corners sit at half the 100-unit-per-scale width on each axis, symmetric about the
        // origin.
        gridCornerTL.transform.position = new Vector3(gridCornerScale.x,   0f,  gridCornerScale.y);
        gridCornerTR.transform.position = new Vector3(gridCornerScale.x,   0f, -gridCornerScale.y);
        gridCornerBL.transform.position = new Vector3(-gridCornerScale.x,  0f,  gridCornerScale.y);
        gridCornerBR.transform.position = new Vector3(-gridCornerScale.x, 0f, -gridCornerScale.y);
        
        
        float textureScaleX = 50f * gridScaleX;
        float textureScaleZ = 50f * gridScaleZ;
        groundPlaneConstruction.material.mainTextureScale = new Vector2(textureScaleX, textureScaleZ);

        // The plane's child objects show only in construction, outside personal Daldatec and gizmo
        // levels; forceHide also hides the plane and all four corners whatever the state.
        bool gridJuiceVisible = !NetworkManager.isPersonalDaldatec && !SaveLoadManager.isLevelGizmo && isStateConstruction;
        if (forceHide) {
            gridJuiceVisible = false;
            groundPlaneConstruction.GetComponent<MeshRenderer>().enabled = false;
            gridCornerTL.SetActive(false);
            gridCornerTR.SetActive(false);
            gridCornerBL.SetActive(false);
            gridCornerBR.SetActive(false);
        } else {
            groundPlaneConstruction.GetComponent<MeshRenderer>().enabled = isStateConstruction;
            gridCornerTL.SetActive(isStateConstruction);
            gridCornerTR.SetActive(isStateConstruction);
            gridCornerBL.SetActive(isStateConstruction);
            gridCornerBR.SetActive(isStateConstruction);
        }

        // Every direct child of the construction ground plane follows gridJuiceVisible.
        var children = groundPlaneConstruction.transform;
        var count    = children.childCount;
        for (int i = 0; i < count; i++) {
            children.GetChild(i).gameObject.SetActive(gridJuiceVisible);
        }
    }

    Action onEnterCommonsEvent;

    /// <summary>
    /// Stores one action to run the next time the commons init menus finish; it replaces any
    /// earlier action.
    /// </summary>
    public void UpdateOnEnterCommonsEvent(Action newEvent) {
        onEnterCommonsEvent = null;
        onEnterCommonsEvent = newEvent;
    }

    private TRoutine waitForCommonsInitMenusToHide = TRoutine.Null;
    /// <summary>
    /// Shows the enter-commons view at once so it waits behind other menus, updates the outpost
    /// selection, then starts a routine that waits until menuGameObject is inactive; a null menu
    /// makes the wait end immediately.
    /// </summary>
    public void WaitForMenusToHideToShowEnterNewCommonsView(GameObject menuGameObject) {
        SingleMonoBehaviour<EnterNewCommonsView>.instance.Show(); // Queue up the Enter Commons Popup behind menus

        // Make sure home base node is selected and latest set is active.
        OvermapManager.instance?.SetCurrentOutpostToCurrentOvermapNodeSelected();
        OvermapManager.instance?.UpdateHomeBaseNodes();

        Sequence seq = Sequence.Create(
            WaitForCommonsMenusToHideRoutine(menuGameObject));
        waitForCommonsInitMenusToHide = waitForCommonsInitMenusToHide.Restart(this, seq);
    }

    void ShowQuickMenuTutorial() {
    }

    TRoutine showCommonsRoutines = TRoutine.Null;

    /// <summary>
    /// Restarts the routine through the stored handle, so a new call takes the place of a pending
    /// run.
    /// </summary>
    public void ShowCommonsInitMenus() {
        showCommonsRoutines = showCommonsRoutines.Restart(this, ShowCommonsInitMenusRoutine());
    }

    /// <summary>
    /// Runs when a pre-lobby destruction state is entered. It advances tutorial targets and logs
    /// tutorial analytics from the match count, then waits a frame and shows exactly one follow-up:
    /// the queued action, the event banner, the login calendar, the inventory, rate-us, end-of-week
    /// or the enter view.
    /// </summary>
    public IEnumerator ShowCommonsInitMenusRoutine() {
        PersistantSingletonMonobehaviour<NUXManager>.instance.Enter();
        PersistantSingletonMonobehaviour<NUXManager>.instance.DoTutDialogue();

        // With more than one match played and PlayAssociation done, advancing to PlayAssociation2
        // with gizmo building also done logs the played event once per multiMatch flag; failing
        // that, it logs that the match was played early.
        if (LoginManager.player.matches > 1 && PersistantSingletonMonobehaviour<NUXManager>.instance.HasCompletedTarget(NUXTarget.PlayAssociation)) {
            if (PersistantSingletonMonobehaviour<NUXManager>.instance.TryAdvanceTarget(NUXTarget.PlayAssociation2) && PersistantSingletonMonobehaviour<NUXManager>.instance.HasCompletedTarget(NUXTarget.GizmoBuildAssociation)) {
                if (PlayerPrefs.GetInt(multiMatch, 0) < 1) {
                    UGen.GALogTutEvent("tut_9_tdm_played");
                    if (PlayerPrefs.GetInt(ConstructionManager.placedGunMount, 0) > 0) {
                        UGen.GALogTutEvent("tut_9c_PlayedWithGun");
                    }
                }
            }
            else {
                UGen.GALogTutEvent("tut_9b_tdm_playedEarly");
            }
        }
        // The first match played advances the PlayAssociation target and logs it once the advance
        // succeeds.
        if (LoginManager.player.matches > 0 && PersistantSingletonMonobehaviour<NUXManager>.instance.TryAdvanceTarget(NUXTarget.PlayAssociation)) {
            UGen.GALogTutEvent("tut_4_tdm_played");
        }

        // Playing several matches before finishing gizmo building is remembered in the multiMatch
        // pref, which later stops the tut_9 events above.
        if (LoginManager.player.matches > 1 && !PersistantSingletonMonobehaviour<NUXManager>.instance.HasCompletedTarget(NUXTarget.GizmoBuildAssociation)) {
            UGen.GALogEvent("MultiMatchesBeforeNUX");
            PlayerPrefs.SetInt(multiMatch, 1);
        }

       

        // Players still on voxel placement or build saving are moved on to the gizmo build target.
        if (PersistantSingletonMonobehaviour<NUXManager>.instance.target == NUXTarget.VoxelPlacementAssociation || PersistantSingletonMonobehaviour<NUXManager>.instance.target == NUXTarget.BuildSaveAssociation) {
            PersistantSingletonMonobehaviour<NUXManager>.instance.SetTarget(NUXTarget.GizmoBuildAssociation);
        }

        OpenInventoryIfReturningFromGizmoBuildState();

        // One frame is waited before choosing which window to show.
        yield return TRoutine.WaitFrames();
        // A stored enter action has top priority and is consumed so it runs only once.
        if (onEnterCommonsEvent != null) {
            onEnterCommonsEvent?.Invoke();
            onEnterCommonsEvent = null;
        }

        else if (SingleWindow<EventBanner>.instance.Show()) {
            WaitForMenusToHideToShowEnterNewCommonsView(SingleWindow<EventBanner>.instance.gameObject);
        }
        else {
            TokenRecord.CountFromType(TokenRecord.Type.bronze);
            // If the calendar does not show, an open inventory is waited on. Otherwise rate-us is
            // tried only when the match count rose since the last run; the enter view is queued
            // only when neither rate-us nor end-of-week showed.
            if (!SingleWindow<LoginCalendar>.instance.TryShow()) {
                if (SingleWindow<InventoryMenuController>.instance.IsOpen)
                {
                    WaitForMenusToHideToShowEnterNewCommonsView(SingleWindow<InventoryMenuController>.instance.gameObject);
                }

                else if ((LoginManager.player.matches <= prevMatches || !SingleWindow<RateUsMenu>.instance.TryShow())
                         && !SingleWindow<OutpostMiniGameEndOfWeek>.instance.TryShow())
                    WaitForMenusToHideToShowEnterNewCommonsView(null);
            }
        }

        if (SingleWindow<PersonalProfileView>.instance)
            SingleWindow<PersonalProfileView>.instance.profileView.GetPlayerForceFactor(LoginManager.ugid, true);
        SingleWindow<LevelUpScreen>.instance.TryShowGenericReward(false);
        // Saved so the next run can tell whether new matches were played before offering rate-us.
        prevMatches = LoginManager.player.matches;
    }

    /// <summary>
    /// Refreshes inventory alerts; a pending return from gizmo build is consumed and opens the
    /// gizmo view, and the return value reports whether that happened.
    /// </summary>
    bool OpenInventoryIfReturningFromGizmoBuildState() {
        SingleWindow<InventoryMenuController>.instance?.UpdateNewAlerts();
        if (InventoryManager.IsReturningFromGizmoBuild) {
            InventoryManager.IsReturningFromGizmoBuild = false;
            SingleWindow<InventoryMenuController>.instance?.PushGizmosView();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Yields nothing when menuGameObject is null; otherwise it waits until the object is inactive
    /// in the hierarchy.
    /// </summary>
    IEnumerator WaitForCommonsMenusToHideRoutine(GameObject menuGameObject) {
        if (menuGameObject != null)
            yield return TRoutine.WaitCondition(() => !menuGameObject.activeInHierarchy);
    }

    /// <summary>
    /// Runs the pre-start countdown, sets gameStarted, starts the race, then shows GO!, fills the
    /// gizmo meter and deploys the loadout for the local player, and finally starts the match
    /// prologue intro.
    /// </summary>
    IEnumerator DoStartCountdown() {
        SingleMonoBehaviour<MatchPrologue>.instance?.StartTextCountdown();

        // Preview, pre-lobby, tutorial, infection, personal Daldatec and AI test contexts skip the
        // countdown but still wait one frame.
        var skipCountdown = (isKindOfPreviewMode) || NetworkManager.isPreLobby || NetworkManager.isPreTutorial ||
                            ScoreManager.isTutorialLevel || ScoreManager.isInfection ||
                            NetworkManager.isPersonalDaldatec || NetworkManager.isAiTest;
        if (!skipCountdown) {
            // Normally the countdown lasts gameStartDelay seconds; races set the end to now, so
            // the loop below exits on its first pass without showing numbers.
            float  endTime = Time.time + gameStartDelay;
            if (ScoreManager.isRaceChallenge || ScoreManager.isRace) {
                endTime = Time.time;
            }
            int lastT     = 0;
            while (true) {
                // Remaining time is rounded up: with 3 seconds the display goes 3, 2, 1, each
                // change playing the tick sound. Reaching 0 updates the text without a sound, and
                // the loop breaks once Time.time passes the end.
                int cur = (endTime - Time.time).CeilToInt();
                if (cur != lastT) {
                    if (cur != 0)
                        MasterAudio.PlaySoundAndForget("matchCountdown");
                    lastT = cur;
                    SingleMonoBehaviour<MatchPrologue>.instance?.UpdateTextCountdown("Get Ready!\n" + cur, Color.white, 96);
                }
                if (Time.time >= endTime)
                    break;
                yield return null;
            }

            MasterAudio.PlaySoundAndForget("matchStart");
            if (!SettingsManager.isMusicMuted && SettingsManager.musicVolume > 0f)
                MasterAudio.PlaySoundAndForget("deathmatchStart");
        }
        else {
            // Even without a countdown, gameStarted is set one frame after entering destruction.
            yield return null; // at least have one frame delay
        }

        gameStarted = true;

        if (ScoreManager.isRace) {
            MiniGame.QuickMatchRace.instance.RaceStart();
        }

        // The GO! text, meter fill and one-second wait before resetting the gizmo timer happen
        // only with a local player; initial gizmos deploy only in an active match.
        if (PlayerCharacter.localInstance) {
                SingleMonoBehaviour<MatchPrologue>.instance?.UpdateTextCountdown("GO!", Color.green, 160);
                PlayerCharacter.localInstance.SetGizmoMeter(PlayerOrAi.gizmoMeterMax);
                if (isInActiveMatch) {
                    SingleMonoBehaviourAuto<GizmoLoadoutTray>.instance.DeployInitial();
                }
                yield return TRoutine.WaitSeconds(1f);
                PlayerCharacter.localInstance?.ResetGizmoTimer();
            }
        SingleMonoBehaviour<MatchPrologue>.instance?.StartMatchPrologueIntro(ScoreManager.gameMode);
	}

    /// <summary>
    /// Preview mode returns to building; other non-match contexts request the lobby; matches do
    /// nothing here.
    /// </summary>
    public void SetGameStateFromMatchToLobby() {
        if (waitForRestartPending) {
            return;
        }

        if (isPreviewMode) {
            SetGamestateFromPreviewToBuildWrapper();
        }
        else if (!NetworkManager.isMatch) {
            ConstructionManager.instance.CmdSetGameState(GameState.lobby, ScoreManager.gameMode, false);
        }
    }

    /// <summary>
    /// Requests construction with the current game mode and a false final flag, unlike the preview
    /// request.
    /// </summary>
    public void SetGamestateConstructionWrapper() {
        ConstructionManager.instance.CmdSetGameState(GameState.construction, ScoreManager.gameMode, false);
    }


    /// <summary>
    /// Only the master acts. An unsaved new level opens a save dialog instead of changing state,
    /// and AI deathmatch or capture-the-flag modes are mapped back to their player versions before
    /// the lobby is requested.
    /// </summary>
    public void SetGamestateLobbyWrapper() {
        if (PhotonNetwork.IsMasterClient) {
            if (SaveLoadManager.isLevelNew) {
                SingleModalContent<DialogBox>.instance.Open("Please save before entering Lobby.", SingleWindow<BuildModeMenuController>.instance.OpenSaveLevelOptions, "Save", null, "", false, null);
                return;
            }
            if (ScoreManager.gameMode == GameMode.ai_death_match) {
                ScoreManager.gameMode = GameMode.death_match;
            }
            if (ScoreManager.gameMode == GameMode.ai_capture_the_flag) {
                ScoreManager.gameMode = GameMode.capture_the_flag;
            }
            ConstructionManager.instance.CmdSetGameState(GameState.lobby, ScoreManager.gameMode, false);
        }
    }

    /// <summary>
    /// Master only: removes deployed gizmos, maps AI modes back to player modes, restarts the
    /// tutorial song, requests construction and reopens the room that entering preview closed.
    /// </summary>
    public void SetGamestateFromPreviewToBuildWrapper() {
        if (PhotonNetwork.IsMasterClient) {
            SaveLoadManager.RemoveDeployedGizmos();
            BellaRenAnalytics.Dispatch(BellaRenAnalytics.Trigger.BuildPreviewExit);
            if (ScoreManager.gameMode == GameMode.ai_death_match) {
                ScoreManager.gameMode = GameMode.death_match;
            }
            if (ScoreManager.gameMode == GameMode.ai_capture_the_flag) {
                ScoreManager.gameMode = GameMode.capture_the_flag;
            }
            SingleMonoBehaviour<MusicManager>.instance.Play(MusicManager.Song.tutorial);
            ConstructionManager.instance.CmdSetGameState(GameState.construction, ScoreManager.gameMode, false);
            PhotonNetwork.CurrentRoom.IsOpen = true;
        }
    }

    /// <summary>
    /// Master only: maps AI modes back to player modes, and with forceTimeTrial set a deathmatch
    /// becomes a time trial, e.g. ai_death_match becomes death_match and then time_trial.
    /// </summary>
    public void SetGamestateDestructionWrapper() {
        if (PhotonNetwork.IsMasterClient) {
            if (ScoreManager.gameMode == GameMode.ai_death_match) {
                ScoreManager.gameMode = GameMode.death_match;
            }
            if (ScoreManager.gameMode == GameMode.ai_capture_the_flag) {
                ScoreManager.gameMode = GameMode.capture_the_flag;
            }
            if (SettingBlockStatic.IsSet(SettingBlock.Setting.forceTimeTrial) && (ScoreManager.gameMode == GameMode.death_match)) {
                ScoreManager.gameMode = GameMode.time_trial;
            }

            ConstructionManager.instance.CmdSetGameState(GameState.destruction, ScoreManager.gameMode, false);
        }
    }
    /// <summary>
    /// The reverse mapping to AI modes; with forceTimeTrial set the mode becomes ai_time_trial
    /// whatever it was before.
    /// </summary>
    public void SetGamestateDestructionAIWrapper() {
        if (PhotonNetwork.IsMasterClient) {
            if (ScoreManager.gameMode == GameMode.death_match) {
                ScoreManager.gameMode = GameMode.ai_death_match;
            }
            if (ScoreManager.gameMode == GameMode.capture_the_flag) {
                ScoreManager.gameMode = GameMode.ai_capture_the_flag;
            }
            if (SettingBlockStatic.IsSet(SettingBlock.Setting.forceTimeTrial)) {
                ScoreManager.gameMode = GameMode.ai_time_trial;
            }

            ConstructionManager.instance.CmdSetGameState(GameState.destruction, ScoreManager.gameMode, false);
        }
    }

    /// <summary>
    /// Enters preview without the master check. The AI mode is computed in a local copy so
    /// ScoreManager.gameMode is left unchanged, the room is closed to joiners, and destruction is
    /// requested with the final flag set to true.
    /// </summary>
    public void SetGamestatePreviewWrapper() {
        SingleMonoBehaviour<MobileConstructionController>.instance?.SetBuildMode(BuildModeToggle.BuildMode.FirstPerson);

        if (PlayerCharacter.localInstance) {
            PlayerCharacter.localInstance.ForceOffFlight();
        }

        BellaRenAnalytics.Dispatch(BellaRenAnalytics.Trigger.BuildPreviewEnter);
        GameMode gm = ScoreManager.gameMode;
        if (gm == GameMode.death_match) {
            gm = GameMode.ai_death_match;
        }
        if (gm == GameMode.capture_the_flag) {
            gm = GameMode.ai_capture_the_flag;
        }

        SingleMonoBehaviour<MusicManager>.instance.Stop();
        PhotonNetwork.CurrentRoom.IsOpen = false;
        ConstructionManager.instance.CmdSetGameState(GameState.destruction, gm, true);
    }

    /// <summary>
    /// Shows the home base splash, then asks SaveLoadManager for the record and loads it in the
    /// callback.
    /// </summary>
    internal static void LoadPersonalDaldatec() {
        SingleMonoBehaviour<SplashScreen>.instance.SetStatus(LoadingScreenArtType.Homebase, "Launching Home Base");
        SingleMonoBehaviour<SplashScreen>.instance.FadeIn();
        SaveLoadManager.GetPersonalDaldatecRecord(lr => SaveLoadManager.LoadPersonalDaldatec(lr));
    }

    /// <summary>
    /// Same as LoadPersonalDaldatec, but it first moves the overmap camera to the home base and
    /// loads the current record.
    /// </summary>
    internal static void LoadCurrentPersonalDaldatec() {
        OvermapManager.instance?.SetOvermapCameraToHomeBasePosition();
        SingleMonoBehaviour<SplashScreen>.instance.SetStatus(LoadingScreenArtType.Homebase, "Launching Home Base");
        SingleMonoBehaviour<SplashScreen>.instance.FadeIn();
        SaveLoadManager.GetCurrentPersonalDaldatec(lr => SaveLoadManager.LoadPersonalDaldatec(lr));
    }

    /// <summary>
    /// Starts a full exit to another start mode. It tidies chat, input, selfie mode and Photon
    /// state, picks the splash text for the target, then runs ExitLevelCoroutine; isRestarting
    /// blocks re-entry and pauses Update until that coroutine clears it.
    /// </summary>
    public void ExitLevelToNewStartMode(StartMode nextStartMode) {
        if (isRestarting) {
            return;
        }

        isRestarting = true;

        BellaRenChat.MightChangeCommons();

        // Leaving a pre-lobby for anything but the menu saves a proxy position for the player;
        // going to the menu clears the avatar proxy instead.
        if (NetworkManager.isPreLobby && nextStartMode != StartMode.menu) {
            BellaRenFirebase.UpdatePlayerCommonsPosition(BellaRenChat.FindGoodProxyPosition());
        }
        else if (nextStartMode == StartMode.menu) {
            BellaRenFirebase.avatarProxyRef.Clear(true);
        }

        // If we exit a match, make sure we are no longer waiting for a match to be found.
        if (nextStartMode == StartMode.avatarCustomization || nextStartMode == StartMode.menuToGizmo) {
            NetworkManager.StopMatchmaking();
        }

        // State updates from Photon are disabled and prefs are saved before any teardown.
        PhotonNetwork.disableStateUpdates = true;
        PlayerPrefs.Save();
        ChatManager.instance.ClearWidgets();

        SelfieCameraController.selfieModeActive = false;
        SingleMonoBehaviour<CameraManager>.instance.SetSelfieMode(false);

        InteractButton.Set(null);
        UnityStandardAssets.CrossPlatformInput.CrossPlatformInputManager.ResetButtons();

        PersistantSingletonMonobehaviour<QuickMenuHelper>.instance?.visibilityControlledList.SetState(false);

        UGen.LogCrashlytics("ExitLevel " + NetworkManager.startMode + " => " + nextStartMode);

        // Any pending Photon connect is aborted before the coroutine leaves the room.
        NetworkManager.AbortPhotonConnect();

        switch (nextStartMode) {
            case StartMode.avatarCustomization:
                break;
            case StartMode.tinkering:
                break;
            default:
                MasterAudio.PlaySoundAndForget("exitLevel");
                break;
        }

        // Stops every coroutine on this component, including intro screens and init menu routines,
        // and the previous exit routine.
        StopAllCoroutines();
        exitToLevelTRoutine.Stop();

        SingleMonoBehaviour<OvermapView>.instance?.EnableHomeBaseVisitorNode(false);

        // Sets the loading splash per target; quickmatch modes and AI test also leave the match
        // queue, and a pre-lobby target syncs mail and achievements and words the splash by
        // outpost type.
        switch (nextStartMode) {
            case StartMode.overmap:
                SingleMonoBehaviour<SplashScreen>.instance.SetStatus(LoadingScreenArtType.Overmap,
                    "Launching Quirkiverse Map");
                break;
            case StartMode.avatarCustomization:
                SingleMonoBehaviour<SplashScreen>.instance.SetStatus(LoadingScreenArtType.Avatar,
                    "Launching Avatar");
                break;
            case StartMode.timeTrial:
            case StartMode.timeTrialAi:
                SingleMonoBehaviour<SplashScreen>.instance.SetStatus(LoadingScreenArtType.Battle,
                    "Launching Battle");
                SingleMonoBehaviourAuto<MatchQueue>.instance.Exit();
                break;
            case StartMode.playground:
                SingleMonoBehaviour<SplashScreen>.instance.SetStatus(LoadingScreenArtType.Playground,
                    "Launching Playground");
                SingleMonoBehaviourAuto<MatchQueue>.instance.Exit();
                break;
            case StartMode.race:
                SingleMonoBehaviour<SplashScreen>.instance.SetStatus(LoadingScreenArtType.Race,
                    "Launching Race");
                SingleMonoBehaviourAuto<MatchQueue>.instance.Exit();
                break;
            case StartMode.raceChallenge: {
                SingleMonoBehaviour<SplashScreen>.instance.SetStatus(LoadingScreenArtType.Race,
                    "Launching Race Challenge");
                break;
            }
            case StartMode.aiTest:
                string levelName = NetworkManager.MenuToLevelRef.nameWithoutInst;
                SingleMonoBehaviour<SplashScreen>.instance.SetStatus(LoadingScreenArtType.Battle,
                    "Launching AI Test Lab: " + levelName);
                SingleMonoBehaviourAuto<MatchQueue>.instance.Exit();
                break;
            case StartMode.preLobby:
                SingleWindow<MailboxManager>.instance.SyncWithServer();
                SingleWindow<PersonalProfileView>.instance.achievementView.RefreshFromServer();
                SingleMonoBehaviour<SplashScreen>.instance.FadeIn();
                // The outpost suffix is added whenever the current outpost is not the commons one.
                if (IsDiscoveryOutpost)
                    SingleMonoBehaviour<SplashScreen>.instance.SetStatus(LoadingScreenArtType.FindersFalls,
                        "Launching to " + CurrentCommonsName + 
                        (!IsCommonsOutpost ? " Outpost" : string.Empty));
                else if (IsPvPOutpost)
                    SingleMonoBehaviour<SplashScreen>.instance.SetStatus(LoadingScreenArtType.BackyardBrawl,
                        "Launching to " + CurrentCommonsName + 
                        (!IsCommonsOutpost ? " Outpost" : string.Empty));
                else if (IsMovementOutpost)
                    SingleMonoBehaviour<SplashScreen>.instance.SetStatus(LoadingScreenArtType.GizmoSpeedway,
                        "Launching to " + CurrentCommonsName + 
                        (!IsCommonsOutpost ? " Outpost" : string.Empty));
                else
                    SingleMonoBehaviour<SplashScreen>.instance.SetStatus(LoadingScreenArtType.Commons,
                        "Launching to " + CurrentCommonsName + 
                        (!IsCommonsOutpost ? " Outpost" : string.Empty));
                break;
            case StartMode.personalDaldatec:
                SingleMonoBehaviour<SplashScreen>.instance.FadeIn();
                SingleMonoBehaviour<SplashScreen>.instance.SetStatus(LoadingScreenArtType.Homebase,
                    "Launching Home Base");
                // Visiting a home base the player does not own adds one to the visited metric.
                if (!NetworkManager.ownsLevel) {
                    ProgressionDataManager.SyncAggregateMetricWithServer(ProgressionMetric.HomebasesVisited, 1);
                }
                break;
            default:
                SingleMonoBehaviour<SplashScreen>.instance.SetStatus(LoadingScreenArtType.Build, "Launching Build");
                break;
        }

        gameStarted = false;
        // When going to the menu from inside a room, the match id is kept for sharing.
        if (nextStartMode == StartMode.menu && PhotonNetwork.InRoom) {
            lastPlayedMatch = PhotonProps.GetMatchId(PhotonNetwork.CurrentRoom);
        }

        SingleMonoBehaviour<SplashScreen>.instance.FadeIn();
        // The splash is faded in before the exit routine starts, so the teardown happens behind
        // it.
        exitToLevelTRoutine = TRoutine.Start(ExitLevelCoroutine(nextStartMode));
        FindersFallsBee.FlushPool();
    }

    /// <summary>
    /// Re-enters the current start mode through a full exit and restart.
    /// </summary>
    public void ExitToCurrentMode() {
        ExitLevelToNewStartMode(NetworkManager.startMode);
    }

    public void ExitToTimeTrial() {
        if (NetworkManager.isPreLobby) {
            BellaRenAnalytics.Dispatch(BellaRenAnalytics.Trigger.QuickMatchPVP);
        }

        FirstTimeUserExperience.CompleteQuickmatch();
        ExitLevelToNewStartMode(StartMode.timeTrial);
    }

    public void ExitToPlayground() {
        if (NetworkManager.isPreLobby) {
            UGen.GALogEvent("QuickMatchPlayground");
        }

        FirstTimeUserExperience.CompleteQuickmatch();
        ExitLevelToNewStartMode(StartMode.playground);
    }

    public void ExitToRace() {
        FirstTimeUserExperience.CompleteQuickmatch();
        ExitLevelToNewStartMode(StartMode.race);
    }

    public void ExitToRaceChallenge() {
        FirstTimeUserExperience.CompleteQuickmatch();
        ExitLevelToNewStartMode(StartMode.raceChallenge);
    }

    public void ExitToTimeTrialAi() {
        if (NetworkManager.isPreLobby) {
            BellaRenAnalytics.Dispatch(BellaRenAnalytics.Trigger.QuickMatchPVE);
        }

        ExitLevelToNewStartMode(StartMode.timeTrialAi);
    }

    public void ExitToJoinLevel() {
        UserMetricsManager.joinedMatchViaPlayer = true;
        ExitLevelToNewStartMode(StartMode.joinLevel);
    }

    /// <summary>
    /// Unlike the other exit methods this does not leave the level; it records the join source and
    /// pushes the play terminal.
    /// </summary>
    public void ExitToJoinRankedPlay() {
        UserMetricsManager.joinedMatchViaPlayer = true;
        UGen.GALogEvent("quickMatchEnterViaPlayer");
        SingleWindow<PlayTerminal>.instance.Push(false);
    }

    /// <summary>
    /// Stores the level reference and the construction flag on NetworkManager for the restart to
    /// read, then exits to menuToLevel.
    /// </summary>
    public void LoadLevelFromCommons(LevelRef levelRef, bool isConstruction, VoxelType previousKiosk = VoxelType.invalid) {
        NetworkManager.SetMenuToLevelRef(levelRef);
        NetworkManager.menuToLevelIsConstruction = isConstruction;
        ExitLevelToNewStartMode(StartMode.menuToLevel);
    }

    public void LoadAiTestFromCommons(LevelRef levelRef, bool isConstruction) {
        NetworkManager.SetMenuToLevelRef(levelRef);
        NetworkManager.menuToLevelIsConstruction = isConstruction;
        ExitLevelToNewStartMode(StartMode.aiTest);
    }

    public void LoadRaceChallengeLevelFromCommons(LevelId levelRef) {
        NetworkManager.SetMenuToLevelRef(new LevelRef(levelRef));
        NetworkManager.menuToLevelIsConstruction = false;
        ExitLevelToNewStartMode(StartMode.raceChallenge);
    }

    public void LoadGizmo(LevelId gizmoRef) {
        NetworkManager.SetMenuToGizmoRef(gizmoRef);
        ExitLevelToNewStartMode(StartMode.menuToGizmo);
    }

    public void LoadLevelFromBackup(LevelRef levelRef, bool isConstruction, VoxelType previousKiosk = VoxelType.invalid) {
        NetworkManager.SetMenuToLevelRef(levelRef, isBackup: true);
        NetworkManager.menuToLevelIsConstruction = isConstruction;
        ExitLevelToNewStartMode(StartMode.menuToLevel);
    }

    /// <summary>
    /// True when the last entry was a personal Daldatec and the current start mode is neither that
    /// nor menu; ExitToPreLobby then loads the home base instead.
    /// </summary>
    bool DoLoadPQ {
        get {
            return NetworkManager.lastEntryMode == StartMode.personalDaldatec && NetworkManager.startMode != StartMode.personalDaldatec && NetworkManager.startMode != StartMode.menu;
        }
    }

    /// <summary>
    /// In a tutorial the active level is remembered so the settings flow can return to it;
    /// otherwise the prior level is cleared.
    /// </summary>
    public void ExitToSettingsMenu() {
        if (NetworkManager.isTutorial) {
            NetworkManager.settingsMenuPriorLevel = SaveLoadManager.active;
        } else {
            NetworkManager.settingsMenuPriorLevel = null;
        }
        ExitLevelToNewStartMode(StartMode.avatarCustomization);
    }

    public void ExitToTinkeringMenu() {
        if (NetworkManager.isTutorial) {
            NetworkManager.settingsMenuPriorLevel = SaveLoadManager.active;
        } else {
            NetworkManager.settingsMenuPriorLevel = null;
        }
        ExitLevelToNewStartMode(StartMode.tinkering);
    }

    /// <summary>
    /// During overmap startup this goes to the commons outpost instead of the overmap.
    /// </summary>
    public void ExitToOvermap() {
        if (OvermapManager.IsStartup)
            ExitToOutpost(OvermapOutpostType.Commons);
        else 
            ExitLevelToNewStartMode(StartMode.overmap);
    }
    
    /// <summary>
    /// Used for cross commons navigation
    /// </summary>
    public void ExitToOutpost(OvermapOutpostType type) {
        // Switches lobby by id through NetworkManager rather than through ExitLevelToNewStartMode.
        NetworkManager.SetLobbyId(UGen.LobbyId(type), true, false);
    }
    
    /// <summary>
    /// Stops or closes matchmaking for matches; a quickmatch in a PvP outpost switches the lobby
    /// without loading, to Discovery once Commons is unlocked and to Movement otherwise.
    /// </summary>
    public void ExitToPreLobby() {
        if (NetworkManager.isMatch) {
            if (NetworkManager.isMatchmaking) {
                NetworkManager.StopMatchmaking();
            } else {
                NetworkManager.CloseOpenMatchMakingToken();
            }
        }
        
        if (NetworkManager.isQuickmatch && BackyardBrawlUtils.IsPvP(NetworkManager.currentOutpostType)) {
            NetworkManager.SetLobbyIdNoLoad(ProgressionFeatureManager.CheckIfOutpostUnlocked(OvermapOutpostType.Commons) 
                    ? OvermapOutpostType.Discovery 
                    : OvermapOutpostType.Movement);
        }
        
        // Handle exit to personalDaldatec here
        if (DoLoadPQ) {
            // Returning from a visit started from a personal Daldatec goes back there instead of
            // the pre-lobby.
            LoadCurrentPersonalDaldatec();
        }
        else {
            ExitLevelToNewStartMode(StartMode.preLobby);
        }
    }

    public void ExitToAdminIndexMenu() {
        ExitLevelToNewStartMode(StartMode.adminIndex);
    }

    public void ExitFromSettingsMenu() {
        ExitToPreLobby();
    }

    public static void Quit() {
        StatisticsManager.Quit();
    }

    /// <summary>
    /// Teardown and restart. It drops to earlyMenus, leaves the room, waits, clears level data, and
    /// waits until Photon finishes leaving. It stops without restarting if the connection was lost;
    /// otherwise it sets the start mode and waits for remote config before restarting networking.
    /// </summary>
    IEnumerator ExitLevelCoroutine(StartMode nextStartMode) {
        bool wasConnected = PhotonNetwork.IsConnected;

        // Dropping to earlyMenus first runs SetGameState's exit hooks for the old state and
        // destroys owned AIs while still in the room.
        SetGameState(GameState.earlyMenus);

        MemoryManager.mightHaveUnusedResourcesCounter += 20;

        NetworkManager.PreparePhotonForModerateWork();

        // Wait for request to leave the room to complete.
        ExitRoomFromMatchEnd();
        yield return null;

        // A connection that was up before leaving but is gone now means a lost connection.
        bool lostConnection = wasConnected && !PhotonNetwork.IsConnected;

        LoginManager.FlushUserMeta();
        SkidMarkManager.Clear();
        // reset offset for instruction voxels.
        TutorialInstructionVoxel.buildTutorialOffset = 0;

        SingleMonoBehaviour<UndoStack>.instance.Clear();

        PathUpdateManager.LevelFinished();

        CleanupBuffsAndCoins();

        // Cleared so SetGameStateFromMatchToLobby works again after the restart.
        waitForRestartPending = false;

        CameraManager.LockMouse(false);

        if (SingleMonoBehaviour<ConstructionGameStateManager>.instance) {
            SingleMonoBehaviour<ConstructionGameStateManager>.instance.Reset();
        }

        // When still connected an extra frame is waited before proxies and the active level are
        // cleared.
        if (!lostConnection) {
            yield return null;
        }

        BellaRenChat.RemoveAllProxies();

        SaveLoadManager.active = null;

        // Wait for photon load balancing to fully finish exiting a room, because the next scene load
        // needs it to go back to the main hall or whatnot.
        while (PhotonNetwork.NetworkClientState == ClientState.Leaving) {
            yield return null;
        }

        // Connection loss is checked again after leaving completes; in that case isRestarting is
        // cleared and the restart is abandoned, leaving the game in earlyMenus.
        lostConnection |= wasConnected && !PhotonNetwork.IsConnected;
        if (lostConnection) {
            isRestarting = false;
            yield break;
        }

        // The new start mode is set only after leaving succeeded, so a lost connection keeps the
        // old one.
        NetworkManager.SetStartMode(nextStartMode);

        // Restart waits for Firebase remote config, polling once per frame.
        while (!BellaRenFirebase.remoteConfigInitialized) {
            yield return null;
        }

        // isRestarting is cleared only after Restart, so Update and further exits stay blocked
        // until here.
        NetworkManager.instance.Restart();
        isRestarting = false;
        LoginManager.instance.DoSessionStartup();

        UIManager.Refresh();
    }

    /// <summary>
    /// Spawns the local avatar through Photon; a second call logs an error but still instantiates.
    /// </summary>
    public static GameObject InstantiateAvatar(Vector3 position, Quaternion orientation) {
        if (PlayerCharacter.localInstance) {
            Debug.LogError("Instantiate Avatar called more than once");
        }

        BodyType bodyPref = BodyType.Curvy; //BodyType.Curvy is the 0 default
        if (LoginManager.character.appearance != null) {
            bodyPref = (BodyType)LoginManager.character.appearance.bodyType;
        }

        // The curvy body type uses the PlayerCharacterFemale prefab and any other type uses
        // PlayerCharacter.
        return PhotonNetwork.Instantiate((bodyPref == BodyType.Curvy ? "PlayerCharacterFemale" : "PlayerCharacter"), position, orientation, 0);
    }

    /// <summary>
    /// In construction or destruction, once per 60 seconds of game time adds one unit to the
    /// building or playing metric; other states do nothing.
    /// </summary>
    private void UpdateStateBasedTimeMonitoring() {
        int gameStateFlags = (gameState == GameState.construction || gameState == GameState.destruction) ? 1 : 0;
        if (gameStateFlags == 0)
            return;

        // Also resets the shared timestamp that UpdateTimePlaying compares against.
        if (Time.time - _lastRegulationTimeLogged >= 60f) {
            if (gameState == GameState.construction)
                ProgressionDataManager.SyncAggregateMetricWithServer(ProgressionMetric.TimeSpentBuilding, 1);
            if (gameState == GameState.destruction) {
                 ProgressionDataManager.SyncAggregateMetricWithServer(ProgressionMetric.TimeSpentPlaying, 1);
            }

            _lastRegulationTimeLogged = Time.time;
        }
    }

    /// <summary>
    /// Logs TimeBuilding in construction and TimePlaying otherwise when the interval has passed
    /// since the shared timestamp.
    /// </summary>
    private void UpdateTimePlaying() {
        float regulationInterval = 900f; // Every 15 minites.
        if ((Time.time - _lastRegulationTimeLogged) >= regulationInterval) {
            UGen.GALogEvent((gameState == GameState.construction) ? "TimeBuilding" : "TimePlaying");
            _lastRegulationTimeLogged = Time.time;
        }
    }

    public static void ShowYouAreDeadMenu(string message = null) { }

    private float _lastRegulationTimeLogged;

    /// <summary>
    /// Refreshes health bars for every player or AI that has one; SetGameState calls it on entering
    /// destruction.
    /// </summary>
    public void RefreshHealthbars() {
        foreach (PlayerOrAi p in PlayerOrAi.all) {
            if (p.healthbar != null)
                p.healthbar.Refresh();
        }
    }
    int prevMatches;
    const float SPAWN_UP_BIAS = 2f;

    /// <summary>
    /// Rampage uses the match intro. Race or playground uses the playground intro only when that
    /// window is not already active, and otherwise falls through the rest of the chain. Race
    /// challenge and AI test go straight to destruction, the race challenge also starting its game,
    /// and all other modes use the match intro.
    /// </summary>
    public void StartMatchIntroScreen() {
        if (ScoreManager.isRampage) {
            StartCoroutine(DoMatchIntroScreen());
        } else if ((ScoreManager.isRace || ScoreManager.isPlayground) && !SingleWindow<PlaygroundFlowStart>.instance.isActiveAndEnabled) {
            StartCoroutine(DoPlaygroundIntroScreen());
        } else if (ScoreManager.isRaceChallenge) {
            SetGamestateDestructionWrapper();
            MiniGame.ChallengeRace.instance.GameStart();
        } else if (ScoreManager.isAiTest)  {
            SetGamestateDestructionWrapper();
        }else {
            StartCoroutine(DoMatchIntroScreen());
        }
    }

    /// <summary>
    /// Hands the intro window the end time, fades out the splash, shows the window and waits on
    /// SetMatchInfo, which gets SetGamestateDestructionWrapper as its callback.
    /// </summary>
    IEnumerator DoPlaygroundIntroScreen() {
        float endTime = Time.time + introScreenDuration;
        SingleMonoBehaviour<SplashScreen>.instance.FadeOut();

        PlaygroundFlowStart intro = SingleWindow<PlaygroundFlowStart>.instance;
        intro.SetTimer(endTime);
        intro.Push(false);

        yield return intro.SetMatchInfo(SetGamestateDestructionWrapper);
    }

    /// <summary>
    /// Same flow as the playground intro but with the PregameMultiplayer window, which the lobby
    /// branch of Update watches for force starting.
    /// </summary>
    IEnumerator DoMatchIntroScreen() {
        float endTime = Time.time + introScreenDuration;
        SingleMonoBehaviour<SplashScreen>.instance.FadeOut();

        PregameMultiplayer intro = SingleWindow<PregameMultiplayer>.instance;
        intro.SetTimer(endTime);
        intro.Push(false);

        yield return intro.SetMatchInfo(SetGamestateDestructionWrapper);
    }

    /// <summary>
    /// Escape handling: with the menu on, it pops windows from the top while each allows escape and
    /// turns the menu off once the stack is empty; with the menu off, it pushes the base window. On
    /// the overmap the base window is cleared first.
    /// </summary>
    public void EscapeMenu() {
        if (OvermapManager.IsOverMapVisible || NetworkManager.isOvermap) {
            windowBase = null;
        }

        // Stops at the first window that does not allow escape, leaving it and everything under it
        // open.
        if (menuOn) {
            while (WindowManager.stack.Count > 0) {
                Window window = WindowExtensions.PeekWindow(WindowManager.stack);
                if (!window.escapePopsThis)
                    break;
                window.Pop();
            }

            if (WindowManager.stack.Count < 1) {
                SetMenuOn(false);
            }

        }
        else if (windowBase != null) {
            WindowManager.WindowPushThenSetMenuOn(windowBase.GetComponent<Window>());
        }

    }

    public void TurnOffMenus() {
        if (menuOn) {
            SetMenuOn(false);
        }
    }

    /// <summary>
    /// Same-value calls are ignored, so the UI refresh runs only on a real change.
    /// </summary>
    public void SetMenuOn(bool on) {
        if (menuOn == on) {
            return;
        }
            
        menuOn = on;

        UIManager.Refresh();
    }

    /// <summary>
    /// Stores the next time that swipes should be allowed.
    /// </summary>
    private static float nextSwipe = 0f;

    /// <summary>
    /// This function checks if there is a valid swipe.
    /// The summed finger movement along the direction must exceed 7 units per finger.
    /// Swipes must also be separated by at least 4 seconds.
    /// </summary>
    /// <param name="touchCount">Number of fingers in the swipe.</param>
    /// <param name="direction">A Vector2 such that (1, 0) means right, (0, 1) means up, (-1, 0) means left, etc.</param>
    public static bool CheckSwipe(int touchCount, Vector2 direction) {
        // Rejects any swipe within 4 seconds of the last accepted one, and any frame whose finger
        // count differs from touchCount.
        if (Time.time <= nextSwipe) {
            return false;
        }

        int pinches = Input.touchCount;

        if (pinches != touchCount) {
            return false;
        }

        Vector2 swipeDelta = new Vector2(0f, 0f);
        for (int i = 0; i < touchCount; i++){
            Touch touch = Input.GetTouch(i);
            swipeDelta += touch.deltaPosition;
        }
        
        // The threshold grows with the finger count: two fingers need a value above 14. Passing it
        // stamps the 4 second cooldown.
        if (UGen.Dot(swipeDelta, direction) > touchCount * 7) {
            nextSwipe = Time.time + 4f;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the time in seconds since the last round's network timer reset.
    /// </summary>
    internal static float GetTimeSinceMatchStart() {
        // Reads the time from the current room's properties, so it needs the client to be in a
        // room.
        return PhotonProps.GetTimeSinceMatchStart(PhotonNetwork.CurrentRoom);
    }

    /// <summary>
    /// Searches the active level's direct children from last to first for one at this position;
    /// Unity's Vector3 equality treats nearly equal positions as equal. Returns null when none
    /// matches.
    /// </summary>
    public GameObject FindVoxel(Vector3 position) {
        Transform trans = (isStateDestruction ? DestructionGameStateManager.level : ConstructionGameStateManager.level).transform;
        int i = trans.childCount;

        while (--i >= 0) {
            if (trans.GetChild(i).position == position) {
                return trans.GetChild(i).gameObject;
            }
        }

        return null;
    }

    /// <summary>
    /// Polls once per frame until the state is construction, lobby or destruction, then assigns the
    /// remote player a team.
    /// </summary>
    public IEnumerator ChooseTeamForRemotePlayerWhenReady(Player player) {
        while (true) {
            if (isStateConstructionOrLobby || isStateDestruction) {
                break;
            }

            yield return null;
        }

        Team.ChooseTeamForPlayer(player);
    }

    /// <summary>
    /// PlayerPrefs key storing whether several matches were played before gizmo building was
    /// completed.
    /// </summary>
    public static string multiMatch = "multiMatchKey";

    /// <summary>
    /// Picks the local player's spawn pose. Pre-lobby commons spaces use an entry portal or a saved
    /// position hint; otherwise the team marker, then home base, PvP or built-in spawn points.
    /// Rigidbody and gizmo are synced to the result.
    /// </summary>
    public static void PlacePlayerNearFlag(float yOffset = 0f) {
        PlayerCharacter player = PlayerCharacter.localInstance;
        if (player == null) {
            return;
        }
        Vector3[] markers = Team.GetMarkers();

        bool hasOvermapSpawnPoint = false;
        // Portal and hint spawns apply only in pre-lobby spaces that are neither PvP nor the
        // Movement outpost.
        if (NetworkManager.isPreLobby && !BackyardBrawlUtils.IsPvP(NetworkManager.currentOutpostType) && NetworkManager.currentOutpostType != OvermapOutpostType.Movement) {
            if (NetworkManager.commonsEntryPortal != -1) {
                var portalList = (isStateConstruction ? ConstructionGameStateManager.FindVoxelsOfType(VoxelType.commonsPortal) : DestructionGameStateManager.FindVoxelsOfType(VoxelType.commonsPortal));
                // An out-of-range portal index falls through to marker placement; either way the
                // index is reset to -1 so it is used once.
                if (portalList.Count > NetworkManager.commonsEntryPortal) { 
                    VoxelData portal = portalList[NetworkManager.commonsEntryPortal];
                    hasOvermapSpawnPoint = true;

                    player.tr.position = portal.transform.TransformPoint(0f, 2f + yOffset, 2f);
                    player.tr.rotation = portal.transform.rotation;
                }
                NetworkManager.commonsEntryPortal = -1;
            } else if (NetworkManager.commonsInstance == BellaRenChat.instanceOfCommonsPositionHint) {
                // The saved commons position applies only when it was stored for this same commons
                // instance.
                hasOvermapSpawnPoint = true;
                player.tr.position = BellaRenChat.commonsPositionHint;
            }
        }

        if (!hasOvermapSpawnPoint) {
            // A team marker is used only when the marker array has an entry for the player's team
            // index.
            if (markers != null && markers.Length > player.team) {
                Vector3 newPosition = markers[player.team];

                // Set facing
                if (player.team < Team.GetMarkerVoxels().Length) {
                    // Facing comes from the marker voxel when one exists for the team.
                    player.tr.rotation = Team.GetMarkerVoxels()[player.team].transform.rotation;
                }

                // Randomize spawn point in Deathmatch / race, and offset the position
                Vector3 offsetPosition = newPosition;
                if (NetworkManager.isRace) {
                    var index = PhotonNetwork.PlayerList.IndexOf(PhotonNetwork.LocalPlayer);
                    // Race grid: even indices get x = -2, odd get x = 4, and rows step 6 in z.
                    // Index 0 gives (-2, 0, -6), index 3 gives (4, 0, 0), index 4 gives (-2, 0,
                    // 6), all rotated by the player's facing.
                    var offset = new  Vector3((index & 1) == 0 ? -3 + 1: 3 + 1, 0f, (index / 2 - 1) * 6);
                    offsetPosition += player.tr.rotation * offset;
                } else {
                    // Other modes spread players onto a circle of radius 2 around the marker, and
                    // every case is lifted 2 units.
                    var circle = Random.insideUnitCircle.normalized * 2f;
                    offsetPosition.x += circle.x;
                    offsetPosition.z += circle.y; 
                }
                offsetPosition.y += 2f;
                player.tr.position = offsetPosition;

            } else if (NetworkManager.isPersonalDaldatec) {
                player.tr.position = GetBuiltInSpawnPoint();
            } else if (IsPvPOutpost) {
                // In a PvP outpost the player spawns at a random point from the OneWaySphere and
                // faces a point 40 units below the leaderboard.
                player.tr.position = SingleMonoBehaviour<OneWaySphere>.instance.GetRandomPosition();
                Vector3      Adjust   = UnityEngine.Vector3.up * -40f;
                Quaternion   frontRot = Quaternion.LookRotation((((Component)LeaderboardLegends.instance).transform.position + Adjust -  (player).transform.position).normalized);
                // Pitch is stored as the euler x minus 360, and only the yaw goes onto the
                // transform.
                player.viewPitch = frontRot.eulerAngles.x - 360f;
                ((Component)player).transform.eulerAngles = new Vector3(0f, frontRot.eulerAngles.y, 0f);

            } else {
                player.tr.position = GetBuiltInSpawnPoint();
            }
        }

        Vector3 playerPosition = player.tr.position;
        Quaternion playerOrientation = player.tr.rotation;

        // In a race, a previous goal overrides the position but keeps the rotation chosen above.
        if (NetworkManager.isRace) {
            if(RaceGoalManager.instance.PreviousGoal != null ) {
                playerPosition = RaceGoalManager.instance.PreviousGoal.transform.position;
            }
        }

        // Rigidbody pose and any gizmo are set to the same position and rotation as the transform.
        player.rb.position = playerPosition;
        player.rb.rotation = playerOrientation;

        var gizmo = player.GetGizmo();
        if (gizmo) {
            gizmo.transform.position = playerPosition;
            gizmo.transform.rotation = playerOrientation;
            gizmo.rb.position = playerPosition;
            gizmo.rb.rotation = playerOrientation;
        }
    }

    /// <summary>
    /// Places the local player on the first race mini-game start voxel, 2 units up and facing its
    /// forward; without a player or a start voxel nothing moves.
    /// </summary>
    public static void PlacePlayerInMinigameStartArea(float yOffset = 0f) {
        PlayerCharacter player = PlayerCharacter.localInstance;
        if (player == null) {
            return;
        }

        List<VoxelData> startSquare = DestructionGameStateManager.FindVoxelsOfType(VoxelType.raceMiniGameStart);
        
        if (startSquare == null || startSquare.Count <= 0) {
            return;
        }

        var startPos = startSquare[0].transform.position;
        startPos.y += 2f;
        player.tr.position = startPos;
        player.transform.rotation = Quaternion.LookRotation(startSquare[0].transform.forward);

        Vector3 playerPosition = player.tr.position;
        Quaternion playerOrientation = player.tr.rotation;

        player.rb.position = playerPosition;
        player.rb.rotation = playerOrientation;

        var gizmo = player.GetGizmo();
        if (gizmo) {
            gizmo.transform.position = playerPosition;
            gizmo.transform.rotation = playerOrientation;
            gizmo.rb.position = playerPosition;
            gizmo.rb.rotation = playerOrientation;
        }
    }

    /// <summary>
    /// Returns the position of a spawn point in the construction area.
    /// </summary>
    internal static Vector3 GetBuiltInSpawnPoint() {
        // Picks a random object tagged SpawnPoint, jitters it up to 8 units on x and z, raises it
        // 2 units, then lets GetElevatedValidPosition lift it out of blocks.
        var randomSpawnPoint = UGen.SelectRandom<GameObject>(GameObject.FindGameObjectsWithTag("SpawnPoint"));
        return GetElevatedValidPosition(new Vector3(randomSpawnPoint.transform.position.x + Random.Range(-8f,8f), randomSpawnPoint.transform.position.y + 2f, randomSpawnPoint.transform.position.z + Random.Range(-8f, 8f)));
    }

    /// <summary>
    /// Returns the position of a spawn point in the daldatec area.
    /// </summary>
    internal static Vector3 GetPQSpawnPoint() {
        // Same as GetBuiltInSpawnPoint but using objects tagged HomeSpawnPoint.
        var randomSpawnPoint = UGen.SelectRandom<GameObject>(GameObject.FindGameObjectsWithTag("HomeSpawnPoint"));
        return GetElevatedValidPosition(new Vector3(randomSpawnPoint.transform.position.x + Random.Range(-8f,8f), randomSpawnPoint.transform.position.y + 2f, randomSpawnPoint.transform.position.z + Random.Range(-8f, 8f)));
    }

    /// <summary>
    /// This method will check to see if a player can fit into pos. If the spot is taken. It
    /// will travel up the y axis and place you on top of the highest piece to prevent you from
    /// spawning inside of a block.
    /// </summary>
    public static Vector3 GetElevatedValidPosition(Vector3 pos) {
        // Tests a sphere of radius 0.875 against the construction layers, ignoring triggers.
        int layerMask = Layer.constructionLayersMask;
        var colliders = Physics.OverlapSphere(pos, 0.875f, layerMask, QueryTriggerInteraction.Ignore);

        if (colliders.Length != 0) {
            var startY = pos;
            startY.y = 128f;
            // When blocked, it casts the sphere down from y = 128 for 128 units and returns the
            // contact point; a point at (10, 5, 10) inside a block topped at y = 8 comes back near
            // y = 8. A miss returns the original position.
            if (Physics.SphereCast(startY, 0.875f, Vector3.down, out RaycastHit hit, 128f, layerMask)) {
                return hit.point;
            }
        }

        return pos;
    }

    /// <summary>
    /// This method will check to see if a player can fit into pos. If the spot is taken. It
    /// will travel up the y axis  until it won't overlap, this method has no memory or way to
    /// check the integrity of the new position.
    /// </summary>
    public static Vector3 GetElevatedValidPositionWithNoRaycast(Vector3 pos, float yOffset = 2f) {
        // Recursively raises pos by yOffset until the 0.875 sphere no longer overlaps; yOffset
        // must be positive for the recursion to end. With the default 2 a start at y = 1 goes 3,
        // 5, 7 and so on until it is clear.
        int layerMask = Layer.constructionLayersMask;
        var colliders = Physics.OverlapSphere(pos, 0.875f, layerMask, QueryTriggerInteraction.Ignore);

        if (colliders.Length != 0) {
            pos.y += yOffset;
            pos =  GetElevatedValidPositionWithNoRaycast(pos, yOffset);
        }

        return pos;
    }
}
