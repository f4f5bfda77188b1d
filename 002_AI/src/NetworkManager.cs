/*
 * Manages the Photon connection and the room lifecycle. It picks a server region and transport,
 * connects, decides which room instance to join for the current start mode, and reacts to Photon's
 * connection, matchmaking and in-room callbacks. A room name is a one-character prefix plus a
 * number (or, offline, a level name), and many static helpers classify sessions by that prefix.
 * DoPhotonConnect is the main path: it waits for login and settings, connects, resolves a LevelRef
 * for startMode, stores it in SaveLoadManager.active and then joins or creates the room. Static
 * state such as startMode, commonsInstance, the matchmaking pools and isRecoveringFromLostPhoton
 * is shared between these coroutines and the callbacks, and room player counts and level ids are
 * mirrored to a remote store so other clients can find open rooms.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using ExitGames.Client.Photon;
using MiniGame;
using Newtonsoft.Json;
using Photon.Pun;
using Photon.Realtime;
using EvviNex;
using UI.Systems.Social;
using UI.Systems.Social.Chat;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Registered with Photon as the target for connection, matchmaking and in-room callbacks. Most
/// members are static and reach the component through instance, which Awake sets.
/// </summary>
public sealed class NetworkManager : PhotonMonoBehaviour, IConnectionCallbacks, IMatchmakingCallbacks, IInRoomCallbacks
{
    /// <summary>
    /// Coarse kind of a room name, taken from its first character by GetInstanceType. LeaveRoom and
    /// UpdateRoomPlayerCount use it to decide whether a match entry or an outpost count is updated
    /// remotely.
    /// </summary>
    public enum InstanceType : int
    {
        invalid = 0,
        match = 1,
        outpost = 2
    }

    /// <summary>
    /// Set in Awake and cleared in OnDestroy. Static helpers such as StartMatchmaking and
    /// SendMatchEndRewards dereference it, so they need a live component.
    /// </summary>
    public static NetworkManager instance;
    public static readonly string regionCodeUsEast = "us";
    public static readonly string regionCodeAsia = "asia";
    /// <summary>
    /// DoPhotonConnect resets this to 0. OnJoinRoomFailed retries under a new name only for values
    /// 1 to 9, and OnJoinedRoom reselects the level for time trials and races only when it is
    /// positive.
    /// </summary>
    public static sbyte randomMatchId = -1;

    /// <summary>
    /// Resend limit and background keep-alive pairs, keep-alive in milliseconds: default 10 resends
    /// with 60 000 ms, moderate 14 with 300 000 ms (5 min), extended 12 with 900 000 ms (15 min).
    /// ResetPhotonTimeout restores the default pair.
    /// </summary>
    public const int photonDefaultMaxResendsBeforeQuit = 10;
    public const int photonDefaultBackgroundTimeout = 60 * 1000;
    public ShaderVariantCollection shaderVariantCollection;

    public const int photonExtendedMaxResendsBeforeQuit = 12;

    // 15 min
    public const int photonExtendedBackgroundTimeout = 15 * 60 * 1000;
    public const int photonModerateResendsBeforeQuit = 14;
    public const int photonModerateBackgroundTimeout = 5 * 60 * 1000;
    /// <summary>
    /// Inverse of the remote send interval. RotateTowardsOnSerialize multiplies a rotation offset
    /// by 10, turning it into a per-second rate that covers the offset in about one tenth of a
    /// second.
    /// </summary>
    public const float remoteSendInverseDt = 10f;
    public static float maxTimeToMatchMake;
    public static float maxTimeToMatchMakeRace;
    public static float joinInProgressCutoffRatio;
    /// <summary>
    /// Becomes true once any master connection succeeds. OnDisconnected uses it to decide on the
    /// TCP fallback and to choose the give-up threshold: 3 failures if the client never reached the
    /// master, 6 after it has.
    /// </summary>
    public static bool hasConnectedToMasterAtLeastOnce = false;
    /// <summary>
    /// Set by OnDisconnected. The next DoPhotonConnect reads it to force the TCP protocol.
    /// </summary>
    bool useTCP = false;
    public const int autoBalancePlayerIdThreshold = 5;
    public const int autoBalanceMinPlayerCount = 4;
    internal static byte battleTierCount;
    internal static byte minPlayersForTiers;
    /// <summary>
    /// Population caps used when choosing a commons instance: rooms above 20 players, or above 10
    /// for PvP outposts, are skipped.
    /// </summary>
    public static int maxPlayersInLobby = 20;
    public static int maxPlayersInPvPLobby = 10;
    public static VoxelType previousKiosk = VoxelType.invalid;
    /// <summary>
    /// -1 means no outpost has been chosen. Values may exceed UGen.lobbyCount: the outpost type is
    /// index % lobbyCount + 1, so larger values pick further instances of the same outpost.
    /// </summary>
    public static int commonsInstance = -1;
    internal static int commonsEntryPortal = -1;
    /// <summary>
    /// When false, the prelobby path of DoPhotonConnect treats the requested instance as the ideal
    /// choice instead of balancing by population. It is set back to true after every choice.
    /// </summary>
    internal static bool anyCommonsInstanceIsOkay = true;
    /// <summary>
    /// Target population for outpost balancing: the room whose player count is nearest 9 wins.
    /// </summary>
    const int desiredPlayersInLobby = 9;
    const int maxPlayersInLobbyHard = 0; // NOTE: 0 is infinite players
    static LevelRef menuToLevelRef;
    static LevelId menuToGizmoRef;
    public static bool menuToLevelIsConstruction;
    public static bool menuToLevelIsBackup;
    /// <summary>
    /// Guards EndFurtherMatchmaking so a room's level id is zeroed only once per room. OnJoinedRoom
    /// clears it.
    /// </summary>
    static bool endedFurtherMatchmaking = false;
    /// <summary>
    /// Lets only one WaitOnMatchCorroutoutine run at a time. A new loop yields each frame until the
    /// flag clears.
    /// </summary>
    private static bool isMatchCoroutineRunning = false;
    /// <summary>
    /// Consecutive disconnects, reset in OnConnectedToMaster. Its lowest bit also switches between
    /// UDP port sets from one connect attempt to the next.
    /// </summary>
    static int connectFails = 0;
    int lobbyConnectFails = 0;
    /// <summary>
    /// Current and previous session modes. Change them only through SetStartMode so that lastMode
    /// and lastEntryMode stay consistent.
    /// </summary>
    public static StartMode startMode = StartMode.overmap;
    public static StartMode lastMode = StartMode.overmap;
    public static StartMode lastEntryMode = StartMode.overmap;
    internal const string quepidRefPlayground = "pg";
    internal const string quepidRefDeathMatch = "dm";
    internal const string quepidRefRace = "rc";
    internal const string quepidRefRampage = "rm";
    internal const string quepidRefInfection = "if";
    /// <summary>
    /// Incremented in OnJoinedRoom on every room join.
    /// </summary>
    internal static int mapStartIncrementor = 0;
    public static bool shufflePlayground = false;
    public static readonly string[] beginnerMaps = new string[]
    {
         "Beginner Baddie Bash"
        ,"BaddieBounce"
        ,"SinglePlayer3"
    };
    public static bool isRecoveringFromLostPhoton = false;
    public static LevelRef settingsMenuPriorLevel = null;
    [NonSerialized] public ulong steamLobby = 0;


    /// <summary>
    /// Match rooms created longer ago than this (8 when the player is in a party) are not joined;
    /// see GetStaleRoomCreatedTime. The unit is that of SmallTime.Now.
    /// </summary>
    const int staleRoomTimeout = 2 * 60;
    const int staleRoomTimeoutParty = 8;

    /// <summary>
    /// The first character of a room name marks its kind and the rest is the number read by
    /// RoomInstanceToInt. For example, 'r7' is race room 7, 'l12' is outpost instance 12, and 'h'
    /// plus a ugid is that user's personal room. Offline rooms are 'o' followed by a level name.
    /// </summary>
    internal const char prefixLobby = 'l';
    internal const char prefixQuickMatch = 'q';
    internal const char prefixJuniorQuickMatch = 'j';
    internal const char prefixSolo = 'b';
    internal const char prefixNormal = 'p';
    internal const char prefixOffline = 'o';
    internal const char prefixAiQuickMatch = 'a';
    internal const char prefixKeepAway = 'k';
    internal const char prefixInfection = 'i';
    internal const char prefixRampage = '4';
    internal const char prefixPlayground = 'y';
    internal const char prefixPersonalDaldatec = 'h';
    internal const char prefixRace = 'r';
    internal const char prefixInvalid = 'x';
    public static float waitQMTimestamp = 0;

    public static string joinLevelInstance;

    /// <summary>
    /// True when DoPhotonConnect registered and created a new match room rather than joining an
    /// existing one.
    /// </summary>
    internal static bool isHostingNewMatch;
    /// <summary>
    /// Ring buffer of the last 8 hosted level ids, written at slot recentlyPlayedMruPut % 8;
    /// PickRandomLevel skips these ids. The slots start at zero, so a level with id 0 counts as
    /// recent from the beginning.
    /// </summary>
    const int recentlyPlayedMruLength = 8;
    static readonly int[] recentlyPlayedMru = new int[recentlyPlayedMruLength];
    static int recentlyPlayedMruPut;
    /// <summary>
    /// Set by StartMatchmaking. Solo play uses the 'b' prefix, skips the remote room search and
    /// names the room after the player's own ugid.
    /// </summary>
    internal static bool soloPlay = false;
    public static bool isOutpostEntryIntentional = false;

    /// <summary>
    /// True for the three PvP outpost types, which are derived from commonsInstance.
    /// </summary>
    public static bool OutpostIsPvP { get { return currentOutpostType == OvermapOutpostType.PVP_0 || currentOutpostType == OvermapOutpostType.PVP_1 || currentOutpostType == OvermapOutpostType.PVP_2; } }
    public static bool OutpostIsFinders { get { return currentOutpostType == OvermapOutpostType.Discovery; } }

    public static OvermapOutpostType currentOutpostType { get { return CommonsInstanceToOutpost(commonsInstance); } }
    /// <summary>
    /// Maps an instance index to an outpost type: -1 gives None, otherwise (index %
    /// UGen.lobbyCount) + 1. With a lobbyCount of 5, index 7 gives type value 3, the same as index
    /// 2.
    /// </summary>
    public static OvermapOutpostType CommonsInstanceToOutpost(int index)
    {
        return index == -1 ? OvermapOutpostType.None : (OvermapOutpostType)((index % UGen.lobbyCount) + 1);
    }

    public static LevelRef MenuToLevelRef { get { return menuToLevelRef; } }
    public static LevelId MenuToGizmoRef { get { return menuToGizmoRef; } }

    /// <summary>
    /// Records the level used for menu-to-level and personal sessions. In personal mode
    /// DoPhotonConnect takes this as its join target.
    /// </summary>
    public static void SetMenuToLevelRef(LevelRef levelRef, bool isBackup = false)
    {
        menuToLevelRef = levelRef;
        menuToLevelIsBackup = isBackup;
    }
    public static void ClearMenuToLevelRef()
    {
        menuToLevelRef = null;
    }
    public static void SetMenuToGizmoRef(LevelId gizmoRef, bool isBackup = false)
    {
        menuToGizmoRef = gizmoRef;
    }
    public static void ClearMenutoGizmoRef()
    {
        menuToGizmoRef = null;
    }

    /// <summary>
    /// Parses the number after the one-character prefix, so 'q42' gives 42. int.Parse throws on
    /// anything that is not a prefix followed by digits, such as an offline 'o' name.
    /// </summary>
    public static int RoomInstanceToInt(string inst)
    {
        return int.Parse(inst.Substring(1));
    }
    public static char RoomInstanceToPrefix(string inst)
    {
        return inst[0];
    }

    /// <summary>
    /// Cutoff for joinable match rooms: SmallTime.Now() minus 120, or minus 8 when the local player
    /// has a party id, so party members only join rooms made moments ago. DoPhotonConnect skips
    /// rooms whose timeCreated is not later than this value.
    /// </summary>
    static int GetStaleRoomCreatedTime()
    {
        return (u.SmallTime.Now() - (PhotonProps.HasPartyId(PhotonNetwork.LocalPlayer) ? staleRoomTimeoutParty : staleRoomTimeout));
    }

    /// <summary>
    /// Closes the matchmaking token. Then, once per room, it zeroes the room's level id remotely;
    /// DoPhotonConnect skips rooms whose level id is 0, so no further players are matched in.
    /// </summary>
    internal static void EndFurtherMatchmaking()
    {
        CloseOpenMatchMakingToken();

        if (!endedFurtherMatchmaking && PhotonNetwork.CurrentRoom != null)
        {
            endedFurtherMatchmaking = true;
            string inst = PhotonNetwork.CurrentRoom.Name;
            char prefix = RoomInstanceToPrefix(inst);
            int id = RoomInstanceToInt(inst);
            u.BellaRenFirebase.ZeroMatchLevelId(prefix, id);
        }
    }

    /// <summary>
    /// Whether this client acts as owner. It is true outside any room; in a personal room it is
    /// true when the room number equals LoginManager.ugid; otherwise it follows the master client.
    /// In personal mode without the 'h' prefix, UGen.Exception is called, and if that returns, the
    /// master-client check decides.
    /// </summary>
    internal static bool ownsLevel
    {
        get
        {
            if (!PhotonNetwork.InRoom)
                return true;

            string inst = PhotonNetwork.CurrentRoom.Name;
            if (isPersonalDaldatec)
            {
                if (IsInstancePersonalDaldatec(inst))
                    return RoomInstanceToInt(inst) == LoginManager.ugid;
                else
                    UGen.Exception("notInPersonalDaldatec");
            }
            return PhotonNetwork.IsMasterClient;
        }
    }
    /// <summary>
    /// Construction requires owning the level, except in a build outpost where any player may
    /// build; observers are the non-owners outside build outposts.
    /// </summary>
    internal static bool isBuildObserver { get { return !ownsLevel && !GameStateManager.IsBuildOutpost; } }
    internal static bool canBuild { get { return GameStateManager.isStateConstruction && (ownsLevel || GameStateManager.IsBuildOutpost); } }


    /// <summary>
    /// Room names are built by prepending the prefix character to the decimal number, e.g.
    /// IntToLobbyInstance(12) gives 'l12'.
    /// </summary>
    public static string IntToLobbyInstance(int inst) { return prefixLobby + inst.ToString(); }
    public static string IntToNormalInstance(int inst) { return prefixNormal + inst.ToString(); }
    public static string IntToPrefixInstance(char prefix, int inst) { return prefix + inst.ToString(); }

    /// <summary>
    /// Prefix of the queue to join. Solo play gives 'b'. Time trial gives 'q' when fewer than
    /// minPlayersForTiers players are online or skill is at least 5, otherwise 'j'. Playground and
    /// race have fixed prefixes, and other modes give 'x'. Example: 100 players online,
    /// minPlayersForTiers 50 and skill 3 give 'j'.
    /// </summary>
    internal static char GetMatchPrefix(StartMode mode, double skill)
    {
        if (soloPlay) return prefixSolo;
        switch (mode)
        {
            case StartMode.timeTrial:
                return PhotonNetwork.CountOfPlayers < minPlayersForTiers || skill >= 5d ? prefixQuickMatch : prefixJuniorQuickMatch;
            case StartMode.playground:
                return prefixPlayground;
            case StartMode.race:
                return prefixRace;
            default:
                return prefixInvalid;
        }
    }

    /// <summary>
    /// Personal room name, e.g. ugid 512 gives 'h512'. RoomInstanceToInt reads the ugid back, which
    /// ownsLevel compares with the local player.
    /// </summary>
    internal static string PersonalDaldatecInstance(int ugid)
    {
        return string.Format("{0}{1}", prefixPersonalDaldatec, ugid);
    }

    public static bool IsInstanceLobby(string inst) { return inst != null && (inst[0] == prefixLobby); }
    public static bool IsInstanceOffline(string inst) { return inst[0] == prefixOffline; }
    public static bool IsInstanceNormal(string inst) { return inst != null && inst[0] == prefixNormal; }
    /// <summary>
    /// The time-trial family is the solo, junior, normal quickmatch and race prefixes. AI matches
    /// ('a') are checked separately by IsInstanceTimeTrialAI.
    /// </summary>
    public static bool IsInstanceTimeTrial(string inst)
    {
        if (inst == null) return false;
        switch (inst[0])
        {
            case prefixSolo:
            case prefixJuniorQuickMatch:
            case prefixQuickMatch:
            case prefixRace:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// The match kinds include playground 'y' but not the keep-away, infection and rampage prefixes
    /// that IsInstancePlayground accepts. Any unlisted prefix, including 'p', 'o' and 'h', is
    /// invalid, so LeaveRoom and UpdateRoomPlayerCount skip those rooms.
    /// </summary>
    public static InstanceType GetInstanceType(string inst)
    {
        if (inst == null) return InstanceType.invalid;
        switch (inst[0])
        {
            case prefixSolo:
            case prefixJuniorQuickMatch:
            case prefixQuickMatch:
            case prefixRace:
            case prefixPlayground:
                return InstanceType.match;
            case prefixLobby:
               return InstanceType.outpost;
            default:
                return InstanceType.invalid;
        }
    }

    public static bool IsInstanceTimeTrialAI(string inst) { return inst != null && inst[0] == prefixAiQuickMatch; }

    public static bool IsInstancePlayground(string inst) { return inst != null && (inst[0] == prefixKeepAway || inst[0] == prefixInfection || inst[0] == prefixRampage || inst[0] == prefixPlayground); }
    public static bool IsInstanceRace(string inst) { return inst != null && IsPrefixRace(inst[0]); }
    public static bool IsInstancePersonalDaldatec(string inst) { return inst != null && inst[0] == prefixPersonalDaldatec; }
    public static bool IsInstancePrefix(char prefix, string inst) { return inst != null && inst[0] == prefix; }
    public static bool IsPrefixRace(char prefix) { return prefix == prefixRace; }
    public static bool IsPrefixSolo(char prefix) { return prefix == prefixSolo; }
    public static bool IsInstanceTimeTrialOrAi(string inst) { return IsInstanceTimeTrial(inst) || IsInstanceTimeTrialAI(inst); }
    public static bool IsInstanceTimeTrialOrAiOrPlayground(string inst) { return IsInstanceTimeTrial(inst) || IsInstanceTimeTrialAI(inst) || IsInstancePlayground(inst); }

    public static bool isPreLobby { get { return startMode == StartMode.preLobby; } }
    /// <summary>
    /// An outpost session is startMode none. These properties further exclude PvP outposts, and
    /// finders outposts in the second one.
    /// </summary>
    public static bool isOutpostAndNotPVP { get { return startMode == StartMode.none && !BackyardBrawlUtils.IsPvP(currentOutpostType); } }
    public static bool isOutpostAndNotPVPOrFinders { get { return startMode == StartMode.none && !BackyardBrawlUtils.IsPvP(currentOutpostType) && !BackyardBrawlUtils.IsFinders(currentOutpostType); } }
    public static bool isPersonalDaldatec { get { return startMode == StartMode.personalDaldatec; } }
    public static bool IsPersonalDaldatec(StartMode m)
    {
        return m == StartMode.personalDaldatec;
    }
    public static bool isPersonalDaldatecOwner { get { return isPersonalDaldatec && ownsLevel; } }
    public static bool isPersonalDaldatecGuest { get { return isPersonalDaldatec && !ownsLevel; } }
    public static bool isAvatarCustomization { get { return startMode == StartMode.avatarCustomization; } }
    public static bool isOvermap { get { return startMode == StartMode.overmap; } }
    public static bool isBattle { get { return u.StartModeHelper.IsBattle(startMode); } }
    public static bool isTutorial { get { return isPreTutorial; } }
    /// <summary>
    /// Each tutorial stage and the intro count as tutorial. The play and build variants below
    /// differ only in whether the level has build instructions.
    /// </summary>
    public static bool isPreTutorial { get { return startMode == StartMode.tutorialStage2 || startMode == StartMode.tutorialStage3 || startMode == StartMode.tutorialStage1 || isTutorialIntro; } }
    public static bool isTimeTrial { get { return startMode == StartMode.timeTrial; } }
    public static bool isTimeTrialAi { get { return startMode == StartMode.timeTrialAi; } }
    internal static bool isPlayground { get { return startMode == StartMode.playground; } }
    internal static bool isRace { get { return startMode == StartMode.race; } }
    internal static bool isRaceChallenge { get { return startMode == StartMode.raceChallenge; } }
    public static bool isTimeTrialOrAi { get { return startMode == StartMode.timeTrial || startMode == StartMode.timeTrialAi; } }
    public static bool isMatch { get { return u.StartModeHelper.IsMatch(startMode); } }
    public static bool isPlayTutorial { get { return isTutorial && !TutorialInstructionVoxel.DoesLevelHaveBuildTutorialInstructions(); } }
    public static bool isBuildTutorial { get { return isTutorial && TutorialInstructionVoxel.DoesLevelHaveBuildTutorialInstructions(); } }
    public static bool isMenuToLevel { get { return startMode == StartMode.menuToLevel; } }
    public static bool isMenuToGizmo { get { return startMode == StartMode.menuToGizmo; } }
    public static bool isTutorialStage1 { get { return startMode == StartMode.tutorialStage1; } }
    public static bool isTutorialStage2 { get { return startMode == StartMode.tutorialStage2; } }
    public static bool isTutorialStage3 { get { return startMode == StartMode.tutorialStage3; } }
    public static bool isTutorialIntro { get { return startMode == StartMode.tutorialIntro; } }
    public static bool isTinkering { get { return startMode == StartMode.tinkering; } }
    public static bool isAdminIndex { get { return startMode == StartMode.adminIndex; } }
    /// <summary>
    /// Quickmatch covers time trial, AI time trial, playground and race.
    /// </summary>
    public static bool isQuickmatch { get { return isTimeTrialOrAi || isPlayground || isRace; } }
    public static bool isAiTest { get { return startMode == StartMode.aiTest; } }
    public static bool isJoinLevel { get { return startMode == StartMode.joinLevel; } }

    /// <summary>
    /// Per-room player caps by session kind; GetMaxPlayersPerRoom chooses among them.
    /// </summary>
    public const int maxPlayersPerRoom = 8;
    public const int maxPlayersPerRoomDM = 8;
    public const int maxPlayersPerTeamDM = 4;
    public const int maxPlayersPerRoomRace = 6;
    public const int maxPlayersPerRoomPlayground = 13;
    public const int maxPlayersPerRoomPersonalDaldatec = 16;
    public const int maxPlayersPerRoomConstruction = 8;

    /// <summary>
    /// The checks run in this order, so a personal room beats the game state. Personal gives 16,
    /// then any construction state 8, race 6, playground 13, otherwise 8. A race session in
    /// construction state therefore gets 8.
    /// </summary>
    public static int GetMaxPlayersPerRoom(GameState state, StartMode startMode)
    {
        if (startMode == StartMode.personalDaldatec)
            return maxPlayersPerRoomPersonalDaldatec;
        if (state == GameState.construction)
            return maxPlayersPerRoomConstruction;
        if (startMode == StartMode.race)
            return maxPlayersPerRoomRace;
        if (startMode == StartMode.playground)
            return maxPlayersPerRoomPlayground;
        return maxPlayersPerRoom;
    }

    /// <summary>
    /// OnPlayerEnteredRoom compares the room population with this cap to close the matchmaking
    /// token once the room is full.
    /// </summary>
    public static int GetMaxPlayersInThisRoom()
    {
        return GetMaxPlayersPerRoom(GameStateManager.gameState, startMode);
    }

    /// <summary>
    /// Raises keep-alive and resend limits so that a long stop, such as a debugger break, does not
    /// drop the connection.
    /// </summary>
    public static void PreparePhotonForDebugging()
    {
        PhotonHandler.KeepAliveInBackground = photonExtendedBackgroundTimeout;
        PhotonNetwork.MaxResendsBeforeDisconnect = photonExtendedMaxResendsBeforeQuit;
    }

    /// <summary>
    /// Coroutine that applies the extended limits at once, then yields every frame until
    /// LoginManager.wwwsInFlight reaches 0 before calling onComplete. The limits stay extended
    /// until ResetPhotonTimeout, which OnJoinedRoom also calls.
    /// </summary>
    public static IEnumerator PreparePhotonForExtendedPause(Action onComplete)
    {
        PhotonHandler.KeepAliveInBackground = photonExtendedBackgroundTimeout;
        PhotonNetwork.MaxResendsBeforeDisconnect = photonExtendedMaxResendsBeforeQuit;
        while (LoginManager.wwwsInFlight > 0)
        {
            yield return null;
        }
        onComplete();
    }
    public static void PreparePhotonForModerateWork()
    {
        PhotonHandler.KeepAliveInBackground = photonModerateBackgroundTimeout;
        PhotonNetwork.MaxResendsBeforeDisconnect = photonModerateResendsBeforeQuit;
    }
    public static void ResetPhotonTimeout()
    {
        PhotonHandler.KeepAliveInBackground = photonDefaultBackgroundTimeout;
        PhotonNetwork.MaxResendsBeforeDisconnect = photonDefaultMaxResendsBeforeQuit;
    }

    /// <summary>
    /// Must run after instance is assigned, because it registers instance as the callback target.
    /// It enables event-instance reuse and the RPC component cache, allows one quick resend,
    /// restores the default timeouts and starts PhotonHandler.
    /// </summary>
    static void SetupPhotonSettings()
    {
        PhotonNetwork.NetworkingClient.LoadBalancingPeer.ReuseEventInstance = true;
        PhotonNetwork.UseRpcMonoBehaviourCache = true;
        PhotonNetwork.AddCallbackTarget(instance);
        PhotonNetwork.QuickResends = 1;
        ResetPhotonTimeout();
        PhotonHandler.Awake();
    }
    /// <summary>
    /// The base Awake runs first. instance is assigned before SetupPhotonSettings, which passes it
    /// to AddCallbackTarget.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        instance = this;
        SetupPhotonSettings();
    }

    /// <summary>
    /// PhotonHandler is pumped from here every frame, after SyncContext, instead of by its own
    /// update.
    /// </summary>
    void LateUpdate()
    {
        SyncContext.Update();
        PhotonHandler.LateUpdate();
    }

    /// <summary>
    /// Handle to the running DoPhotonConnect. AbortPhotonConnect stops it, and the coroutine sets
    /// it back to TRoutine.Null when it finishes or the join fails.
    /// </summary>
    static EvviNex.TRoutines.TRoutine doPhotonConnect;
    void Start()
    {
        var voice = Config.voice;

        doPhotonConnect = EvviNex.TRoutines.TRoutine.Start(DoPhotonConnect(), true);
    }

    /// <summary>
    /// Leaves the room while still registered, so the last player's remote entry is cleared. It
    /// then unregisters, drops instance and stops the fallback ack thread.
    /// </summary>
    protected void OnDestroy()
    {
        LeaveRoom();
        PhotonNetwork.RemoveCallbackTarget(this);
        instance = null;
        PhotonHandler.StopFallbackSendAckThread();
    }

    /// <summary>
    /// Keeps two histories. lastMode is always the previous mode. lastEntryMode changes only when
    /// leaving a personal room or an outpost (mode none). For example, none → timeTrial →
    /// playground leaves lastEntryMode at none and lastMode at timeTrial.
    /// </summary>
    public static void SetStartMode(StartMode _startMode)
    {
        if (startMode == StartMode.personalDaldatec || startMode == StartMode.none)
            lastEntryMode = startMode;
        lastMode = startMode;
        startMode = _startMode;
        UGen.LogCrashlytics("Network Start Mode: " + lastMode.ToString() + " => " + startMode.ToString());
    }

    /// <summary>
    /// When this client is the last one in the room, it first clears the room's remote entry: a
    /// match gets its level id zeroed so nobody is matched into it, and an outpost gets a count of
    /// 0. SendAsap makes the leave go out promptly, and LeaveRoom(false) leaves without staying as
    /// an inactive player.
    /// </summary>
    public void LeaveRoom()
    {
        if (PhotonNetwork.InRoom)
        {
            if (PhotonNetwork.CurrentRoom.PlayerCount <= 1)
            {
                string inst = PhotonNetwork.CurrentRoom.Name;
                switch (GetInstanceType(inst))
                {
                    case InstanceType.match:
                        u.BellaRenFirebase.ZeroMatchLevelId(inst[0], int.Parse(inst.Substring(1)));
                        break;
                    case InstanceType.outpost:
                        u.BellaRenFirebase.UpdateOutpostPlayerCount(int.Parse(inst.Substring(1)), 0);
                        break;
                }
            }

            PhotonHandler.SendAsap = true;
            PhotonNetwork.LeaveRoom(false);
        }
    }

    /// <summary>
    /// Starts connecting from scratch: stops any running connect or load, hides the connectivity
    /// problem banner and reruns DoPhotonConnect. OnDisconnected calls it by name through Invoke.
    /// </summary>
    public void Restart()
    {
        AbortPhotonConnect();
        NetworkConnectivityView.EndProblem();
        doPhotonConnect = EvviNex.TRoutines.TRoutine.Start(DoPhotonConnect(), true);
    }

    /// <summary>
    /// Reconnects after an unexpected drop. It waits 2 s and then for any disconnect in progress to
    /// finish; if the client is not Disconnected by then, something else has already reconnected
    /// and it stops. Otherwise it sets isRecoveringFromLostPhoton, which makes OnConnectedToMaster
    /// rejoin SaveLoadManager.active, and calls Reconnect. If Reconnect cannot start, the
    /// retry-or-quit dialog opens.
    /// </summary>
    public IEnumerator ReconnectAndRejoin()
    {
        yield return UGen.waitFor2Seconds;

        while (PhotonNetwork.NetworkClientState == ClientState.Disconnecting)
        {
            yield return null;
        }
        // Check to make sure the disconnect isn't a coincidence
        if (PhotonNetwork.NetworkClientState != ClientState.Disconnected)
        {
            yield break;
        }

        isRecoveringFromLostPhoton = true;

        AbortPhotonConnect();

        if (!PhotonNetwork.Reconnect())
        {
            DisconnectedFromPhotonAndCouldNotRejoin();
        }
    }

    /// <summary>
    /// Stops DoPhotonConnect and any level load it started, so that a new connect does not race an
    /// old one.
    /// </summary>
    internal static void AbortPhotonConnect()
    {
        EvviNex.TRoutines.TRoutineEx.StopIfPlaying(doPhotonConnect);
        SaveLoadManager.AbortLoadLevel();
    }

    /// <summary>
    /// A successful master connection clears the failure count. During recovery the client rejoins
    /// the active level's room: construction and prelobby use JoinOrCreateRoom so the room is
    /// recreated if it has closed, while other modes only join. With no active level, or if the
    /// call fails, it falls back to ExitToLastMode.
    /// </summary>
    public void OnConnectedToMaster()
    {
        UGen.GALogEvent("PhotonConnectedToMaster");

        connectFails = 0;
        hasConnectedToMasterAtLeastOnce = true;

        if (isRecoveringFromLostPhoton)
        {
            if (SaveLoadManager.active == null)
            {
                ExitToLastMode();
                return;
            }
            bool success;
            if (GameStateManager.isStateConstruction || isPreLobby)
                success = PhotonNetwork.JoinOrCreateRoom(SaveLoadManager.active.instance, GenerateRoomOptions(), null);
            else
                success = PhotonNetwork.JoinRoom(SaveLoadManager.active.instance);
            if (!success)
                ExitToLastMode();
        }
    }

    public void OnConnected()
    {
        UGen.GALogEvent("PhotonConnected");
    }

    /// <summary>
    /// Main connect-and-join coroutine. It waits for login and remote config, connects if needed,
    /// and stops early for avatar customization and admin modes. It then resolves nextLevelRef by
    /// mode: outpost balancing for prelobby, queue lookup or new-room registration for matches, a
    /// named instance for joinLevel, menuToLevelRef for personal rooms, and otherwise the active
    /// level. Finally it waits until Photon can join, resets per-room player properties and joins
    /// or creates the room.
    /// </summary>
    IEnumerator DoPhotonConnect()
    {
        // Wait until we have loaded our Remote Settings data
        while (!LoginManager.isLoggedIn || !u.BellaRenFirebase.remoteConfigInitialized)
        {
            yield return null;
        }

        if (!PhotonNetwork.IsConnected)
        {
            // Remote setting photonMultiRegions: 1 picks a region by time zone, 2 forces 'us', 3
            // clears the fixed region, 4 picks by application identifier. Any other value,
            // including the -1 default, forces 'us'.
            int useMultiRegions = u.BellaRenFirebase.ConfigGetInt("photonMultiRegions", -1);
            if (useMultiRegions == 1)
            {
                // Measures the distance in hours to UTC-5 and UTC+8, removing whole days via
                // u.FloatN.Round so the gap is taken the short way round. At UTC+1 the gaps are -6
                // and 7, so 'us' wins. At UTC+10 the east gap of -15 becomes 9 against an Asia gap
                // of -2, so 'asia' wins.
                float localOffset = (float)TimeZoneInfo.Local.BaseUtcOffset.TotalHours;
                float hoursDiffFromEast = -5 - localOffset; // note is -5 or -4 for EST or EDT
                float hoursDiffFromAsia = 8 - localOffset;

                hoursDiffFromEast -= (u.FloatN.Round(hoursDiffFromEast / 24)) * 24;
                hoursDiffFromAsia -= (u.FloatN.Round(hoursDiffFromAsia / 24)) * 24;
                if (math.abs(hoursDiffFromEast) < math.abs(hoursDiffFromAsia))
                    PhotonNetwork.PhotonServerSettings.AppSettings.FixedRegion = regionCodeUsEast;
                else
                    PhotonNetwork.PhotonServerSettings.AppSettings.FixedRegion = regionCodeAsia;
            }
            else if (useMultiRegions == 2)
            {
                PhotonNetwork.PhotonServerSettings.AppSettings.FixedRegion = regionCodeUsEast;
            }
            else if (useMultiRegions == 3)
            {
                PhotonNetwork.PhotonServerSettings.AppSettings.FixedRegion = null;
            }
            else if (useMultiRegions == 4)
            {
                if (Application.identifier.Contains("com.bellaren.playquirkNA"))
                    PhotonNetwork.PhotonServerSettings.AppSettings.FixedRegion = regionCodeUsEast;
                else
                    PhotonNetwork.PhotonServerSettings.AppSettings.FixedRegion = regionCodeAsia;
            }
            else
            {
                PhotonNetwork.PhotonServerSettings.AppSettings.FixedRegion = regionCodeUsEast;
            }

            // useTCP forces TCP. Otherwise the UDP port set alternates with the parity of
            // connectFails: alternative ports after 0, 2 or 4 failures, default ports after 1 or
            // 3.
            if (useTCP)
            {
                PhotonNetwork.PhotonServerSettings.AppSettings.Protocol = ConnectionProtocol.Tcp;
                PhotonNetwork.UseAlternativeUdpPorts = false;
            }
            else
            {
                PhotonNetwork.UseAlternativeUdpPorts = (connectFails & 1) == 0;
            }
            // Photon only matches clients whose AppVersion is equal, so this keeps different
            // client versions and server suffixes apart.
            PhotonNetwork.PhotonServerSettings.AppSettings.AppVersion = CurrentVersion.midVersion + u.Server.serverSuffix;
            // The user id is the ugid plus a random suffix from 0 to 998. It is set only when none
            // exists, so later connects reuse the same id.
            if (PhotonNetwork.AuthValues == null)
            {
                PhotonNetwork.AuthValues = new AuthenticationValues(string.Format("{0}_{1}", LoginManager.ugid, UnityEngine.Random.Range(0, 999)));
            }
            PhotonNetwork.ConnectUsingSettings();
            yield return null;
        }

        // These modes only need the connection and a player status; they never join a room here.
        switch (startMode)
        {
            case StartMode.avatarCustomization:
            case StartMode.adminAccess:
            case StartMode.adminIndex:
                u.BellaRenFirebase.SetPlayerStatus(startMode);
                yield break;
        }

        Debug.Log("OnConnectedToMaster() was called by PUN. Now this client is connected and could join a room.;");
        while (PhotonNetwork.PrefabPool == null || !LoginManager.isLoggedInAndIsSceneLoaded)
        {
            yield return null;
        }

        // Modes that do not build their own target poll every 0.25 s here until some level becomes
        // active.
        while (SaveLoadManager.active == null && !isMatch && !isJoinLevel && !isPreLobby && !isPersonalDaldatec)
        {
            yield return new WaitForSeconds(0.25f);
        }

        // A zero randomMatchId turns off the rename retry in OnJoinRoomFailed and the level
        // reselection in OnJoinedRoom for this join.
        randomMatchId = 0;
        isHostingNewMatch = false;
        bool isJoining = false;
        LevelRef nextLevelRef = null;
        if (isPreLobby)
        {
            bool isNewOutpostPlayer = true;
            if (commonsInstance == -1)
            {
                commonsInstance = UGen.LobbyId(OvermapOutpostType.Commons);
            }
            // The requested id is kept before commonsInstance is reduced to its base slot, so a
            // specific instance can still be preferred below.
            int requestedInstance = commonsInstance;
            commonsInstance %= UGen.lobbyCount;

            List<u.BellaRenFirebase.OutpostRoomData> rooms = null;
            // Assigning rooms ?? _rooms keeps the first list. Once the 8 s timeout has substituted
            // an empty list, a late reply cannot replace it.
            u.BellaRenFirebase.GetOutpostPlayerCounts(commonsInstance, _rooms => rooms = rooms ?? _rooms);
            float timeout = Time.time + 8f;
            while (rooms == null)
            {
                if (Time.time >= timeout)
                {
                    rooms = new List<u.BellaRenFirebase.OutpostRoomData>();
                }
                else
                {
                    yield return null;
                }
            }

            bool foundOutpost = false;
            List<int> ids = new List<int>();
            int minPop = Int32.MaxValue;
            int closestIndex = commonsInstance;
            // Picks the room whose population is nearest desiredPlayersInLobby (9), skipping rooms
            // above the cap; on a tie the earlier room stays. Example: rooms with 3 and 12 players
            // give differences 6 and 3, so the 12-player room wins. When anyCommonsInstanceIsOkay
            // is false, the requested id counts as difference 0.
            foreach (var room in rooms)
            {
                int id = room.id;
                ids.Add(id);
                // The cap depends on currentOutpostType, which is read from commonsInstance,
                // already reduced to its base slot above.
                int maxPop = BackyardBrawlUtils.IsPvP(currentOutpostType) ? maxPlayersInPvPLobby : maxPlayersInLobby;

                if (room.playerCount <= maxPop)
                {
                    int popDiff = Mathf.Abs(room.playerCount - desiredPlayersInLobby);
                    if (id == requestedInstance && !anyCommonsInstanceIsOkay)
                    {
                        popDiff = 0;
                    }

                    if (popDiff < minPop)
                    {
                        foundOutpost = true;
                        isNewOutpostPlayer = false;
                        minPop = popDiff;
                        closestIndex = id;
                    }
                }
            }
            // No room fits, so a new instance is made. The search starts at the base slot and
            // steps by lobbyCount to the first unused id. With lobbyCount 5, base 2 and ids 2 and
            // 7 in use, the result is 12. isNewOutpostPlayer stays true in this case.
            if (!foundOutpost)
            {
                while (true)
                {
                    if (!ids.Contains(closestIndex))
                    {
                        break;
                    }

                    closestIndex += UGen.lobbyCount;
                }
            }
            commonsInstance = closestIndex;
            anyCommonsInstanceIsOkay = true;
            nextLevelRef = new LevelRef(UGen.GetLobbyLevelName(commonsInstance), 0, IntToLobbyInstance(commonsInstance), false, false);
            // Build outposts show a loading screen and use one of seven level name variants, _0 to
            // _6. Joining an existing build room disallows rollback.
            bool showLoadingScreen = CommonsInstanceToOutpost(commonsInstance) == OvermapOutpostType.Build;
            bool allowRollback = true;
            if (showLoadingScreen)
            {
                nextLevelRef.name += string.Format("_{0}", UnityEngine.Random.Range(0, 7));
                if (!isNewOutpostPlayer)
                {
                    allowRollback = false;
                }
            }
            if (!SingleMonoBehaviour<SaveLoadManager>.instance.SelectLevel(nextLevelRef, allowRollback, showLoadingScreen, true))
                yield break;
        }
        else if (isMatch)
        {
            // Uses the pool the player last queued in, recorded by WaitOnMatchCorroutoutine, so
            // the join matches that queue. GetMatchPrefix is used when no pool is recorded or in
            // solo play.
            char matchPrefix = partyMatchmakingPool;
            if (matchPrefix == prefixInvalid || soloPlay) matchPrefix = GetMatchPrefix(startMode, LoginManager.GetSkill());
            if (!soloPlay)
                u.BellaRenFirebase.QuepidRegisterInMatch(matchPrefix);
            if (isPlayground)
                ChoosePlaygroundGameMode();

            LevelRecord playAssocLevel = null;
            // Without a valid user, a non-solo search waits 4 s and tries the room list once more
            // before picking a level to host.
            bool useLocalLevel = (!u.BellaRenFirebase.isUserValid && !soloPlay);
            bool firebaseRequestDidFail = false;
            // Each pass first looks for a room to join, then, once a level is picked, registers a
            // new room. Every continue restarts the pass, which repeats the room lookup.
            while (true)
            {
                List<int> ids = new List<int>();
                if (!soloPlay)
                {
                    List<u.BellaRenFirebase.MatchRoomData> rooms = null;
                    u.BellaRenFirebase.GetMatchRooms(matchPrefix, _rooms => rooms = rooms ?? _rooms);
                    // The room list gets 12 s, or 6 s once a request has already timed out. A
                    // timeout is treated as an empty list.
                    float timeout = Time.time + (firebaseRequestDidFail ? 6 : 12);
                    while (rooms == null)
                    {
                        if (Time.time >= timeout)
                        {
                            firebaseRequestDidFail = true;
                            rooms = new List<u.BellaRenFirebase.MatchRoomData>();
                        }
                        else
                        {
                            yield return null;
                        }
                    }

                    int maxPlayersInThisRoom = soloPlay ? 0 : (isRace ? maxPlayersPerRoomRace : (isPlayground ? maxPlayersPerRoomPlayground : maxPlayersPerRoom));
                    // Only rooms newer than the stale cutoff, with a nonzero level id and a free
                    // slot, are candidates. Because recency rises to each accepted room's
                    // timeCreated, the newest candidate wins.
                    int recency = GetStaleRoomCreatedTime();
                    foreach (var room in rooms)
                    {
                        int id = room.id;
                        ids.Add(id);
                        int roomRecency = room.d.timeCreated;
                        if (roomRecency > recency && room.d.levelId != 0 && room.d.playerCount < maxPlayersInThisRoom)
                        {
                            recency = roomRecency;
                            string instance = IntToPrefixInstance(matchPrefix, id);
                            nextLevelRef = new LevelRef(instance, room.d.levelId, instance, false, false);
                        }
                    }
                    if (nextLevelRef != null)
                    {
                        if (!SingleMonoBehaviour<SaveLoadManager>.instance.SelectLevel(nextLevelRef, false, false))
                            yield break;
                        isJoining = true;
                        break;
                    }
                }

                if (useLocalLevel)
                {
                    yield return new WaitForSeconds(4);
                    useLocalLevel = false;
                    continue;
                }
                // No room to join: pick a level of any type (GameMode.count) and exit to the last
                // mode if none is found. The continue runs the room search once more before
                // hosting.
                if (playAssocLevel == null)
                {
                    yield return PickRandomLevel(startMode, GameMode.count, lr => playAssocLevel = lr);
                    if (playAssocLevel == null)
                    {
                        ExitToLastMode();
                        yield break;
                    }
                    continue;
                }

                int newLevelId = -1;
                int ugid;
                if (!soloPlay)
                {
                    // The new room number is the lowest id missing from the fetched list, so ids
                    // 0, 1 and 3 give 2. The entry starts with this client as its only player.
                    ugid = 0;
                    while (ids.Contains(ugid)) ugid++;
                    u.BellaRenFirebase.MatchRoomData matchRD = new u.BellaRenFirebase.MatchRoomData();
                    matchRD.id = ugid;
                    matchRD.d.timeCreated = u.SmallTime.Now();

                    matchRD.d.levelId = playAssocLevel.id;

                    matchRD.d.playerCount = 1;

                    // SetMatchData reports the level id to use. The loop waits up to 299 frames
                    // for it, and on timeout restarts the whole pass, including a fresh room
                    // search.
                    u.BellaRenFirebase.SetMatchData(matchPrefix, matchRD, _newLevelId => newLevelId = _newLevelId);

                    int attempts = 300;
                    while (newLevelId == -1 && --attempts > 0)
                    {
                        yield return null;
                    }
                    if (attempts <= 0)
                    {
                        continue;
                    }
                }
                else
                {
                    // Solo rooms are named after the player's own ugid and use the picked level's
                    // id directly, with nothing registered remotely.
                    ugid = LoginManager.ugid;
                    newLevelId = playAssocLevel.id;
                }
                nextLevelRef = new LevelRef(playAssocLevel.title, newLevelId, IntToPrefixInstance(matchPrefix, ugid), false, false);

                if (!SingleMonoBehaviour<SaveLoadManager>.instance.SelectLevel(nextLevelRef, false, false))
                    yield break;

                // Records the hosted level in the recent-levels ring so PickRandomLevel avoids it
                // next time.
                recentlyPlayedMru[recentlyPlayedMruPut++ % recentlyPlayedMru.Length] = newLevelId;
                isHostingNewMatch = true;
                break;
            }
        }
        else if (isJoinLevel)
        {
            // The requested instance is consumed here so a later connect does not reuse it.
            string inst = joinLevelInstance;
            joinLevelInstance = null;
            isJoining = true;
            // An offline instance is 'o' plus the level name, so the name is the rest of the
            // string. Any other instance number serves as the level id.
            if (IsInstanceOffline(inst))
            {
                nextLevelRef = new LevelRef(inst.Substring(1), 0, inst, false, false);
            }
            else
            {
                nextLevelRef = new LevelRef(inst, RoomInstanceToInt(inst), inst, false, false);
            }
        }
        else if (isPersonalDaldatec)
        {
            nextLevelRef = menuToLevelRef;
        }
        else
        {
            nextLevelRef = SaveLoadManager.active;
        }

        // Fills in a missing instance name: 'p' plus the level id, or 'o' plus the level name when
        // the id is 0. New levels and gizmo sessions get a random 0–65535 suffix so each session
        // has its own room; for example, id 37 may become 'p3712345'.
        if (nextLevelRef.instance == null)
        {
            var inst = nextLevelRef.id != 0 ?
                IntToNormalInstance(nextLevelRef.id) :
                prefixOffline + nextLevelRef.name;
            if (nextLevelRef.isNew || isMenuToGizmo)
            {
                inst += UnityEngine.Random.Range(0, ushort.MaxValue + 1);
            }

            nextLevelRef.instance = inst;
        }

        // The target is published before joining, because OnJoinedRoom, GenerateRoomOptions and
        // the failure handlers read SaveLoadManager.active.
        SaveLoadManager.active = nextLevelRef;
        u.BellaRenFirebase.SetPlayerStatus(startMode);
        bool canJoin = false;
        // A room can only be joined from the master server or a lobby. If the client is already in
        // a room or disconnecting, this coroutine stops without joining.
        while (!canJoin)
        {
            switch (PhotonNetwork.NetworkClientState)
            {
                case ClientState.JoinedLobby:
                case ClientState.ConnectedToMasterServer:
                    canJoin = true;
                    break;
                case ClientState.Joined:
                case ClientState.DisconnectingFromGameServer:
                case ClientState.Disconnecting:
                case ClientState.Disconnected:
                    yield break;
                default:
                    yield return null;
                    break;
            }
        }

        isRecoveringFromLostPhoton = false;
        // Per-room player properties are reset before joining. Clearing the initialized flag lets
        // the new room's master run its first-join setup in OnPlayerEnteredRoom, the team starts
        // at 0, and skill is published only when above 0.125.
        PhotonProps.ClearInitialized(PhotonNetwork.LocalPlayer);
        PhotonProps.SetTeam(PhotonNetwork.LocalPlayer, 0);
        PhotonNetwork.LocalPlayer.CustomProperties.Remove("t");
        float skill = LoginManager.GetSkill();
        if (skill > 0.125f)
        {
            PhotonProps.SetSkill(PhotonNetwork.LocalPlayer, skill);
        }

        yield return null;

        // Targets found in the room list or named by the player are only joined. Otherwise
        // JoinOrCreateRoom creates the room with GenerateRoomOptions if it does not exist.
        bool joinStarted;
        if (isJoining)
            joinStarted = PhotonNetwork.JoinRoom(nextLevelRef.instance);
        else
            joinStarted = PhotonNetwork.JoinOrCreateRoom(nextLevelRef.instance, GenerateRoomOptions(), null);
        PhotonHandler.SendAsap = true;
        // If the call could not be sent, the player leaves to the last mode and the handle is
        // cleared at once. The failure callbacks handle rejections that arrive later.
        if (!joinStarted)
        {
            ExitToLastMode();
            doPhotonConnect = EvviNex.TRoutines.TRoutine.Null;
        }

        // After a 1 s pause, unused resources may be released. Clearing the handle marks that no
        // connect is running.
        yield return UGen.waitFor1Second;

        MemoryManager.UnloadResourcesAndCollectGarbageIfAppropriate();
        doPhotonConnect = EvviNex.TRoutines.TRoutine.Null;
    }

    /// <summary>
    /// Chooses a level record for hosting and passes it, or null, to onComplete. The search tag
    /// comes from the mode, or from the game mode name in rampage and race. Results are cached per
    /// tag, and a failed request caches an empty list.
    /// </summary>
    static IEnumerator PickRandomLevel(StartMode mode, GameMode gameMode = GameMode.count, Action<LevelRecord> onComplete = null)
    {
        string tag = mode == StartMode.race ? "race" : mode == StartMode.timeTrial ? "ranked" : "playground";
        if (ScoreManager.isRampage || ScoreManager.isRace)
        {
            tag = ScoreManager.gameMode.ToString();
        }
        SearchArenasData searchData = new SearchArenasData()
        {
            Page = 1,
            Tags = new string[] { tag },
            SortOrder = "alphanumeric",
            Status = "published",
            TimePeriod = "allTimeFilterString",
            SearchString = string.Empty
        };
        LevelRecord[] levels = SaveLoadManager.GetQuickmatchCache(tag);
        if (levels == null)
        {
            yield return u.Server.PostSearchArena(searchData,
                response =>
                {
                    levels = response.arenas ?? new LevelRecord[0];
                    SaveLoadManager.SetQuickmatchCache(levels, tag);
                    SingleMonoBehaviour<SaveLoadManager>.instance.AddUsersToArenaCache(response.owners);
                },
                errors =>
                {
                    levels = new LevelRecord[0];
                }).Wait();
        }
        if (levels == null)
        {
            Debug.LogError("Missing quickmatch level cache");
            onComplete?.Invoke(null);
            yield break;
        }
        LevelRecord randomLevel = null;
        // Until the PlayAssociation2 NUX target is completed, the level titled No Man's Land is
        // forced; if several match, the last one wins.
        if (!PersistantSingletonMonobehaviour<NUXManager>.instance.HasCompletedTarget(NUXTarget.PlayAssociation2))
        {
            for (int i = 0; i < levels.Length; i++)
            {
                if (levels[i].title.Contains("No Man's Land"))
                {
                    randomLevel = levels[i];
                }
            }
            if (randomLevel == null)
            {
                Debug.LogError("NUX AI Match - Could NOT find beginner map!");
            }
        }
        // Weighted random pick. Each level not in the recent list scores its rating weight times a
        // random value in [0,1], and the highest score wins, with ties going to the later level. A
        // level with weight 2 usually beats one with weight 1, but not always.
        var randMax = 0f;
        if (randomLevel == null)
        {
            foreach (var level in levels)
            {
                if (!recentlyPlayedMru.Contains(level.id))
                {
                    float r = level.GetRatingWeight() * UnityEngine.Random.value;
                    if (r >= randMax)
                    {
                        randMax = r;
                        randomLevel = level;
                    }
                }
            }
        }
        // If every level was recently played, one is picked uniformly from all of them.
        if (randomLevel == null)
        {
            if (levels.Length != 0)
            {
                randomLevel = levels[UnityEngine.Random.Range(0, levels.Length)];
            }
            else
            {
                // With no levels at all, a request for a specific game mode falls back to any
                // mode. Otherwise the search is retried, counted by pickRandomLevelRetryCounter:
                // the first call and two retries run, then the counter resets and null is
                // reported.
                if (gameMode < GameMode.count)
                {
                    Debug.LogError("Couldn't find any levels of the specified type! (" + gameMode.ToString() + ") - Picking new random level of any type.");

                    yield return EvviNex.TRoutines.TRoutine.Start(PickRandomLevel(mode, GameMode.count, onComplete), true);
                    yield break;
                }
                else
                {
                    Debug.LogError("levels.Count == 0 and GameMode is invalid. Couldn't find any levels!");
                    pickRandomLevelRetryCounter++;

                    if (pickRandomLevelRetryCounter < 3)
                    {
                        Debug.LogError("Retrying PickRandomLevel attempt #: " + pickRandomLevelRetryCounter);
                        yield return PickRandomLevel(mode, gameMode, onComplete);
                        yield break;
                    }
                    pickRandomLevelRetryCounter = 0;
                    onComplete?.Invoke(null);
                    yield break;
                }
            }
        }
        onComplete?.Invoke(randomLevel);
    }
    private static int pickRandomLevelRetryCounter = 0;

    /// <summary>
    /// Gizmo and race-challenge sessions restart in their own mode; everything else goes back to
    /// the prelobby. OnDisconnected also calls this by name through Invoke, so renaming it breaks
    /// that call.
    /// </summary>
    internal void ExitToLastMode()
    {
        if (isMenuToGizmo || isRaceChallenge)
        {
            GameStateManager.instance.ExitLevelToNewStartMode(startMode);
        }
        else
        {
            GameStateManager.instance.ExitToPreLobby();
        }
    }
    /// <summary>
    /// matchMakingPool holds the queue prefix while waiting ('x' when idle) and defines
    /// isMatchmaking. partyMatchmakingPool keeps the last queued prefix after the queue ends, so
    /// DoPhotonConnect joins the same pool.
    /// </summary>
    internal static char matchMakingPool = prefixInvalid;
    static char partyMatchmakingPool = prefixInvalid;
    /// <summary>
    /// Latest queue snapshot from GetQueuedPlayers. It is null when idle or after a negative count.
    /// </summary>
    internal static u.QueuedPlayersResult matchMakingPlayersQueued = null;

    internal static bool isMatchmaking { get { return matchMakingPool != prefixInvalid; } }

    internal static void CloseOpenMatchMakingToken()
    {
        u.BellaRenFirebase.QuepidUnregister();
    }

    /// <summary>
    /// Logs cancellation analytics only if a queue was active, clears the pool, token and snapshot,
    /// and in the prelobby tells the other clients this player left the queue.
    /// </summary>
    internal static void StopMatchmaking()
    {
        if (isMatchmaking)
            CancelledMatchmakingAnalytics();
        matchMakingPool = prefixInvalid;
        CloseOpenMatchMakingToken();
        matchMakingPlayersQueued = null;
        if (isPreLobby && PhotonNetwork.InRoom)
        {
            PlayerCharacter pc = PlayerCharacter.localInstance;
            if (pc)
            {
                pc.photonView.RPC("RpcSetInQuickMatchQueue", RpcTarget.Others, false, false);
            }
        }
    }

    internal static void CancelledMatchmakingAnalytics()
    {
        switch (matchMakingPool)
        {
            case prefixQuickMatch:
            case prefixJuniorQuickMatch:
                {
                    UGen.GALogEvent("BattleQueCancelled");
                    break;
                }
            case prefixRace:
                {
                    UGen.GALogEvent("RaceQueCancelled");
                    break;
                }
        }
        UGen.GALogEvent("MatchQueCancelled");
    }

    /// <summary>
    /// Queue loop. It stops any running queue, waits for the previous loop to exit, then records
    /// the pool and polls GetQueuedPlayers every 2 s. It ends when enough players are queued, the
    /// give-up time passes, or the queue is cancelled. On launch it plays the found sound, shows
    /// the launching state for 1.5 s and exits into the matching mode.
    /// </summary>
    static IEnumerator WaitOnMatchCorroutoutine(char quePrefix, bool allowJoinInProgress)
    {
        // StopMatchmaking resets the pool to 'x', so this runs at most once. It also makes an
        // older loop see !isMatchmaking and exit.
        while (isMatchmaking)
        {
            StopMatchmaking();
        }
        while (isMatchCoroutineRunning)
        {
            yield return null;
        }


        isMatchCoroutineRunning = true;

        waitQMTimestamp = Time.time;
        matchMakingPool = quePrefix;
        partyMatchmakingPool = quePrefix;

        switch (quePrefix)
        {
            case prefixSolo:
            case prefixJuniorQuickMatch:
            case prefixQuickMatch:
                UGen.GALogEvent("QueStartBattle");
                UGen.GALogEventWithCondition("D0QueStartBattle", LoginManager.IsD0);

                if (GameStateManager.IsCommonsOutpost && PersistantSingletonMonobehaviour<NUXManager>.instance.isFinished) {
                    PlayerPrefs.SetInt(NavigationPanel.playedAfterNUX, 1);
                }
                break;
            case prefixRace:
                UGen.GALogEvent("QueStartRace");
                break;
            default:
                break;
        }

        // Deadline in real time since startup, using the race timeout for race queues.
        float giveupTime = Time.realtimeSinceStartup + (IsPrefixRace(quePrefix) ? maxTimeToMatchMakeRace : maxTimeToMatchMake);

        bool isFirstRun = true;

        while (true)
        {
            if (!isMatchmaking)
            {
                SingleMonoBehaviourAuto<MatchQueue>.instance.Exit();
                break;
            }

            bool requestResponse = false;
            bool requestComplete = false;

            // A single-player allowance, solo play or a passed deadline launches without querying
            // the queue.
            if (ScoreManager.allowSingleQM || soloPlay || Time.realtimeSinceStartup >= giveupTime)
            {
                requestResponse = true;
                requestComplete = true;
            }
            else
            {
                // The callback ignores replies that arrive after cancellation. A negative count
                // launches at once. The launch needs the count to reach the race or normal minimum
                // from PregameMultiplayer.
                u.BellaRenFirebase.GetQueuedPlayers(quePrefix, allowJoinInProgress, _response =>
                {
                    u.QueuedPlayersResult result = (u.QueuedPlayersResult)_response;
                    if (!isMatchmaking)
                        return;
                    requestComplete = true;
                    if (result.count < 0)
                    {
                        requestResponse = true;
                        matchMakingPlayersQueued = null;
                        return;
                    }

                    // On the first reply, before QuepidRegisterWaiting has run, this player is
                    // added to the count and the portraits; 2 others queued therefore count as 3.
                    if (isFirstRun)
                    {
                        result.count++;
                        UGen.Add(ref result.ugids, LoginManager.ugid);
                    }

                    matchMakingPlayersQueued = result;
                    SingleMonoBehaviourAuto<MatchQueue>.instance.UpdatePortraits(matchMakingPlayersQueued.ugids);
                    requestResponse = result.count >= (IsPrefixRace(quePrefix) ? PregameMultiplayer.minPlayersToMatchMakeRace : PregameMultiplayer.minPlayersToMatchMake);
                });
            }

            // Waits for the reply. A cancellation breaks out early, and because requestComplete is
            // then still false, the outer loop ends too.
            while (!requestComplete)
            {
                if (!isMatchmaking)
                {
                    SingleMonoBehaviourAuto<MatchQueue>.instance.Exit();
                    break;
                }
                yield return null;
            }
            if (!requestComplete)
            {
                break;
            }

            if (requestResponse)
            {
                StopMatchmaking();

                MasterAudio.PlaySoundAndForget("QuickMatchFound");

                SingleMonoBehaviourAuto<MatchQueue>.instance.SetState(MatchQueue.QueueState.Launching);

                yield return new WaitForSeconds(1.5f);

                // Clears the party's queue event before the session switch.
                if (PartyManager.instance.PartyExists)
                {
                    PartyManager.instance.ResetPartyQueueEvent();
                }

                switch (quePrefix)
                {
                    case prefixSolo:
                    case prefixJuniorQuickMatch:
                    case prefixQuickMatch:
                        GameStateManager.instance.ExitToTimeTrial();
                        break;
                    case prefixPlayground:
                        GameStateManager.instance.ExitToPlayground();
                        break;
                    case prefixRace:
                        GameStateManager.instance.ExitToRace();
                        break;
                    default:
                        break;
                }

                break;

            }

            // Registration as waiting happens only after the first query has counted this player
            // locally.
            if (isFirstRun)
            {
                isFirstRun = false;
                u.BellaRenFirebase.QuepidRegisterWaiting(quePrefix);
            }

            yield return new WaitForSeconds(2.0f);
        }
        isMatchCoroutineRunning = false;
    }

    /// <summary>
    /// Beginners are always treated as solo.
    /// </summary>
    internal static void StartMatchmaking(char matchPrefix, bool _solo, bool allowJoinInProgress)
    {
        soloPlay = _solo || LoginManager.isBeginner;
        StartMatchmaking(matchPrefix, allowJoinInProgress);
    }
    /// <summary>
    /// Queuing again for the pool already being waited on does nothing. Another prefix starts a new
    /// loop, which stops the current one. In the prelobby, other clients are told this player
    /// joined the queue.
    /// </summary>
    internal static void StartMatchmaking(char queuePrefix, bool allowJoinInProgress)
    {
        if (matchMakingPool == queuePrefix)
            return;
        instance.StartCoroutine(WaitOnMatchCorroutoutine(queuePrefix, allowJoinInProgress));

        if (isPreLobby)
        {
            PlayerCharacter pc = PlayerCharacter.localInstance;
            if (pc)
            {
                pc.photonView.RPC("RpcSetInQuickMatchQueue", RpcTarget.Others, false, true);
            }
        }
    }

    /// <summary>
    /// Room settings for JoinOrCreateRoom. The player cap is 20 for personal rooms, 0 (no limit)
    /// for the prelobby and 16 otherwise. Custom properties are n (level name), u (level id) and m
    /// (game mode, GameMode.count outside playground and race); construction sessions also set s to
    /// the construction state.
    /// </summary>
    private Photon.Realtime.RoomOptions GenerateRoomOptions()
    {
        LevelRef level = SaveLoadManager.active;
        GameMode gameMode = GameMode.count;
        if (isPlayground || isRace)
        {
            gameMode = ScoreManager.gameMode;
        }

        int levelId = level.id;
        var roomOptions = new Photon.Realtime.RoomOptions
        {
            MaxPlayers = (byte)(isPersonalDaldatec ? 20 : isPreLobby ? maxPlayersInLobbyHard : maxPlayersPerRoomPersonalDaldatec),
            CustomRoomProperties = new ExitGames.Client.Photon.Hashtable
            {
                { "n", level.name },
                { "u", levelId },
                { "m", (byte)gameMode }
            }
        };
        if (GameStateManager.isStateConstruction)
        {
            roomOptions.CustomRoomProperties["s"] = (byte)GameState.construction;
        }
        return roomOptions;
    }

    /// <summary>
    /// With shufflePlayground on, the mode moves to the next one: rampage to infection, keep-away
    /// to rampage, tag and infection to keep-away, anything else to rampage or infection at random.
    /// With it off the mode is unchanged. Team markers are marked dirty either way.
    /// </summary>
    static void ChoosePlaygroundGameMode()
    {
        var gameMode = ScoreManager.gameMode;
        switch (gameMode)
        {
            case GameMode.rampage:
                gameMode = shufflePlayground ? GameMode.infection : gameMode; break;
            case GameMode.keepAway:
                gameMode = shufflePlayground ? GameMode.rampage : gameMode; break;
            case GameMode.tag:
                gameMode = shufflePlayground ? GameMode.keepAway : gameMode; break;
            case GameMode.infection:
                gameMode = shufflePlayground ? GameMode.keepAway : gameMode; break;
            default:
                gameMode = shufflePlayground ? (UnityEngine.Random.Range(0, 2) == 0 ? GameMode.rampage : GameMode.infection) : gameMode; break;
        }
        ScoreManager.gameMode = gameMode;
        Team.teamMarkersDirty = true;
    }

    /// <summary>
    /// Runs on the master when a client enters destruction, sent from CheckRoomStateAndMode. Unless
    /// the game has ended, it reports the late join and sends that client every voxel spawned since
    /// load, plus each player's hit log.
    /// </summary>
    [PunRPC]
    void RpcHostJoinedDestruction(PhotonMessageInfo mi)
    {
        if (!ScoreManager.hasGameEnded)
        {
            var timeInMatchSeconds = PhotonProps.GetTimeSinceMatchStart(PhotonNetwork.CurrentRoom);
            MiniGame.MiniGame.StaticPlayerJoinedInProgress(mi.Sender, timeInMatchSeconds);

            var voxelCount = ConstructionManager.GetSpawnedVoxelCount();
            if (voxelCount > 0)
            {
                short[] voxelTypes = new short[voxelCount];
                Vector3[] voxelPositions = new Vector3[voxelCount];
                // Voxel ids are voxelIDCounterAtLoadEnd + i, and the receiver spawns with the same
                // offsets, so the arrays stay aligned by index. A missing voxel is filled with a
                // Cube at (0,1,0) instead of being skipped, which keeps that alignment.
                for (var i = 0; i < voxelCount; i++)
                {
                    var voxel = DestructionGameStateManager.GetVoxelData(unchecked((int)(i + ConstructionManager.voxelIDCounterAtLoadEnd)));
                    if (voxel)
                    {
                        voxelTypes[i] = (short)voxel.voxelType;
                        voxelPositions[i] = voxel.transform.position;
                    }
                    else
                    {
                        voxelTypes[i] = (short)VoxelType.Cube;
                        voxelPositions[i] = new Vector3(0, 1, 0);
                    }
                }

                photonView.RPC("RpcBulkUpdateVoxelStatus", mi.Sender, true, voxelTypes, voxelPositions);
            }

            // get the damage logs
            foreach (PlayerCharacter pc in PlayerCharacter.allPlayers)
            {
                SendPCHits(pc, mi.Sender);
            }
        }

    }

    /// <summary>
    /// Sends a player's rampage block count, then copies their hit records into parallel arrays,
    /// one index per hit, and sends them. The hit RPC is skipped when there are no hits.
    /// OnJoinedRoom passes a null target after a rejoin.
    /// </summary>
    public static void SendPCHits(PlayerCharacter pc, Player target)
    {
        if (ScoreManager.isRampage && pc.stats.blocksDestroyed > 0)
        {
            pc.photonView.RPC("RpcSetBlocksDestoryed", target, RpcTarget.Others, false, pc.stats.blocksDestroyed);
        }
        int count = pc.hits.Count;
        if (count == 0) return;
        int[] targetIds = new int[count];
        float[] serverTimes = new float[count];
        bool[] wasKill = new bool[count];
        bool[] wasAssist = new bool[count];
        bool[] sourceInGizmo = new bool[count];
        bool[] targetIsGizmo = new bool[count];
        byte[] weapons = new byte[count];
        for (int i = 0; i < count; i++)
        {
            targetIds[i] = pc.hits[i].targetId;
            serverTimes[i] = pc.hits[i].serverTime;
            wasKill[i] = pc.hits[i].wasKill;
            wasAssist[i] = pc.hits[i].wasAssist;
            sourceInGizmo[i] = pc.hits[i].sourceInGizmo;
            targetIsGizmo[i] = pc.hits[i].targetIsGizmo;
            weapons[i] = (byte)pc.hits[i].weapon;
        }
        pc.photonView.RPC("RpcSetPlayerKills", target, RpcTarget.Others, false, targetIds, serverTimes, wasKill, wasAssist, sourceInGizmo, targetIsGizmo, weapons);
    }

    /// <summary>
    /// Non-master clients arriving in an active non-match session get the match intro, unless they
    /// are already ready, in a personal room or recovering from a lost connection.
    /// </summary>
    void ClientJoinedDestruction()
    {
        if (GameStateManager.isInActiveMatch && !PhotonNetwork.IsMasterClient && !isMatch && !PlayerCharacter.localInstance.isReadyToBeginMatch && !isPersonalDaldatec && !NetworkManager.isRecoveringFromLostPhoton)
        {
            GameStateManager.instance.StartMatchIntroScreen();
        }
    }

    /// <summary>
    /// Ignored outside destruction or when either array is null. If the lengths differ, only the
    /// shorter length is used.
    /// </summary>
    [PunRPC]
    void RpcBulkUpdateVoxelStatus(short[] voxelTypes, Vector3[] voxelPositions)
    {
        if (!GameStateManager.isStateDestruction)
            return;
        if (voxelTypes == null || voxelPositions == null)
            return;
        var length = Math.Min(voxelTypes.Length, voxelPositions.Length);
        for (var i = 0; i < length; i++)
        {
            ConstructionManager.SpawnVoxelLocal((VoxelType)voxelTypes[i], voxelPositions[i], ConstructionManager.voxelIDCounterAtLoadEnd + i);
        }
    }

    /// <summary>
    /// Publishes the game state and mode as room properties s and m; other clients apply them in
    /// OnRoomPropertiesUpdate through CheckRoomStateAndMode. It refuses states other than
    /// destruction, construction and lobby.
    /// </summary>
    public void UpdateGameStateSettings()
    {
        if (!GameStateManager.isStateDestruction && !GameStateManager.isStateConstruction && !GameStateManager.isStateLobby)
        {
            UnityEngine.Debug.LogError("Invalid game state " + GameStateManager.gameState);
            return;
        }
        var hashtable = new ExitGames.Client.Photon.Hashtable()
        {
            { "s", (byte)GameStateManager.gameState }
			, { "m", (byte)ScoreManager.gameMode }
        };
        PhotonNetwork.CurrentRoom.SetCustomProperties(hashtable);
    }

    /// <summary>
    /// Resets per-room flags, restores the default timeouts and stores serverTimeOffset as server
    /// time minus local fixed time.
    /// </summary>
    public void OnJoinedRoom()
    {
        NetworkConnectivityView.EndProblem();
        ResetPhotonTimeout();
        endedFurtherMatchmaking = false;
        UGen.GALogEvent("PhotonJoinedRoom");
        ScoreManager.hasGameEnded = false;
        UGen.LogCrashlytics("PhotonJoinedRoom");

        GameStateManager.serverTimeOffset = GameStateManager.GetServerTimeAsDouble() - Time.fixedUnscaledTime;
        PhotonNetwork.disableStateUpdates = false; // allow photon state updates on join to play sounds/do stuff

        mapStartIncrementor++;
        // randomMatchId is positive only outside DoPhotonConnect's path. In that case the level is
        // reselected from the room's properties, and the master allows rollback.
        if (isTimeTrial || isRace)
        {
            // Join race or quickmatch
            if (randomMatchId > 0)
            {
                if (!SingleMonoBehaviour<SaveLoadManager>.instance.SelectLevel(new LevelRef(PhotonNetwork.CurrentRoom), PhotonNetwork.IsMasterClient, false))
                    return;
            }
        }

        if (LoginManager.player != null && !UGen.IsNullOrEmpty(LoginManager.player.name))
        {
            PhotonNetwork.NickName = LoginManager.player.name;
        }

        // The master of an outpost room reports it as holding 1 player.
        if (PhotonNetwork.IsMasterClient && isPreLobby)
        {
            u.BellaRenFirebase.UpdateOutpostPlayerCount(commonsInstance, 1);
        }

        // A personal room loads its level from the room's properties unless this is a rejoin. The
        // welcome chat runs 1 s later in every case.
        if (isPersonalDaldatec)
        {
            if (!isRecoveringFromLostPhoton)
            {
                if (!SingleMonoBehaviour<SaveLoadManager>.instance.SelectLevel(new LevelRef(PhotonNetwork.CurrentRoom, true), PhotonNetwork.IsMasterClient, false))
                    return;
                var pc = roomPlayerCount;
            }
            StartCoroutine(DelayPersonalDaldatecChat());
        }

        // After a rejoin, the avatar is recreated at the cached pose. The old character's hits,
        // deaths, domination and stats move to it and are resent, and non-masters then resync room
        // state and mode.
        if (isRecoveringFromLostPhoton)
        {
            GameObject avatar = GameStateManager.InstantiateAvatar(PlayerCharacter.cachedLastPosition, PlayerCharacter.cachedLastRotation);
            if (PlayerCharacter.cachedPlayer)
            {
                PlayerCharacter tempPlayer = PlayerCharacter.cachedPlayer;
                PlayerCharacter.cachedPlayer = null;
                var newPlayer = avatar.GetComponent<PlayerCharacter>();
                newPlayer.hits = tempPlayer.hits;
                newPlayer.deaths = tempPlayer.deaths;
                newPlayer.isDominating = tempPlayer.isDominating;
                newPlayer.dominatedBy = tempPlayer.dominatedBy;
                newPlayer.stats = tempPlayer.stats;

                SendPCHits(newPlayer, null);
            }

            if (!PhotonNetwork.IsMasterClient)
            {
                CheckRoomStateAndMode();
            }
            isRecoveringFromLostPhoton = false;
        }

        u.BellaRenChat.JoinRoom(PhotonNetwork.CurrentRoom.Name);
    }

    /// <summary>
    /// The 1 s delay lets the room settle. The mode is checked again because the player may have
    /// left in the meantime.
    /// </summary>
    internal IEnumerator DelayPersonalDaldatecChat()
    {
        yield return new WaitForSeconds(1.0f);

        if (isPersonalDaldatec)
        {
            SingleWindow<ChatManager>.instance?.GetGeneralChat()?.Clear();
            u.SocialServer.SendWelcomeMessage();
            FindObjectOfType<HomeBasePrivateButton>()?.Refresh();
        }
    }

    /// <summary>
    /// Non-outpost names give "error"; outpost names resolve by their instance number.
    /// </summary>
    internal static string GetCommonsNameFromInstance(string inst)
    {
        if (!IsInstanceLobby(inst))
            return "error";

        return u.BellaRenChat.GetNameById(RoomInstanceToInt(inst));
    }

    /// <summary>
    /// Clears the room kill trigger on every leave, but skips the remaining leave handling while
    /// the app is quitting.
    /// </summary>
    public void OnLeftRoom()
    {
        u.BellaRenFirebase.ClearRoomKillTrigger(true);

        if (StatisticsManager.isQuitting)
            return;

        u.BellaRenChat.LeaveRoom();
    }

    public void OnLeftLobby()
    {
        if (StatisticsManager.isQuitting)
            return;
    }

    static float lastDisconnect = 0;
    const float disconntectTimeToUseTCP = 30;

    /// <summary>
    /// Handles every disconnect. It clears room state and any running connect, and may switch to
    /// TCP. It then either gives up with a quit dialog, retries a rejoin, or after 2 s exits to the
    /// last mode or restarts the connection.
    /// </summary>
    void IConnectionCallbacks.OnDisconnected(DisconnectCause cause)
    {
        u.BellaRenFirebase.ClearRoomKillTrigger(true);

        AbortPhotonConnect();

        PhotonNetwork.LeftRoomCleanup();

        float now = Time.realtimeSinceStartup;

        // Switches to TCP when the client never reached the master or has already failed more than
        // once.
        if (!useTCP)
        {
            if (!hasConnectedToMasterAtLeastOnce || connectFails > 1)
            {
                UGen.GALogEvent("PhotonSwitchToTCP");

                // we have disconnected rapidly more than 1 time OR we never connected to master in the first place
                useTCP = true;
            }
        }
        lastDisconnect = now;

        isRecoveringFromLostPhoton = false;

        if ((GameStateManager.IsQuitting()))
            return;

        if (isAvatarCustomization)
            return;


        // A drop within 8 s after the app resumes is tagged 'P' in the analytics names.
        bool deep = (Time.realtimeSinceStartup <= (StatisticsManager.pauseEndTime + 8f)); // 8 second window after app pause ends
        string deepStr = deep ? "P" : "";

        UGen.GALogScreen(string.Format("LostPhoton{0}{1}", deepStr, cause));
        UGen.GALogEvent(string.Format("PhotonDisconnect{0}{1}", deepStr, cause));

        // More than 6 failures (3 if the master was never reached) open the quit dialog instead of
        // retrying.
        connectFails++;
        if (connectFails > (hasConnectedToMasterAtLeastOnce ? 6 : 3)) // Never connected to master at all? Must be network problem.
        {
            SingleModalContent<DialogBox>.instance.OpenErrorNotification("There appears to be an issue with the Internet connection.  Please check your connection and try again in a few minutes.", StatisticsManager.Quit, "Quit");
            UGen.GALogEvent("PhotonDisconnectHard");
            return;
        }

        if (!LoginManager.isLoggedInAndIsSceneLoaded)
            return;

        // A disconnect requested by this client undoes the increment once and clears
        // hasConnectedToMasterAtLeastOnce. Unless a master connection succeeds first, the next
        // disconnect then switches to TCP.
        if (cause == DisconnectCause.DisconnectByClientLogic)
        {
            if (hasConnectedToMasterAtLeastOnce)
            {
                connectFails--;
                hasConnectedToMasterAtLeastOnce = false;
            }
        }
        else
        {
            // In play states with an active level, a rejoin is tried while the protocol in use
            // matches useTCP. Once useTCP has flipped but the protocol is still UDP, the code
            // falls through to the delayed exit or Restart, and Restart's connect applies TCP.
            switch (GameStateManager.gameState)
            {
                case GameState.destruction:
                case GameState.construction:
                case GameState.lobby:
                    NetworkConnectivityView.StartProblem("Lost connection, Reconnecting...");
                    if (SaveLoadManager.active != null)
                    {
                        if (!useTCP || PhotonNetwork.PhotonServerSettings.AppSettings.Protocol == ConnectionProtocol.Tcp)
                        {
                            StartCoroutine(ReconnectAndRejoin());
                            return;
                        }
                    }
                    break;
            }
        }

        // Uses Invoke by method name: activated users return to their last mode, others restart
        // the connection.
        if (LoginManager.user.isActivated)
        {
            Invoke("ExitToLastMode", 2f);
        }
        else
        {
            Invoke("Restart", 2f);
        }
    }

    /// <summary>
    /// Lets each window react before it is closed, overlays first and then the window stack. A
    /// window that popped itself in OnNetworkError is not popped again.
    /// </summary>
    public void PopWindowsOnNetworkError()
    {
        while (WindowManager.nonWindowStack.Count > 0)
        {
            var w = WindowManager.nonWindowStack.Peek();
            w.OnNetworkError();
            if (WindowManager.nonWindowStack.Contains(w))     // make sure the window didn't pop itself during the error callback
                w.Pop();
        }

        while (WindowManager.stack.Count > 0)
        {
            UGenBaseWindow w = WindowManager.stack.Peek();
            w.OnNetworkError();
            if (WindowManager.stack.Contains(w))     // make sure the window didn't pop itself during the error callback
                w.Pop();
        }
    }

    void DisconnectedFromPhotonAndCouldNotRejoin()
    {
        SingleModalContent<DialogBox>.instance.OpenErrorDialog("There appears to be an issue with the Internet connection.  Please try again.",
            OnDisconnectedFromPhoton, "Retry", StatisticsManager.Quit, "Quit");
    }

    /// <summary>
    /// The Retry choice reloads the player's personal room when in one, otherwise it returns to the
    /// overmap.
    /// </summary>
    void OnDisconnectedFromPhoton()
    {
        if (isPersonalDaldatec)
        {
            GameStateManager.LoadCurrentPersonalDaldatec();
        }
        else
        {
            GameStateManager.instance.ExitToOvermap();
        }
    }

    public void InviteSteamFriendsToPlay()
    {
    }

    public void OnCreatedRoom()
    {

    }

    /// <summary>
    /// In matches, updates statistics, closes the matchmaking token once the room is full and
    /// clears the kill trigger once 2 or more players are present. In play states, the master
    /// initializes the newcomer and updates the remote count, and every client resends its
    /// equipment after 1 s.
    /// </summary>
    public void OnPlayerEnteredRoom(Player newPlayer)
    {
        if (isMatch)
        {
            var pc = roomPlayerCount;
            if (GameStateManager.isStateDestruction && !ScoreManager.hasGameEnded)
            {
                StatisticsManager.peakPlayerCount = Convert.ToByte(math.max(StatisticsManager.peakPlayerCount, pc));
                StatisticsManager.playersJoinedInProgress += 1;
            }

            if (pc >= GetMaxPlayersInThisRoom())
            {
                CloseOpenMatchMakingToken();
            }

            if (pc > 1)
            {
                u.BellaRenFirebase.ClearRoomKillTrigger(false);
            }
        }

        if (GameStateManager.isStateConstructionOrLobby || GameStateManager.isStateDestruction)
        {
            if (PhotonNetwork.IsMasterClient)
            {
                // The initialized flag in the player's properties makes this first-join setup run
                // once per player, even across master switches.
                if (!PhotonProps.IsInitialized(newPlayer))
                {
                    PhotonProps.SetInitialized(newPlayer);
                    StartCoroutine(GameStateManager.instance.ChooseTeamForRemotePlayerWhenReady(newPlayer));

                    // Offline, personal and build-outpost levels are held only in the master's
                    // memory, so the newcomer is sent the serialized level.
                    if (!isPreLobby || GameStateManager.IsBuildOutpost)
                    {
                        LevelRef activeLevel = SaveLoadManager.active;
                        if (activeLevel != null && (activeLevel.isOffline || activeLevel.isPersonalDaldatec || GameStateManager.IsBuildOutpost))
                        {
                            MasterAudio.PlaySoundAndForget("HomeEnter");
                            byte[] levelData = SingleMonoBehaviour<SaveLoadManager>.instance.SaveLevelToMemory();
                            photonView.RPC("RPCReceiveLevel", newPlayer, true, levelData);
                        }
                    }
                }

                UpdateRoomPlayerCount();
            }

            StartCoroutine(UpdateScoreAndSyncWeapons(newPlayer));

            onPlayerEnteredRoom?.Invoke(newPlayer);
        }
    }

    internal Action<Player> onPlayerEnteredRoom = null;
    internal Action<Player> onPlayerLeftRoom = null;
    /// <summary>
    /// Updates leave statistics and score, tells the mini-game during destruction, and on the
    /// master refreshes the remote count before the leave hook runs.
    /// </summary>
    public void OnPlayerLeftRoom(Player otherPlayer)
    {
        if (isMatch && GameStateManager.isStateDestruction && !ScoreManager.hasGameEnded)
        {
            StatisticsManager.playersLeftInProgress += 1;
        }

        StartCoroutine(UpdateScoreAndSyncWeapons(null));

        if (GameStateManager.isStateDestruction)
            MiniGame.MiniGame.StaticPlayerLeft(otherPlayer);

        if (PhotonNetwork.IsMasterClient)
        {
            if (isMatch)
            {
                // When only the master remains in a match, a kill trigger is set for this room;
                // OnPlayerEnteredRoom clears it again once 2 or more players are present.
                if (roomPlayerCount == 1)
                {
                    string inst = PhotonNetwork.CurrentRoom.Name;
                    u.BellaRenFirebase.SetRoomKillTrigger(RoomInstanceToPrefix(inst), RoomInstanceToInt(inst));
                }
            }

            UpdateRoomPlayerCount();
        }

        onPlayerLeftRoom?.Invoke(otherPlayer);
    }

    /// <summary>
    /// Matches update their remote player count only until the game ends. Outposts always report
    /// under commonsInstance, not under the room name's number.
    /// </summary>
    static void UpdateRoomPlayerCount()
    {
        string inst = PhotonNetwork.CurrentRoom.Name;
        switch (GetInstanceType(inst))
        {
            case InstanceType.match:
                if (!ScoreManager.hasGameEnded) u.BellaRenFirebase.UpdateMatchPlayers(inst[0], int.Parse(inst.Substring(1)), PhotonNetwork.CurrentRoom.PlayerCount);
                break;
            case InstanceType.outpost:
                u.BellaRenFirebase.UpdateOutpostPlayerCount(commonsInstance, PhotonNetwork.CurrentRoom.PlayerCount);
                break;
        }
    }

    /// <summary>
    /// 0 when not in a room, so callers can compare it without checking InRoom.
    /// </summary>
    internal static int roomPlayerCount { get { return PhotonNetwork.InRoom ? PhotonNetwork.CurrentRoom.PlayerCount : 0; } }
    internal static IList<Player> roomPlayers { get { return PhotonNetwork.CurrentRoom.Players.Values; } }

    /// <summary>
    /// Stores the level bytes for SaveLoadManager, which reads them as remoteLevelData.
    /// </summary>
    [PunRPC]
    void RPCReceiveLevel(byte[] levelData)
    {
        SaveLoadManager.remoteLevelData = levelData;
    }

    /// <summary>
    /// After 1 s, tells a new player this client's jetpack, weapon and seat, plus the seats of AIs
    /// it controls. In destruction it refreshes goals (the master marks them stale, others rebuild
    /// them), and the master checks victory.
    /// </summary>
    IEnumerator UpdateScoreAndSyncWeapons(Player newPlayer)
    {
        yield return new WaitForSeconds(1);
        if (newPlayer != null)
        {
            var localPlayer = PlayerCharacter.localInstance;
            if (localPlayer)
            {
                bool pre = isPreLobby;
                if (localPlayer.hasJetpack)
                {
                    localPlayer.CmdSetJetpack(true, localPlayer.sceneWeaponPickup ? localPlayer.sceneWeaponPickup.GetComponent<VoxelData>().id : 0, newPlayer);
                }
                if (localPlayer.hasWeapon)
                {
                    localPlayer.CmdSetWeapon(localPlayer.weaponId, localPlayer.sceneWeaponPickup ? localPlayer.sceneWeaponPickup.GetComponent<VoxelData>().id : 0, newPlayer);
                }
                if (localPlayer.isInGizmo)
                {
                    localPlayer.CmdSetDriving(localPlayer.gizmoSeat, newPlayer);
                }
                foreach (var ai in AiWander.allAis)
                {
                    if (ai.hasAuthority && ai.isInGizmo)
                    {
                        ai.CmdSetDriving(ai.gizmoSeat, newPlayer);
                    }
                }
            }
        }

        if (GameStateManager.isStateDestruction)
        {
            if (SingleMonoBehaviour<ScoreManager>.instance)
            {
                if (PhotonNetwork.IsMasterClient)
                {
                    ScoreManager.goalsUpToDate = false;
                }
                else
                {
                    ScoreManager.GetValidGoalsAndUpdateGoalMeshes();
                }
            }

            if (PhotonNetwork.IsMasterClient)
            {
                ScoreManager.CheckVictoryConditions();
            }

        }

    }

    /// <summary>
    /// Mirrors a player's team and lives from their properties onto the character. The local player
    /// is moved near their flag after a team change in destruction or lobby.
    /// </summary>
    public void OnPlayerPropertiesUpdate(Player player, ExitGames.Client.Photon.Hashtable propertiesThatChanged)
    {
        var pc = PhotonProps.GetPlayer(player);
        if (pc)
        {
            var team = PhotonProps.GetTeam(player);
            if (pc.team != team)
            {
                pc.SetTeamLocalOnly(team);

                if (pc == PlayerCharacter.localInstance)
                {
                    if (GameStateManager.isStateDestruction || GameStateManager.isStateLobby)
                    {
                        GameStateManager.PlacePlayerNearFlag();
                    }
                }
            }
            var lives = PhotonProps.GetLives(player);
            if (lives != pc.livesLeft)
            {
                pc.livesLeft = lives;
                pc.UpdateGhostState();
            }
        }
    }

    public void OnPhotonMaxCcuReached()
    {
        Debug.LogError("Max CCU reached");
    }

    /// <summary>
    /// Refreshes UI and score ownership. A new master takes over the remote counts and the kill
    /// trigger, ends construction or preview outside build outposts, and reports itself as host of
    /// the match or allocates a match id.
    /// </summary>
    public void OnMasterClientSwitched(Player newMasterClient)
    {
        if (SingleMonoBehaviour<UIManager>.instance)
        {
            UIManager.Refresh();
        }

        if (SingleMonoBehaviour<ScoreManager>.instance)
        {
            SingleMonoBehaviour<ScoreManager>.instance.OnMasterClientSwitched();
        }

        if (PhotonNetwork.IsMasterClient)
        {
            UpdateRoomPlayerCount();

            if (roomPlayerCount == 1)
            {
                string inst = PhotonNetwork.CurrentRoom.Name;
                u.BellaRenFirebase.SetRoomKillTrigger(RoomInstanceToPrefix(inst), RoomInstanceToInt(inst));
            }

            // Outside build outposts, construction or preview mode does not continue under a new
            // master: a personal room moves to destruction, and other sessions go back to the
            // prelobby.
            if (!GameStateManager.IsBuildOutpost)
            {
                if (GameStateManager.isStateConstruction || (GameStateManager.isStateDestruction && GameStateManager.isPreviewMode))
                {
                    if (isPersonalDaldatec)
                    {
                        GameStateManager.instance.SetGamestateDestructionWrapper();
                    }
                    else
                    {
                        GameStateManager.instance.ExitToPreLobby();
                    }
                }
            }

            var matchId = PhotonProps.GetMatchId(PhotonNetwork.CurrentRoom);
            if (matchId != null)
            {
                u.Server.Send<SocialPOST>("match/" + matchId + "/update", UGen.Form("host", LoginManager.ugid));
            }
            else if (GameStateManager.isInActiveMatch)
            {
                SingleMonoBehaviour<StatisticsManager>.instance.AllocateMatchId(false);
            }
        }
        else
        {
            u.BellaRenFirebase.ClearRoomKillTrigger(false);
        }
    }

    /// <summary>
    /// Non-masters adopt the room state. Every client reloads team points and calls
    /// ScoreOrLivesChanged only when the data compares different.
    /// </summary>
    public void OnRoomPropertiesUpdate(ExitGames.Client.Photon.Hashtable propertiesThatChanged)
    {
        if (!PhotonNetwork.IsMasterClient && PhotonNetwork.InRoom)
        {
            CheckRoomStateAndMode();
        }

        var oldTeamPoints = ScoreManager.teamPoints.data;
        ScoreManager.teamPoints = PhotonProps.GetScores(PhotonNetwork.CurrentRoom);
        if (oldTeamPoints != ScoreManager.teamPoints.data)
        {
            ScoreManager.ScoreOrLivesChanged();
        }
    }

    /// <summary>
    /// Applies the room's mode and state properties to this client. GameMode.count means no mode is
    /// set. Returns false only when it refused a transition and left for the prelobby.
    /// </summary>
    public bool CheckRoomStateAndMode()
    {
        if (PhotonNetwork.InRoom && (GameStateManager.isStateDestruction || GameStateManager.isStateConstruction || GameStateManager.isStateLobby))
        {
            var gameMode = PhotonProps.GetGameMode(PhotonNetwork.CurrentRoom);
            if (gameMode != GameMode.count)
            {
                ScoreManager.gameMode = gameMode;
                Team.teamMarkersDirty = true;
            }

            var gameState = PhotonProps.GetGameState(PhotonNetwork.CurrentRoom);
            switch (gameState)
            {
                case GameState.lobby:
                case GameState.destruction:
                case GameState.construction:
                    if (gameState != GameStateManager.gameState)
                    {
                        // Falling from destruction back to lobby during a match or in the prelobby
                        // is reported and ends in the prelobby instead.
                        if (GameStateManager.gameState == GameState.destruction && gameState == GameState.lobby && (isMatch || isPreLobby))
                        {
                            RollbarNotifier.ErrorMsg("BadTransitionDestructionToLobby");
                            Debug.LogError("BadTransitionDestructionToLobby");
                            // ^^ rollbar doesn't report logged exceptions so send as a errormsg too
                            GameStateManager.instance.ExitToPreLobby();
                            return false;
                        }
                        // Preview mode is a construction session moving to destruction outside a
                        // personal room.
                        GameStateManager.isPreviewMode = (gameState == GameState.destruction && GameStateManager.isStateConstruction && !isPersonalDaldatec);
                        GameStateManager.instance.SetGameState(gameState);
                        // Entering destruction asks the master for spawned voxels and hit logs
                        // through RpcHostJoinedDestruction and may show the match intro.
                        if (gameState == GameState.destruction)
                        {
                            photonView.RPC("RpcHostJoinedDestruction", RpcTarget.MasterClient, true);
                            ClientJoinedDestruction();
                        }
                        // The owner of a personal room reclaims the master role after the state
                        // change.
                        if (isPersonalDaldatec && ownsLevel)
                        {
                            PhotonNetwork.SetMasterClient(PhotonNetwork.LocalPlayer);
                        }
                    }
                    break;
            }
        }
        return true;
    }

    /// <summary>
    /// Sets the instance for an outpost type without leaving the current level.
    /// </summary>
    public static void SetLobbyIdNoLoad(OvermapOutpostType type)
    {
        commonsInstance = UGen.LobbyId(type);
        u.BellaRenChat.LeavingCommonsInstance();
    }

    /// <summary>
    /// Switches to an outpost instance. It records intent and analytics, stops dancing, calls
    /// LeavingCommonsInstance, sets commonsInstance and exits to the prelobby. The overmap node is
    /// told the base slot, id % lobbyCount.
    /// </summary>
    public static void SetLobbyId(int id, bool anyInstanceOkay = true, bool isIntentional = true)
    {
        if (GameStateManager.IsDiscoveryOutpost)
        {
            UGen.GALogEvent("FindersFallsExit", AnalyticsEventFlags.None, ("Bees", HUDFindersFalls.instance.Score));
        }
        isOutpostEntryIntentional = isIntentional;
        PersistantSingletonMonobehaviour<OvermapManager>.instance?.UpdateLastNodeSelected(OvermapNodeType.Commons, id % UGen.lobbyCount);
        if (PlayerCharacter.localInstance != null) {
            PlayerCharacter.localInstance.SetDancingFlag(false);
        }

        anyCommonsInstanceIsOkay = anyInstanceOkay;
        u.BellaRenChat.LeavingCommonsInstance();
        commonsInstance = id;
        GameStateManager.instance.ExitToPreLobby();

        OvermapOutpostType outpostType = CommonsInstanceToOutpost(id);
        if (isIntentional && outpostType == OvermapOutpostType.Commons)
        {
            BellaRenAnalytics.SendCohortEvent("EntryInCommonsIntent");
            if (LoginManager.IsD0)
                BellaRenAnalytics.SendCohortEvent("D0EntryInCommonsIntent");
        }

        if (outpostType != OvermapOutpostType.Toybox)
            PlayerPrefs.SetInt("canShowGizmoButtonKey", 1);
        
        switch (outpostType)
        {
            case OvermapOutpostType.PVP_0:
            case OvermapOutpostType.PVP_1:
            case OvermapOutpostType.PVP_2:
                BellaRenAnalytics.SendCohortEvent("EntryInBrawl");
                if (LoginManager.IsD0)
                    BellaRenAnalytics.SendCohortEvent("D0EntryInBrawl");
                break;
            case OvermapOutpostType.Commons:
                BellaRenAnalytics.SendCohortEvent("EntryInCommonsNewDelta");
                BellaRenAnalytics.SendCohortEvent("EntryInCommonsNew");
                UGen.GALogEventWithMaxLimit("FirstEntryInCommonsNew", 1);
                if (LoginManager.IsD0)
                {
                    BellaRenAnalytics.SendCohortEvent("D0EntryInCommonsNew");
                }
                break;
            case OvermapOutpostType.Discovery:
                BellaRenAnalytics.SendCohortEvent("EntryInFinder");
                if (LoginManager.IsD0)
                    BellaRenAnalytics.SendCohortEvent("D0EntryInFinders");
                break;
            case OvermapOutpostType.Movement:
                BellaRenAnalytics.SendCohortEvent("EntryInSpeedway");
                if (LoginManager.IsD0)
                    BellaRenAnalytics.SendCohortEvent("D0EntryInSpeedway");
                break;
            case OvermapOutpostType.Toybox:
                BellaRenAnalytics.SendCohortEvent("EntryInToybox");
                UGen.GALogEventWithMaxLimit("FirstEntryInToybox", 1);
                if (!LoginManager.HasPlayerState(PlayerState.CompletedNUX) && ProgressionDataManager.PlayerLevel < 3) {
                    // we want to track if this is intentional or an accident
                    UGen.GALogTutEvent("tut_1_EntryInToybox");
                }
                if (LoginManager.IsD0)
                    BellaRenAnalytics.SendTimedCohortEvent("D0EntryInToyBox", "D0SetNameSuccess");
                break;
            case OvermapOutpostType.Build:
            case OvermapOutpostType.Selfie:
                break;
            default:
                UGen.Exception("invalidOutpost");
                break;
        }

        if (outpostType >= 0){
            UGen.LogCrashlytics("Moving to outpost: "+outpostType.ToString());
        }
    }

    /// <summary>
    /// Create failures take the same path as join failures.
    /// </summary>
    public void OnCreateRoomFailed(short returnCode, string message)
    {
        OnJoinRoomFailed(returnCode, message);
    }

    /// <summary>
    /// During recovery, a failed join opens the retry-or-quit dialog. Otherwise, while
    /// randomMatchId is between 1 and 9, the active instance is renamed with the current value, the
    /// value is incremented and the new name is joined. For example, instance 'q12' with
    /// randomMatchId 3 retries 'q3' and leaves randomMatchId at 4. Any other case exits to the last
    /// mode.
    /// </summary>
    public void OnJoinRoomFailed(short returnCode, string message)
    {
        if (isRecoveringFromLostPhoton)
        {
            DisconnectedFromPhotonAndCouldNotRejoin();
            isRecoveringFromLostPhoton = false;
        }
        else
        {
            if (randomMatchId > 0 && randomMatchId < 10) { //  A room with this name already exists
                var level = SaveLoadManager.active;
                var prefix = SaveLoadManager.active.instance[0];
                level.instance = IntToPrefixInstance(prefix, randomMatchId++);
                if (PhotonNetwork.JoinRoom(SaveLoadManager.active.instance))
                    return;
            }

            ExitToLastMode();
        }
    }

    public void OnRegionListReceived(RegionHandler regionHandler)
    {
    }

    public void OnCustomAuthenticationResponse(Dictionary<string, object> data)
    {
    }

    public void OnCustomAuthenticationFailed(string debugMessage)
    {
    }

    public void OnFriendListUpdate(List<FriendInfo> friendList)
    {
    }

    public void OnJoinRandomFailed(short returnCode, string message)
    {
    }

    /// <summary>
    /// Sets angular velocity toward rot from the axis returned by u.Quat.ToAxis for the difference
    /// between rot and the current rotation, scaled by remoteSendInverseDt (10).
    /// </summary>
    internal static void RotateTowardsOnSerialize(Quaternion rot, Rigidbody rb)
    {
        quaternion currentRb = rb.rotation;
        var angularVelocity = u.Quat.ToAxis(u.Quat.DotT((quaternion)rot, currentRb)) * remoteSendInverseDt;
        rb.angularVelocity = angularVelocity;
    }

    /// <summary>
    /// Each client receives every record and populates the match end screen with the first one
    /// whose player matches its own ugid.
    /// </summary>
    [PunRPC] internal void RpcSendMatchEndRewards(byte[] rewards)
    {
        MatchRewardsRecord[] rewardsRecords = rewards.Deserialize<MatchRewardsRecord[]>();
        bool foundMyResult = false;
        foreach (var record in rewardsRecords)
        {
            if (record.player == LoginManager.player.ugid)
            {
                foundMyResult = true;
                MatchEndController.Populate(record);
                break;
            }
        }
    }

    /// <summary>
    /// Gadget rental rewards log their first preview gadget and its record. Then the whole array is
    /// serialized and sent to every client, this one included, through RpcSendMatchEndRewards.
    /// </summary>
    public static void SendMatchEndRewards(MatchRewardsRecord[] rewards)
    {
        for (int i = 0; i < rewards.Length; ++i)
        {
            MatchRewardsRecord r = rewards[i];
            switch (r.RewardType)
            {
                case AdManager.AdRewardType.OutfitUnlock:
                    {
                        var outfits = r.ad_reward_preview.roleplay.FirstElement().Value;
                        string listOfOutfits = "";
                        for (int a = 0; a < outfits.Length; ++a)
                        {
                            listOfOutfits += $" {outfits[a]}";
                        }
                        break;
                    }
                case AdManager.AdRewardType.GadgetRental:
                    {
                        string[] gadgets = r.ad_reward_preview.gadgets;
                        if (gadgets == null)
                        {
                            Debug.LogError("!!!! !!!! Preview gadgets string is null!");
                            break;
                        }

                        if (gadgets[0] == null)
                            Debug.LogError("2222 2222 First gadget is null!");

                        if (gadgets[0] == "")
                            Debug.LogError("2222 2222 First gadget is empty!");

                        Debug.LogError("3333 3333 3333 3333 -- Gadget id: " + gadgets[0]);

                        GadgetRecord gadget = InventoryManager.GetGadgetRecordByFriendlyId(gadgets[0]);

                        if (gadget == null)
                            Debug.LogError("3333 3333 Gadget record is null!");
                        else
                            Debug.LogError("Gadget: " + gadget.GadgetLabelText);
                        break;
                    }
                default:
                    break;
            }
        }
        instance.photonView.RPC("RpcSendMatchEndRewards", RpcTarget.All, true, BinaryUtils.Serialize(rewards));

    }
}
