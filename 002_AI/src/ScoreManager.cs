/*
 * Tracks the current game mode, per-team scores and the match lifecycle for a Photon-networked
 * match, and runs each mode's match loop as a Unity coroutine. DestructionStarted reads tagged
 * scene objects and starts the coroutines that fit the static gameMode, several of them only on
 * the master client. DestructionModeEnded zeroes the shared static state and stops those
 * coroutines. Points go through AddTeamPoints, which publishes them to room properties and marks
 * them dirty. CheckVictoryConditions decides per mode which character calls CmdFinished. Finished
 * runs its end sequence once per match, guarded by hasGameEnded, and LevelCompleted computes
 * trophies and the post-game screen.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AI.Core;
using u;
using Photon.Pun;
using Photon.Realtime;
using Unity.Mathematics;
using UnityEngine;
using Random = UnityEngine.Random;
using System;
using DarkTonic.MasterAudio;
using MiniGame;
using UI.Systems.Social;

/// <summary>
/// Singleton component: match state shared across the process is static, while coroutines, trophy
/// results and the per-match stats list live on the single instance.
/// </summary>
public class ScoreManager : SingleMonoBehaviour<ScoreManager>
{
    public static bool allowSingleQM = false;
    /// <summary>
    /// When set, every duration property below returns 25 seconds instead of its normal length, so
    /// whole timed matches shrink to a short test run.
    /// </summary>
    public static bool allowShortQM = false;

    /// <summary>
    /// Index i is read as the description of the GameMode whose integer value is i, so entries must
    /// stay in enum order; a mode whose value is past the array's end makes both
    /// GetGameModeDescription overloads throw IndexOutOfRangeException.
    /// </summary>
    public static string[] gameModeDescriptions = new string[]
    {
        "Targets",
        "Sandbox",
        "Tower Defence",
        "King of the Hill",
        "Capture the Flag",
        "Sports Ball",
        "Deathmatch",
        "Dungeon",
        "Bowling",
        "Baddie Deathmatch",
        "Team Deathmatch",
        "Baddie Time Trial",
        "PVE Capture the Flag",
        "Coin Collect",
        "Deathmatch Tutorial",
        "Capture The Flag Tutorial",
        "Tutorial Intro",
        "Rampage",
        "Tag",
        "Keep Away",
        "Infection",
        "",
        "",
        "",
        "",
        "",
        "",
        "",
        "",
    };

    /// <summary>
    /// Modes reported as hidden by IsHiddenGameMode; destruction is in the set but IsHiddenGameMode
    /// makes an exception for it in build mode.
    /// </summary>
    HashSet<GameMode> HiddenGameModes = new HashSet<GameMode>
    {
        GameMode.targets,
        GameMode.tower_defence,
        GameMode.king_of_the_hill,
        GameMode.dungeon,
        GameMode.bowling,
        GameMode.ai_death_match,
        GameMode.time_trial,
        GameMode.ai_time_trial,
        GameMode.ai_capture_the_flag,
        GameMode.coin_ai,
        GameMode.deathmatch_tutorial,
        GameMode.capture_the_flag_tutorial,
        GameMode.destruction,
        GameMode.daldatec_ball,
    };

    public bool IsHiddenGameMode(GameMode gm, bool isBuildMode = false)
    {
        // Destruction is the one exception: callers passing isBuildMode see it as visible even
        // though the set contains it, while every other listed mode stays hidden.
        if (isBuildMode && gm == GameMode.destruction)
        {
            return false;
        }
        return HiddenGameModes.Contains(gm);
    }
    
    /// <summary>
    /// Reads the description of the static current mode rather than a mode passed in.
    /// </summary>
    public static string GetGameModeDescription()
    {
        return gameModeDescriptions[(int)gameMode];
    }
    
    public string GetGameModeDescription(GameMode gm)
    {
        return gameModeDescriptions[(int)gm];
    }

    public GameMode GetGameMode(string gameModeString)
    {
        // The name check is exact and case-sensitive against the enum names, and it also rejects
        // numeric strings such as "3" that Enum.Parse alone would accept; any unmatched string
        // returns GameMode.count as a sentinel instead of throwing.
        if (!Enum.GetNames(typeof(GameMode)).Contains(gameModeString))
        {
            return GameMode.count;
        }
        else
        {
            return (GameMode)Enum.Parse(typeof(GameMode), gameModeString);
        }
    }

    /// <summary>
    /// Current wave index for the AI wave coroutines; wave messages show it as aiWave + 1, so wave
    /// 0 is announced as "Wave 1!".
    /// </summary>
    public int aiWave;
    /// <summary>
    /// Count of AIs that reached each team's base, indexed by team; AIReachedBase increments it and
    /// DestructionModeEnded zeroes it.
    /// </summary>
    [NonSerialized]
    public static int[] aisReachedBase = new int[Team.maxTeams];

    /// <summary>
    /// Current mode read by every is* property below; ChooseGameMode sets it and changing it
    /// mid-match changes which branch each check takes.
    /// </summary>
    internal static GameMode gameMode = GameMode.destruction;
    /// <summary>
    /// DestructionStarted sets this at once for untimed modes, while timed modes wait for
    /// DoMatchCountdownTimer to set it after its start delay; Finished clears it.
    /// </summary>
    public static bool IsActiveMatch = false;

    /// <summary>
    /// Seconds of pre-match countdown: GetCurrentMatchDuration subtracts it, and most mode
    /// coroutines wait this long before spawning or scoring.
    /// </summary>
    public const float startMatchCountdown = 3f;
    public const float defaultMatchDuration = 183f; //timer starts at 180s but stays at max for 3s
    public const float nuxMatchduration = 93f;
    public const float nuxMatchduration2 = 123f;

    /// <summary>
    /// Each duration property below has the same shape: 25 seconds when allowShortQM is set,
    /// otherwise its own fixed length.
    /// </summary>
    public static float timeTrialDuration
    {
        get
        {
            if(allowShortQM)
            {
                return 25f;
            }
            else
            {
                return defaultMatchDuration;
            }
        }
    }
    public static float rampageDuration
    {
        get
        {
            if (allowShortQM)
            {
                return 25f;
            }
            else
            {
                return defaultMatchDuration;
            }
        }
    }
    
    public static float playgroundDuration
    {
        get
        {
            if (allowShortQM)
            {
                return 25f;
            }
            else
            {
                return defaultMatchDuration;
            }
        }
    }
    
    public static float nuxBattleDuration
    {
        get
        {
            if (allowShortQM)
            {
                return 25f;
            }
            else
            {
                return nuxMatchduration;
            }
        }
    }

    public static float nuxBattleDuration2
    {
        get
        {
            if (allowShortQM)
            {
                return 25f;
            }
            else
            {
                return nuxMatchduration2;
            }
        }
    }

    /// <summary>
    /// Rampage is tested before the playground check, which also matches rampage, then time trial,
    /// then playground or race, then the default.
    /// </summary>
    public static float GetCurrentMatchDuration()
    {
        float total = defaultMatchDuration;
        if (isRampage)
        {
            total = rampageDuration;
        }
        else if(isTimeTrialOrAi)
        {
            total = timeTrialDuration;
        }
        else if(isPlayground || isRace)
        {
            total = playgroundDuration;
        }
        else
        {
            total = defaultMatchDuration;
        }

        // Example: normally 183 - 3 = 180 seconds; with allowShortQM, 25 - 3 = 22.
        return total - startMatchCountdown;  //how long till "non_match" stage
    }

    internal const float maxIntroTime = 60f;

    //victory conditions
    public const byte winningTeamNone = 255;
    /// <summary>
    /// Sentinel winning-team values; winningTeamNone also serves below as "no team found yet" while
    /// scanning players and as the tie marker after comparing points.
    /// </summary>
    public const byte winningTeamConstruction = 254;

    /// <summary>
    /// Playground length plus two minutes, truncated to int: 183 + 120 = 303, or 25 + 120 = 145
    /// with allowShortQM.
    /// </summary>
    internal static int playgroundTimeout => (int)playgroundDuration + 120;
    /// <summary>
    /// Kill target per team for tower defence and dungeon, scaled by the number of players present:
    /// with 3 players a team needs 60 points.
    /// </summary>
    private static int towerDefenceBaddiesToKill => 20 * PlayerCharacter.allPlayers.Count;
    /// <summary>
    /// Three points plus the value of the ctfPlus1Point setting, recomputed on each read.
    /// </summary>
    private static int daldatecBallPointsToWin => 3 + SettingBlockStatic.Get(SettingBlock.Setting.ctfPlus1Point);

    //timers
    private const float timeToScore = 4f;
    /// <summary>
    /// AI and tutorial capture the flag need a flat 3 seconds on the pad; normal capture the flag
    /// needs 3 seconds plus the team's current points, so a team holding 2 points needs 5 seconds
    /// for its next capture.
    /// </summary>
    private static float GetTimeToScore(byte team) => isCaptureTheFlagAiOrTutorial ? 3f : teamPoints[team] + 3f;

    /// <summary>
    /// Spawn points for the flag or ball, filled by DestructionStarted; the flag and ball
    /// coroutines stop at once when this array is empty.
    /// </summary>
    public static GameObject[] flagSpawners;
    public static GameObject[] playerRespawnPoints;
    [SerializeField] private GameObject targetLocationPrefab;
    [SerializeField] private GameObject baddieBeaconPrefab;

    const float levelCompleteDelay = 1f;
    const float goalSize = 4.25f;
    const float goalHeight = 7f;
    /// <summary>
    /// Kept squared so DoDaldatecBall can compare against a squared distance without a square root:
    /// 4.25 × 4.25 = 18.0625.
    /// </summary>
    const float goalSizeSquared = goalSize * goalSize;
    /// <summary>
    /// Full size of the box built around each score pad's centre: 8 wide, 5 tall and 8 deep, so a
    /// player up to 4 units sideways and 2.5 units up or down still counts as on the pad.
    /// </summary>
    static readonly Vector3 scorePadBounds = new Vector3(8f, 5f, 8f);

    /// <summary>
    /// Dungeon baddie spawners; it stays null outside dungeon, which makes CheckVictoryConditions
    /// skip the all-spawners-destroyed check.
    /// </summary>
    private static List<SpawnVoxel> spawners;

    /// <summary>
    /// Per-team points indexed by team, read back as byte values throughout this class.
    /// </summary>
    internal static Scores teamPoints;
    /// <summary>
    /// Set by ScoreOrLivesChanged and cleared by DestructionModeEnded.
    /// </summary>
    internal static bool scoresOrLivesDirty;

    public static void UpdateBaddieCounts()
    {
        if (!PlayerCharacter.localInstance)
        {
            //this is a bit early
            return;
        }

        int wanderingBaddies = 0;
        int bigBaddies = 0;
        int bossBaddies = 0;

        foreach (var ai in AIManager.allAis)
        {
            switch (ai.baseStats.aiType)
            {
                case AIType.small:
                    wanderingBaddies++;
                    break;
                case AIType.medium:
                    bigBaddies++;
                    break;
                case AIType.large:
                    bossBaddies++;
                    break;
            }
        }

        var aiKilled = PlayerCharacter.localInstance.hits.Count(u => u.targetId <= -100 && u.wasKill);
    }

    /// <summary>
    /// Points needed to win capture the flag; a golden flag awards this whole amount in one
    /// capture.
    /// </summary>
    private static int victoriesToWinCaptureTheFlag => 3 + SettingBlockStatic.Get(SettingBlock.Setting.ctfPlus1Point);

    public static bool isCoinAI => gameMode == GameMode.coin_ai;

    public static bool isDeathmatchTutorial => gameMode == GameMode.deathmatch_tutorial;
    public static bool isCaptureTheFlagTutorial => gameMode == GameMode.capture_the_flag_tutorial;
    public static bool isTutorialIntro => gameMode == GameMode.tutorial_intro;

    public static bool isDaldatecBall => gameMode == GameMode.daldatec_ball;
    public static bool isDungeon => gameMode == GameMode.dungeon;
    public static bool isRampage => gameMode == GameMode.rampage;
    public static bool isRace => gameMode == GameMode.race;
    public static bool isRaceChallenge => gameMode == GameMode.raceChallenge;
    public static bool isBackyardBrawl => GameStateManager.IsPvPOutpost;
    public static bool isGizmoSpeedway => GameStateManager.IsMovementOutpost;
    /// <summary>
    /// Tag, keep away, infection and rampage share the timed path in DestructionStarted and
    /// DoTimeTrialMode, and count as unlimited-lives modes.
    /// </summary>
    internal static bool isPlayground => gameMode == GameMode.tag || gameMode == GameMode.keepAway || gameMode == GameMode.infection || gameMode == GameMode.rampage;
    internal static bool isTag => gameMode == GameMode.tag;
    internal static bool isKeepAway => gameMode == GameMode.keepAway;
    internal static bool isInfection => gameMode == GameMode.infection;
    internal static bool isDaldatecBallOrKeepAway => gameMode == GameMode.daldatec_ball || gameMode == GameMode.keepAway;
    public static bool isTargets => gameMode == GameMode.targets;
    public static bool isTowerDefence => gameMode == GameMode.tower_defence;
    public static bool isDestruction => gameMode == GameMode.destruction;
    public static bool isKingOfTheHill => gameMode == GameMode.king_of_the_hill;

    public static bool isCaptureTheFlag => gameMode == GameMode.capture_the_flag;
    public static bool isCaptureTheFlagAi => gameMode == GameMode.ai_capture_the_flag;
    public static bool isCaptureTheFlagAiOrTutorial => gameMode == GameMode.ai_capture_the_flag || gameMode == GameMode.capture_the_flag_tutorial;
    public static bool isCaptureTheFlagOrAi => gameMode == GameMode.capture_the_flag || gameMode == GameMode.ai_capture_the_flag;
    public static bool isCaptureTheFlagOrAiOrTutorial => gameMode == GameMode.capture_the_flag || gameMode == GameMode.ai_capture_the_flag || gameMode == GameMode.capture_the_flag_tutorial;
    public static bool isCaptureTheFlagOrDaldatecBall => isCaptureTheFlagOrAiOrTutorial || isDaldatecBall;

    /// <summary>
    /// Coin AI counts as a tutorial level alongside the two tutorial modes and the intro.
    /// </summary>
    public static bool isTutorialLevel => isCoinAI || isDeathmatchTutorial || isCaptureTheFlagTutorial || isTutorialIntro;

    public static bool isDeathMatch => gameMode == GameMode.death_match;
    public static bool isAiDeathMatch => gameMode == GameMode.ai_death_match;
    public static bool isDeathMatchOrAi => gameMode == GameMode.death_match || gameMode == GameMode.ai_death_match;
    public static bool isAiDeathMatchOrTimeTrial => gameMode == GameMode.ai_death_match || gameMode == GameMode.ai_time_trial;
    public static bool isBowling => gameMode == GameMode.bowling;
    public static bool isTimeTrial => gameMode == GameMode.time_trial;
    public static bool isAiTimeTrial => gameMode == GameMode.ai_time_trial;

    //deaths don't matter
    public static bool isTimeTrialOrAi => gameMode == GameMode.time_trial || gameMode == GameMode.ai_time_trial;
    public static bool isUnlimitedLives => isTimeTrialOrAi || isCaptureTheFlagOrAiOrTutorial || isDaldatecBall || isPlayground || isBowling || isRace;
    public static bool isDeathMatchAny => isDeathMatchOrAi || isTimeTrialOrAi;

    public static bool isAiTest => gameMode == GameMode.aiTest;
    
    internal static bool gameModeHasRespawn => !isBowling && !isKeepAway;  // no respawn in bowling, blocks respawn in keepAway

    public static bool isCompetitiveTowerDefence => false;

    public const int maxAisToReachBase = 5; //in case this is different per game mode

    /// <summary>
    /// Returns a shuffled permutation of 0 to 19, used as the nameId argument for spawned AIs;
    /// callers step through it with a counter, most of them wrapping it modulo the length.
    /// </summary>
    private static byte[] GenerateNameIds()
    {
        var nameIds = new byte[20];

        for(byte i=0; i< 20; i++)
        {
            nameIds[i] = i;
        }
        nameIds.RandomizeOrder();
        return nameIds;
    }

    /// <summary>
    /// True when any living AI, from either AiWander.allAis or AIManager.allAis, belongs to a team
    /// with no human player; AIs sharing a team with a player are ignored, so the wave loops wait
    /// only on opposing AI.
    /// </summary>
    static bool AreAnyAisLeft()
    {
        foreach (var ai in AiWander.allAis)
        {
            if (!ai.isDead)
            {
                var team = ai.team;
                if (!PlayerCharacter.allPlayers.Exists(p => p.team == team))
                {
                    return true;
                }
            }
        }

        foreach (var ai in AIManager.allAis)
        {
            if (!ai.isDead)
            {
                var team = ai.team;
                if (!PlayerCharacter.allPlayers.Exists(p => p.team == team))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Adds pts unless the match ended or the client is outside a Photon room, then writes the
    /// whole score set to the current room's properties and marks scores dirty.
    /// </summary>
    public static void AddTeamPoints(byte team, int pts = 1)
    {
        if (hasGameEnded || !PhotonNetwork.InRoom)
        {
            return;
        }

        // pts is cast to byte first, so a value above 255 keeps only its low eight bits: 257 would
        // add 1.
        teamPoints[team] += (byte)pts;

        PhotonProps.SetScores(PhotonNetwork.CurrentRoom, teamPoints);
        ScoreOrLivesChanged();
    }

    //changing teams only changes team markers and not results
    public void ChooseGameMode(GameMode gameMode)
    {
        ScoreManager.gameMode = gameMode;
        Team.teamMarkersDirty = true;
    }

    public void Finished(byte winningTeam)
    {
        // The hasGameEnded guard makes every later call return, so several victory paths firing
        // for one match still start one level-complete sequence.
        if(hasGameEnded)
        {
            return;
        }
        hasGameEnded = true;
        IsActiveMatch = false;

        // Only the party leader's client logs group analytics; partyCount counts room players
        // whose party status is member or leader, the leader included.
        if(PartyManager.instance.PartyExists && PartyManager.instance.LeaderUgid == LoginManager.ugid)
        {
            UGen.GALogEvent("GroupMatchPlayed");
            int partyCount = 0;
            foreach (var p in NetworkManager.roomPlayers)
            {
                var status = PartyManager.instance.GetMemberStatus(PhotonProps.GetUGID(p));
                if (status == BellaRenFirebase.PlayerPartyMemberStatus.Member || status == BellaRenFirebase.PlayerPartyMemberStatus.Leader)
                {
                    partyCount++;
                }
            }

            // Time trial and race group events carry the party size as GroupMax; other modes log
            // only GroupMatchPlayed.
            if (NetworkManager.isTimeTrial)
            {
                UGen.GALogEvent("GroupBattlePlayed", new (string, object)[] { ("GroupMax", partyCount) });
            }
            else if (NetworkManager.isRace)
            {
                UGen.GALogEvent("GroupRacePlayed", new (string, object)[] { ("GroupMax", partyCount) });
            }
        }
        StartCoroutine(LevelCompleted(winningTeam));
    }

    /// <summary>
    /// Credits an AI kill to its killer, counts local kills for analytics, updates the kill feed,
    /// and on the master client rechecks victory.
    /// </summary>
    public static void AIDestroyed(int lastHitBy, int id, WeaponFamily weapon)
    {
        // Only ids of -100 or lower, or 0 and above, are looked up as a killer; ids from -99 to -1
        // skip the hit credit but still reach the kill feed and victory check.
        if (lastHitBy <= -100 || lastHitBy >= 0)
        {
            var owner = PlayerOrAi.GetFromPlayerId(lastHitBy, false);
            // The killer must exist and sit on a real team, below Team.maxTeams, to be credited
            // with the hit.
            if (owner && owner.team < Team.maxTeams)
            {
                owner.AddHit(id, true, owner.isInGizmo, false, weapon);
            }
        }

        // Only the client whose Photon actor number matches the last hitter counts the kill;
        // FirstMatchAIKilled fires only while the player's completed match count, raised in
        // LevelCompleted, is still zero.
        if (lastHitBy == PhotonNetwork.LocalPlayer.ActorNumber)
        {
            pointsScored++;
            UGen.GALogEvent("AIKilledBattle");
            if (LoginManager.player.matches < 1)
            {
                UGen.GALogEventWithMaxLimit("FirstMatchAIKilled", 1);
            }
        }

        SingleMonoBehaviour<KillFeed>.instance?.RegisterKill(lastHitBy, id);

        // Victory is decided on the master client only, so other clients never run
        // CheckVictoryConditions from here.
        if (PhotonNetwork.IsMasterClient)
        {
            CheckVictoryConditions();
        }
    }


    /// <summary>
    /// Scores a kill only in death match, time trial or rampage modes; other modes ignore it.
    /// </summary>
    public static void RegisterKill(byte team)
    {
        if (isDeathMatchAny || isRampage)
        {
            // winningTeamNone (255) means no team, so nothing is scored for it.
            if (team != winningTeamNone)
            {
                if (Team.isFreeForAll)
                {
                    for (byte i = 0; i < Team.maxTeams; i++)
                    {
                        AddTeamPoints(i, 1);
                    }
                }
                else
                {
                    // Teams pair up by flipping the lowest bit: 0 and 1 score for each other, as
                    // do 2 and 3. In free-for-all above, every team, the given one included, gets
                    // a point instead.
                    var oppositeTeam = (byte)(team ^ 1);
                    AddTeamPoints(oppositeTeam, 1);
                }
            }
        }
    }

    /// <summary>
    /// -1 counts as reaching every team's base; an index at or above Team.maxTeams is ignored but
    /// still marks scores dirty and rechecks victory on the master.
    /// </summary>
    public static void AIReachedBase(int teamMarkerReached)
    {
        if (teamMarkerReached == -1)
        {
            for (byte i = 0; i < Team.maxTeams; i++)
            {
                aisReachedBase[i]++;
            }
        }
        else if (teamMarkerReached < Team.maxTeams)
        {
            aisReachedBase[teamMarkerReached]++;
            // When the local player's own team reaches maxAisToReachBase (5), the local player
            // loses all lives and becomes a ghost; counts for other teams only feed victory
            // checks.
            if (aisReachedBase[teamMarkerReached] >= maxAisToReachBase && teamMarkerReached == PlayerCharacter.localInstance.team)
            {
                PlayerCharacter.localInstance.livesLeft = 0;
                PlayerCharacter.localInstance.SetGhost();
            }
        }
        ScoreOrLivesChanged();

        if (PhotonNetwork.IsMasterClient)
        {
            CheckVictoryConditions();
        }
    }

    /// <summary>
    /// Set by Finished and cleared by DestructionStarted and the countdown; most coroutines poll it
    /// to stop.
    /// </summary>
    [NonSerialized]
    public static bool hasGameEnded;
    [NonSerialized]
    public static byte pointsScored;

    /// <summary>
    /// End-of-match sequence started by Finished on this client: it shares the local stats, records
    /// win or loss, waits for stats from the room, awards trophies, ranks players, then opens the
    /// post-game screen.
    /// </summary>
    IEnumerator LevelCompleted(byte winningTeam)
    {
        // The sound plays only when music is neither muted nor at zero volume.
        if (!SettingsManager.isMusicMuted && SettingsManager.musicVolume > 0f)
        {
            MasterAudio.PlaySoundAndForget("deathmatchStart");
        }

        UGen.SetSaturation(false);
        bool iWon = false;
        GameStateManager.ShowYouAreDeadMenu();

        var pc = PlayerCharacter.localInstance;
        if (pc)
        {
            // Sends the local player's stats as JSON to all clients by RPC before the wait below.
            pc.photonView.RPC(
                PlayerCharacter.Fn.RpcSyncPlayerGameStats,
                RpcTarget.All,
                true,
                JsonUtility.ToJson(pc.stats));
        }

        // With no local player the result counts as a loss.
        iWon = pc ? winningTeam == pc.team : false;
        StatisticsManager.wonLastMatch = iWon;

        UserMetricsManager.LevelResult levelResult = iWon ? UserMetricsManager.LevelResult.Win : UserMetricsManager.LevelResult.Loss;
        UserMetricsManager.UserCompletedDestruction(levelResult, winningTeam);

        yield return new WaitForSeconds(levelCompleteDelay);

        // Waits until playerStatsForTropies holds one entry per room player, giving up after 10
        // seconds; trophies are then computed from whatever has arrived.
        float abortTrophyTime = Time.time + 10f;
        while (playerStatsForTropies.Count < NetworkManager.roomPlayerCount && Time.time <= abortTrophyTime)
        {
            yield return null;
        }

        // A zero maximum, or an unchanged time sentinel below, means nobody earned that trophy,
        // and the matching Set call is skipped.
        var maxKills = playerStatsForTropies.Max(u => u.kills);
        var mostShotsFired = playerStatsForTropies.Max(u => u.shotsFired);
        var mostCoinsCollected = playerStatsForTropies.Max(u => u.coinsCollected);
        var mostBuffsCollected = playerStatsForTropies.Max(u => u.buffsCollected);
        var mostBaddiesKilled = playerStatsForTropies.Max(u => u.baddiesKilled);
        var mostPoints = playerStatsForTropies.Max(u => u.destructionPoints);
        var firstKill = playerStatsForTropies.Min(u => u.serverTimeFirstKill);
        var lastKill = playerStatsForTropies.Max(u => u.serverTimeLastKill);
        var firstKnockedOut = playerStatsForTropies.Min(u => u.serverTimeKnockedOut);

        TrophyResults trophyResults = new TrophyResults();

        // Ties are broken at random: every player sharing the best value is collected and
        // SelectRandom picks one of them.
        if (maxKills != 0)
        {
            trophyResults.mostKills.Set(playerStatsForTropies.FindAll(u => u.kills == maxKills).SelectRandom().photonPlayerId, maxKills);
        }
        if (mostShotsFired != 0)
        {
            trophyResults.mostShotsFired.Set(playerStatsForTropies.FindAll(u => u.shotsFired == mostShotsFired).SelectRandom().photonPlayerId, mostShotsFired);
        }
        if (mostBuffsCollected != 0)
        {
            trophyResults.mostBuffsCollected.Set(playerStatsForTropies.FindAll(u => u.buffsCollected == mostBuffsCollected).SelectRandom().photonPlayerId, mostBuffsCollected);
        }
        if (mostCoinsCollected != 0)
        {
            trophyResults.mostCoinsCollected.Set(playerStatsForTropies.FindAll(u => u.coinsCollected == mostCoinsCollected).SelectRandom().photonPlayerId, mostCoinsCollected);
        }
        if (mostBaddiesKilled != 0)
        {
            trophyResults.mostBaddiesKilled.Set(playerStatsForTropies.FindAll(u => u.baddiesKilled == mostBaddiesKilled).SelectRandom().photonPlayerId, mostBaddiesKilled);
        }
        if (mostPoints != 0)
        {
            trophyResults.mostPoints.Set(playerStatsForTropies.FindAll(u => u.destructionPoints == mostPoints).SelectRandom().photonPlayerId, mostPoints);
        }

        // float.MaxValue and float.MinValue mark "no time recorded"; the earliest first kill and
        // the latest last kill win, and the stored value is the time truncated to whole seconds.
        if (firstKill != float.MaxValue)
        {
            trophyResults.firstBlood.Set(playerStatsForTropies.FindAll(u => u.serverTimeFirstKill == firstKill).SelectRandom().photonPlayerId, (int)firstKill);
        }
        if (lastKill != float.MinValue)
        {
            trophyResults.gameWinningShot.Set(playerStatsForTropies.FindAll(u => u.serverTimeLastKill == lastKill).SelectRandom().photonPlayerId, (int)lastKill);
        }
        if (firstKnockedOut != float.MaxValue)
        {
            trophyResults.firstKnockedOut.Set(playerStatsForTropies.FindAll(u => u.serverTimeKnockedOut == firstKnockedOut).SelectRandom().photonPlayerId, (int)firstKnockedOut);
        }


        // Each player's ranking score is GetScore, tripled for the winning team: 10 on the winning
        // team ranks as 30, above 25 on a losing team.
        var playerCount = PlayerCharacter.allPlayers.Count;
        var playerScores = new List<TrophyResults.PlayerScore>();
        for (int i = 0; i < playerCount; i++)
        {
            var player = PlayerCharacter.allPlayers[i];

            TrophyResults.PlayerScore ps;
            ps.photonPlayerId = player.playerId;
            ps.score = player.GetScore();

            if (player.team == winningTeam)
            {
                ps.score *= 3;
            }
            playerScores.Add(ps);
        }
        // Comparing b to a sorts highest score first.
        playerScores.Sort((a, b) => b.score.CompareTo(a.score));

        trophyResults.playerScores = playerScores.ToArray();
        this.trophyResults = trophyResults;

        // Counts this completed match; AIDestroyed checks matches < 1 to spot a first match.
        LoginManager.player.matches++;

        GameStateManager.instance.SetMenuOn(true);

        MasterAudio.PlaySoundAndForget(SoundManager.Id(SoundEvent.mapSuccess));

        // The summary and post-game screen use the win or loss decided above.
        var summary = StatisticsManager.instance.BuildPlayerSessionSummary(pc, levelResult);
        PostgameMultiplayer.instance.Populate(summary, winningTeam);
        UIManager.Refresh();                
    }

    /// <summary>
    /// Decides per mode whether the match is over and, if so, has one PlayerCharacter call
    /// CmdFinished with the outcome; it returns at once after the match ended, in any preview mode,
    /// or outside the destruction state.
    /// </summary>
    public static void CheckVictoryConditions()
    {
        if (hasGameEnded || GameStateManager.isKindOfPreviewMode || !GameStateManager.isStateDestruction)
        {
            return;
        }

        if (gameMode == GameMode.targets)
        {
            // Targets ends with everyone winning once no voxel is active, enabled and a target or
            // popup; any one still standing returns early.
            for (int i = 0; i < VoxelLevel.voxels.Length; i++)
            {
                var voxel = VoxelLevel.voxels[i];
                if (voxel && voxel.isActiveAndEnabled && voxel.isTargetOrPopup)
                {
                    return; //at least one less
                }
            }
            PlayerCharacter.localInstance.CmdFinished(FinishedSelection.everyoneWon);
        }
        else if (isTowerDefence)
        {
            if (isCompetitiveTowerDefence)
            {
                int stillAliveTeam = -1;
                int teamsAlive = 0;
                for (byte team = 0; team < Team.maxTeams; team++)
                {
                    if (Team.IsActive(team))
                    {
                        teamsAlive++;
                        if (ScoreManager.aisReachedBase[team] < ScoreManager.maxAisToReachBase)
                        {
                            if (stillAliveTeam == -1)
                            {
                                stillAliveTeam = team;
                            }
                            else
                            {
                                stillAliveTeam = -1;
                                break;
                            }
                        }
                    }
                }

                if (teamsAlive <= 1)
                {
                    if (stillAliveTeam == -1)
                    {
                        PlayerCharacter.localInstance.CmdFinished(FinishedSelection.everyoneLost);
                    }
                }
                else if (stillAliveTeam != -1)
                {
                    PlayerCharacter.allPlayers.Find(u => u.team == stillAliveTeam).CmdFinished(FinishedSelection.teamWon);
                    return;
                }

                for (byte team = 0; team < Team.maxTeams; team++)
                {
                    if (teamPoints[team] >= towerDefenceBaddiesToKill)
                    {
                        var player = PlayerCharacter.allPlayers.Find(u => u.team == team);
                        if (player)
                        {
                            player.CmdFinished(FinishedSelection.teamWon);
                        }
                    }
                }
            }
            else
            {
                // Any team whose points reach towerDefenceBaddiesToKill wins through the first of
                // its players found; a team with no player present cannot trigger this.
                for (byte team = 0; team < Team.maxTeams; team++)
                {
                    if (teamPoints[team] >= towerDefenceBaddiesToKill)
                    {
                        var player = PlayerCharacter.allPlayers.Find(u => u.team == team);
                        if (player)
                        {
                            player.CmdFinished(FinishedSelection.teamWon);
                        }
                    }
                }

                // Only team 0's count is checked: five AIs reaching it ends the match with
                // everyone losing.
                if (aisReachedBase[0] >= maxAisToReachBase)
                {
                    PlayerCharacter.localInstance.CmdFinished(FinishedSelection.everyoneLost);
                    return;
                }
            }
        }
        else if (isDungeon)
        {
            //is another team scoring too many points?
            if (spawners != null)
            {
                // The dungeon is cleared, with everyone winning, once no spawner is both present
                // and enabled; a null entry counts as gone.
                bool oneAlive = false;
                foreach (var SpawnVoxelsp in spawners)
                {
                    if (SpawnVoxelsp!=null && SpawnVoxelsp.isActiveAndEnabled)
                    {
                        oneAlive = true;
                        break;
                    }
                }

                if (!oneAlive)
                {
                    PlayerCharacter.localInstance.CmdFinished(FinishedSelection.everyoneWon);
                    return;
                }
            }

            for (byte team = 0; team < Team.maxTeams; team++)
            {
                if (teamPoints[team] >= towerDefenceBaddiesToKill)
                {
                    var player = PlayerCharacter.allPlayers.Find(u => u.team == team);
                    if (player)
                    {
                        player.CmdFinished(FinishedSelection.teamWon);
                    }
                }
            }

            // iDied ends up true when at least one player still has lives; everyone loses only
            // when no player has any lives left.
            bool iDied = false;
            foreach (var character in PlayerCharacter.allPlayers)
            {
                if (character.livesLeft > 0)
                {
                    iDied = true;
                    break;
                }
            }

            if (!iDied)
            {
                PlayerCharacter.localInstance.CmdFinished(FinishedSelection.everyoneLost);
                return;
            }
        }
        else if (gameMode == GameMode.king_of_the_hill) // game ends when one team scores 3 points
        {
            // The first team found with 3 or more points wins; if none of its players is present
            // nothing finishes, but the scan still stops there.
            for (int team = 0; team < Team.maxTeams; team++)
            {
                if (teamPoints[team] >= 3)
                {
                    var playerOrAi = PlayerCharacter.allPlayers.Find(u => u.team == (byte)team);
                    if (playerOrAi)
                    {
                        playerOrAi.CmdFinished(FinishedSelection.teamWon);
                    }
                    return;
                }
            }
        }
        else if (isDeathMatch || isDegenerateDeathMatchAi) // last person alive wins
        {
            // isDegenerateDeathMatchAi is set by DoAiDeathMatchMode when every marker's team has a
            // player, so that AI death match is judged here by player death match rules.
            if(Team.isFreeForAll)
            {

                // With two or more players the winner is the single one with lives left; finding a
                // second survivor clears the candidate and ends the loop with no winner.
                if (PlayerCharacter.allPlayers.Count > 1)
                {
                    PlayerCharacter playerAlive = null;
                    foreach (var character in PlayerCharacter.allPlayers)
                    {
                        if (character.livesLeft > 0)
                        {
                            if(playerAlive != null)
                            {
                                playerAlive = null;
                                break;
                            }
                            playerAlive = character;
                        }
                    }
                    if (playerAlive)
                    {
                        playerAlive.CmdFinished(FinishedSelection.teamWon);
                        return;
                    }
                }
                else if (PlayerCharacter.allPlayers.Count == 1)
                {
                    // A lone player wins only after scoring at least one kill.
                    var playerHasKill = PlayerCharacter.allPlayers[0];
                    if(playerHasKill.killCount > 0)
                    {
                        playerHasKill.CmdFinished(FinishedSelection.teamWon);
                    }
                }

            }
            else
            {
                // Team mode scans all players and returns as soon as two teams both have living
                // players; otherwise winningTeam ends as the only team with lives left, or
                // winningTeamNone if nobody has any.
                byte winningTeam = winningTeamNone;

                byte firstCharacter = winningTeamNone;
                bool multipleTeams = false;
                foreach (var character in PlayerCharacter.allPlayers)
                {
                    var playerTeam = character.team;
                    if (firstCharacter == winningTeamNone)
                    {
                        firstCharacter = character.team;
                    }
                    else if (character.team != firstCharacter)
                    {
                        multipleTeams = true;
                    }

                    if (character.livesLeft != 0)
                    {
                        if (winningTeam != winningTeamNone && winningTeam != playerTeam)
                        {
                            return;
                        }
                        else
                        {
                            winningTeam = playerTeam;
                        }
                    }
                }

                // Players from several teams: the surviving team wins. All on one team with nobody
                // alive: everyone loses. All on one team with someone alive: the first player with
                // a kill wins.
                if (multipleTeams)
                {
                    if (winningTeam != winningTeamNone)
                    {
                        PlayerCharacter.allPlayers.Find(u => u.team == winningTeam).CmdFinished(FinishedSelection.teamWon);
                    }
                }
                else if (winningTeam == winningTeamNone)
                {
                    if (PlayerCharacter.localInstance)
                    {
                        PlayerCharacter.localInstance.CmdFinished(FinishedSelection.everyoneLost);
                    }
                }
                else
                {
                    foreach (var character in PlayerCharacter.allPlayers)
                    {
                        if(character.killCount > 0)
                        {
                            character.CmdFinished(FinishedSelection.teamWon);
                            return;
                        }
                    }
                }
            }            
        }
        else if (isAiDeathMatch)
        {
            // AI death match: a team win needs every living player on one team and the waves
            // finished; if no player has lives left, everyone loses at once whether or not waves
            // remain.
            bool areBaddiesStillSpawning = !aiDeathmatchWavesComplete;
            byte winningTeam = winningTeamNone;

            foreach (var character in PlayerCharacter.allPlayers)
            {
                var playerTeam = character.team;
                if (character.livesLeft != 0)
                {
                    if (winningTeam != winningTeamNone && winningTeam != playerTeam)
                    {
                        return;
                    }
                    else
                    {
                        winningTeam = playerTeam;
                    }
                }
            }

            if(winningTeam == winningTeamNone)
            {
                if (PlayerCharacter.localInstance)
                {
                    PlayerCharacter.localInstance.CmdFinished(FinishedSelection.everyoneLost);
                }
            }
            else if(!areBaddiesStillSpawning)
            {
                bool isSomeoneScoring = false; //if all players have 0 score it's a tie
                for (int team = 0; team < Team.maxTeams; team++)
                {
                    if (teamPoints[team] > 0)
                    {
                        isSomeoneScoring = true;
                        break;
                    }
                }

                if (isSomeoneScoring)
                {
                    PlayerCharacter.allPlayers.Find(u => u.team == winningTeam).CmdFinished(FinishedSelection.teamWon);
                }
                else if (PlayerCharacter.localInstance)
                {
                    PlayerCharacter.localInstance.CmdFinished(FinishedSelection.everyoneLost);//this should be a tie
                }
            }
        }
    }

    /// <summary>
    /// When the master client changes mid-match, this client, if now master, restarts the
    /// master-only loops for the current mode; it does nothing outside the destruction state or
    /// after the match ended.
    /// </summary>
    public void OnMasterClientSwitched()
    {
        if (!GameStateManager.isStateDestruction || hasGameEnded)
        {
            return;
        }

        MiniGame.MiniGame.StaticMasterClientChanged();

        if (PhotonNetwork.IsMasterClient)
        {
            if (isCaptureTheFlagOrAiOrTutorial)
            {
                StartCoroutine(DoCaptureTheFlagMode(isCaptureTheFlagAiOrTutorial));
            }

            if (isDaldatecBall)
            {
                StartCoroutine(DoDaldatecBall());
            }

            if (isKingOfTheHill)
            {
                StartCoroutine(DoKingOfTheHillMode());
            }
            if (isAiDeathMatch)
            {
                StartCoroutine(ContinueAiDeathMatchModeFromHostDrop());
            }

            if (isAiTimeTrial)
            {
                // aiWave is advanced before restarting, so the new master's waves start one past
                // its own current value rather than repeating it.
                aiWave++;
                StartCoroutine(DoAiTimeTrialWavesManager());
            }
            if (isDeathMatch) //host dropped
            {
                Invoke("CheckVictoryConditions", 2f);
            }
        }
    }

    /// <summary>
    /// Sets up a new match: clears the end flags, collects tagged spawn objects, and starts the
    /// coroutines for the current mode, several only on the master client; in preview modes only
    /// the scene lookups run.
    /// </summary>
    public void DestructionStarted()
    {
        hasGameEnded = false;
        IsActiveMatch = false;

        flagSpawners = null;
        if (isDaldatecBall)
        {
            flagSpawners = GameObject.FindGameObjectsWithTag("DaldatecBallSpawn");
        }
        // Daldatec ball uses its own spawns if the level has any, and falls back to flag spawners
        // otherwise.
        if(flagSpawners == null || flagSpawners.Length == 0)
        {
            flagSpawners = GameObject.FindGameObjectsWithTag("FlagSpawner");
        }

        bool isTimedMatch = false;
        playerRespawnPoints = GameObject.FindGameObjectsWithTag("PlayerRespawn");
        if (isDungeon) spawners = GetBaddieSpawners().Select(g => g.GetComponent<SpawnVoxel>()).ToList(); // the dungeon is cleared when all are destroyed

        if (!GameStateManager.isKindOfPreviewMode)
        {
            MiniGame.MiniGame.DestructionStarted();


            // Playground, race and backyard brawl run on the shared match timer; keep away also
            // hides the FX_Beacon child of every score pad.
            if (isPlayground || isRace || isBackyardBrawl)
            {
                if(isKeepAway)
                {
                    var goals = GetScorePads();
                    foreach (var goal in goals)
                    {
                        var timer = goal.transform.Find("FX_Beacon");
                        timer.gameObject.SetActive(false);
                    }
                }
                // Timed matches leave IsActiveMatch false here; DoMatchCountdownTimer sets it
                // after its start delay.
                isTimedMatch = true;
                StartCoroutine(DoTimeTrialMode(isRampage ? rampageDuration : playgroundDuration));
            }

            if (PhotonNetwork.IsMasterClient && isAiDeathMatch)
            {
                StartCoroutine(DoAiDeathMatchMode());
            }

            if (PhotonNetwork.IsMasterClient && isCoinAI)
            {
                StartCoroutine(DoCoinAIMode());
            }

            if (isTimeTrialOrAi)
            {
                isTimedMatch = true;
                // The length follows the NUX target: PlayAssociation uses nuxBattleDuration, any
                // other target whose integer value is 12 or less uses nuxBattleDuration2, and
                // higher values use timeTrialDuration.
                float duration = NUXManager.instance.target == NUXTarget.PlayAssociation ? nuxBattleDuration : ((int)NUXManager.instance.target <= 12 ? nuxBattleDuration2 : timeTrialDuration); //nuxBattle timer doesn't go before Qm
                StartCoroutine(DoTimeTrialMode(duration));
            }

            // Multiplayer time trial also keeps every team topped up with wandering AI.
            if(isTimeTrial && !NetworkManager.soloPlay)
            {
                StartCoroutine(DoTimeTrialAIExtras());
            }

            if (isAiTimeTrial && PhotonNetwork.IsMasterClient)
            {
                aiWave = 0;
                StartCoroutine(DoAiTimeTrialWavesManager());
            }

            if (isKingOfTheHill && PhotonNetwork.IsMasterClient)
            {
                StartCoroutine(DoKingOfTheHillMode());
            }

            // Team markers are hidden for capture the flag; the countdown runs only when
            // NetworkManager reports a time trial match, and the flag loop runs on the master
            // client.
            if (isCaptureTheFlagOrAiOrTutorial)
            {
                Team.HideMarkers();
                if (NetworkManager.isTimeTrialOrAi)
                {
                    isTimedMatch = true;
                    StartCoroutine(DoMatchCountdownTimer(timeTrialDuration));
                }

                if (PhotonNetwork.IsMasterClient)
                {
                    StartCoroutine(DoCaptureTheFlagMode(isCaptureTheFlagAiOrTutorial));
                }
            }

            // The master runs the ball logic; every other client only runs the timer display.
            if (isDaldatecBall)
            {
                if (PhotonNetwork.IsMasterClient)
                {
                    StartCoroutine(DoDaldatecBall());
                }
                else
                {
                    StartCoroutine(DoDaldatecBallClient());
                }
            }

            // maxLane is fixed at 1, so a single BowlingManager for lane 0 is created under the
            // level transform.
            if (isBowling)
            {
                int maxLane = 1;

                for (int laneNum = 0; laneNum < maxLane; ++laneNum)
                {
                    GameObject bowlingManager;
                    bowlingManager = Instantiate(SaveLoadManager.instance.bowlingManager);
                    bowlingManager.GetComponent<BowlingManager>().lane = laneNum;
                    bowlingManager.transform.SetParent(DestructionGameStateManager.levelTransform, false);
                }
            }
        }



        // Untimed modes go active at once; bowling and preview mode never set it here.
        if (!isTimedMatch && gameMode != GameMode.bowling && !GameStateManager.isPreviewMode)
        {
            IsActiveMatch = true;
        }

        // Trophy stats from the previous match are discarded before new ones arrive.
        playerStatsForTropies.Clear();
    }

    /// <summary>
    /// Resets every piece of static match state to zero or null so the next match starts fresh,
    /// stops this component's coroutines, clears each player's session stats, and destroys the flag
    /// only when this client holds authority over it.
    /// </summary>
    public void DestructionModeEnded()
    {
        scoresOrLivesDirty = false;
        PathUpdateManager.graphsReady = false;
        LoginManager.FlushUserMeta();

        aiDeathmatchWavesComplete = false;
        trophyResults = null;
        for (byte i = 0; i < Team.maxTeams; i++)
        {
            aisReachedBase[i] = 0;
            teamPoints[i] = 0;
        }
        pointsScored = 0;
        spawners = null;
        isDegenerateDeathMatchAi = false;
        
        // Stops the loops started by DestructionStarted and OnMasterClientSwitched, nested ones
        // such as DoMatchCountdownTimer included.
        StopAllCoroutines();

        foreach (var PlayerCharactercharacter in PlayerCharacter.allPlayers)
        {
            PlayerCharactercharacter.ClearSessionStats();
        }

        if (FlagHandler.instance && FlagHandler.instance.hasAuthority)
        {
            PhotonNetwork.Destroy(FlagHandler.instance.gameObject);
        }

        MiniGame.MiniGame.DestructionEnded();
    }

    /// <summary>
    /// Set once AI death match waves are finished, by the original master or after a host change;
    /// CheckVictoryConditions waits for it before declaring a team win.
    /// </summary>
    private static bool aiDeathmatchWavesComplete;

    public static TutorialIntroStage tutorialIntroStage = TutorialIntroStage.preMaze;
    public enum TutorialIntroStage
    {
        preMaze,
        maze,
        orchard,
    }

    public static void ScoreOrLivesChanged()
    {
        scoresOrLivesDirty = true;
    }

    /// <summary>
    /// LevelCompleted waits for its count to reach the room player count and takes trophy values
    /// from it; DestructionStarted clears it.
    /// </summary>
    internal List<PlayerStatsForTrophies> playerStatsForTropies = new List<PlayerStatsForTrophies>();
    /// <summary>
    /// Result of the last LevelCompleted; DestructionModeEnded sets it back to null.
    /// </summary>
    internal TrophyResults trophyResults;
    /// <summary>
    /// When false, DoDaldatecBall rebuilds its goal list on its next step;
    /// GetValidGoalsAndUpdateGoalMeshes sets it back to true.
    /// </summary>
    internal static bool goalsUpToDate;

    internal static Action scoreOrLivesChanged;
    internal static Action<PlayerCharacter> onPlayerKO;
    /// <summary>
    /// Set when every marker's team in AI death match has a player, switching
    /// CheckVictoryConditions to player death match rules; DestructionModeEnded clears it.
    /// </summary>
    private static bool isDegenerateDeathMatchAi;
    /// <summary>
    /// Local fallback start time set five seconds after the countdown's start delay; the elapsed
    /// time used is the larger of this and the room's value.
    /// </summary>
    private float localMatchStartTime;

    [UnityEngine.SerializeField] GameObject daldatecBallGoal;
    [UnityEngine.SerializeField] public GameObject daldatecBallScoreEffects;

    /// <summary>
    /// Drives the HUD countdown for timed modes. The master, or a client hosting a new match,
    /// writes the start time to room properties and waits one frame; other clients wait 5 seconds.
    /// Each second, remaining time is duration minus elapsed time, matchmaking closes below the
    /// join-in-progress cutoff, and the loop stops under 1.5 seconds left or when the match ends.
    /// </summary>
    IEnumerator DoMatchCountdownTimer(float duration)
    {
        IsActiveMatch = false;

        if (PhotonNetwork.IsMasterClient || NetworkManager.isHostingNewMatch)
        {
            NetworkManager.isHostingNewMatch = false;//this is here in case match master quits between cleared properties and reseting this var and this client becomes master client
            PhotonProps.SetMatchStartTime();
            yield return null; //delay until properties broadcast
        }
        else
        {
            yield return new WaitForSeconds(5f);
        }

        if(!IsActiveMatch)
        {
            IsActiveMatch = true;
        }

        // Right after this line local elapsed time is -5, so outside a room the max with 0 holds
        // the timer at its full duration for the first 5 seconds.
        localMatchStartTime = Time.realtimeSinceStartup + 5f;

        // Cleared so a flag left over from before the countdown does not end the loop on its first
        // pass.
        if (hasGameEnded)
        {
            hasGameEnded = false;
        }
        float timeLeft;

        do
        {
            float timeSinceMatchStart = math.max(Time.realtimeSinceStartup - localMatchStartTime, PhotonNetwork.InRoom ? PhotonProps.GetTimeSinceMatchStart(PhotonNetwork.CurrentRoom) : 0);
            timeLeft = duration - timeSinceMatchStart;
            SingleMonoBehaviour<TimerHudController>.instance?.SetTimeLeft(timeLeft);

            // Example: if the cutoff ratio were 0.5 with 180 seconds, matchmaking would close once
            // fewer than 90 seconds remain.
            if (timeLeft < duration * NetworkManager.joinInProgressCutoffRatio)
            {
                NetworkManager.EndFurtherMatchmaking();
            }
            yield return UGen.waitFor1Second;
            
        } while (timeLeft >= 1.5f && !hasGameEnded);
        // Called again after the loop so matchmaking closes even when the match ended before the
        // cutoff was reached.
        NetworkManager.EndFurtherMatchmaking();
    }

    /// <summary>
    /// Waits for the countdown to run out, then, unless the match already ended, picks the result:
    /// rampage hands off to Rampage.MatchComplete, other playground and race modes go by
    /// stats.timeIt, and the rest by team kill counts.
    /// </summary>
    IEnumerator DoTimeTrialMode(float duration)
    {
        yield return StartCoroutine(DoMatchCountdownTimer(duration));//this uses join in progress property and allows it to delay start of a match based on that

        if (!hasGameEnded)//hasGame ended could be for other reasons
        {
            if (isPlayground || isRace)
            {
                
                if (isRampage)
                {
                    MiniGame.Rampage.MatchComplete();
                }
                else
                {
                    // The highest timeIt wins; a player must strictly beat the running best, so
                    // the first of equal players is kept and a player at 0 never counts.
                    float timeLastAlive = 0;
                    PlayerCharacter winningPlayerCharacter = null;
                    foreach (var PlayerCharacterCharacter in PlayerCharacter.allPlayers)
                    {
                        if (PlayerCharacterCharacter.stats.timeIt > timeLastAlive)
                        {
                            timeLastAlive = PlayerCharacterCharacter.stats.timeIt;
                            winningPlayerCharacter = PlayerCharacterCharacter;
                        }
                    }

                    if (UGen.IsNotNull(winningPlayerCharacter))
                    {
                        // In keep away the player with the most timeIt reports iWon; in the other
                        // modes that same player reports iLost.
                        winningPlayerCharacter.CmdFinished(isKeepAway ? FinishedSelection.iWon : FinishedSelection.iLost);
                    }
                    else if (PlayerCharacter.allPlayers.Count > 0)
                    {
                        // With no timeIt recorded, the first player reports everyone lost; with no
                        // players at all, this client leaves to the pre-lobby.
                        PlayerCharacter.allPlayers[0].CmdFinished(FinishedSelection.everyoneLost);
                    }
                    else
                    {
                        GameStateManager.instance.ExitToPreLobby();
                        yield break;
                    }
                }
            }
            else
            {
                // Starting from team 0, each team whose kills match or beat the best takes over,
                // and isTie reflects only the last takeover. Example: kills 3, 5, 5 give team 2
                // with a tie; 5, 5, 7 give team 2 without one.
                Scores scores = Team.GetKillsForDeathMatch();
                int bestTeam = 0;
                byte bestScore = scores[0];
                bool isTie = false;
                for (int team = 1; team < Team.maxTeams; team++)
                {
                    if (scores[team] >= bestScore)
                    {
                        bestTeam = team;
                        isTie = scores[team] == bestScore;
                        bestScore = scores[team];
                    }
                }

                if (isTie)
                {
                    PlayerCharacter.localInstance?.CmdFinished(FinishedSelection.everyoneLost);
                }
                else
                {
                    // Searching PlayerOrAi.all lets an AI on the best team finish; if nobody on
                    // that team is found, the local player finishes on its behalf.
                    var winningPlayerCharacter = PlayerOrAi.all.Find(u => u.team == bestTeam);
                    if (!winningPlayerCharacter)
                    {
                        winningPlayerCharacter = PlayerCharacter.localInstance;
                    }

                    winningPlayerCharacter?.CmdFinished(FinishedSelection.teamWon);
                }
            }
        }
    }

    /// <summary>
    /// Master-only loop: after the countdown each wave is announced, a wave is spawned at every
    /// marker whose team has no human player, and the loop polls every 2 seconds until
    /// AreAnyAisLeft is false before raising aiWave. It stops when the match ends or this client is
    /// no longer master.
    /// </summary>
    IEnumerator DoAiTimeTrialWavesManager()
    {
        yield return new WaitForSeconds(startMatchCountdown);

        WaitForSeconds delay = new WaitForSeconds(2f);

        var nameIds = GenerateNameIds();
        var markers = Team.GetMarkers();

        while (true)
        {
            yield return UGen.waitFor1Second;

            if (hasGameEnded || !PhotonNetwork.IsMasterClient)
            {
                yield break;
            }
            PlayerCharacter.localInstance.photonView.RPC(PlayerCharacter.Fn.RpcAINextWaveMessage, RpcTarget.All, false, "Wave " + (aiWave + 1) + "!", aiWave);

            byte team = 0;

            // Wave size scales with the largest team's player count, not with the number of AI
            // teams.
            int playerCount = Team.GetMaxPlayersPerTeam();

            foreach (var marker in markers)
            {
                var teamToSpawn = team++;
                // Marker order gives team numbers 0, 1, 2 and so on; each AI team's name indices
                // start at team × 8 through the shift, so team 2 starts at index 16 and wraps
                // modulo 20.
                if (!PlayerCharacter.allPlayers.Exists(p => p.team == teamToSpawn))
                {
                    //AI Time Trial Spawn Amount
                    StartCoroutine(DoSingleSpawnWave(aiWave, playerCount, marker, teamToSpawn, nameIds, (byte)(teamToSpawn << 3)));
                }
            }

            do
            {
                yield return delay;
                if (hasGameEnded)
                {
                    yield break;
                }
                
            } while (AreAnyAisLeft());
            aiWave++;
        }
    }

    /// <summary>
    /// Keeps every team at 4 members, counting players and AI, by spawning one wandering AI at a
    /// time at its marker; when a whole pass spawns nothing it sleeps 6 seconds. It ends once the
    /// state, the match flag or hasGameEnded shows the match is over.
    /// </summary>
    public static IEnumerator DoTimeTrialAIExtras()
    {
        AvatarCustomizationController.TouchPresets();
        var presets = AvatarCustomizationController.presetsByteData;

        if (!NetworkManager.soloPlay)
        {
            yield return new WaitForSeconds(startMatchCountdown);
        }

        int nameIdCounter = 0;
        var nameIds = GenerateNameIds();
        var markers = Team.GetMarkers();

        while (true)
        {
            bool spawnedAny = false;
            for (byte team = 0; team < markers.Length; team++)
            {
                if (!GameStateManager.isStateDestructionOrLobby || !NetworkManager.isMatch || hasGameEnded)
                {
                    yield break;
                }
                var playerCount = PlayerOrAi.all.Count(p => p.team == team);
                if(playerCount < 4)
                {
                    // The counter is pre-incremented, so the first AI takes nameIds[1]; the same
                    // nameId also picks the outfit preset whose body type chooses between the two
                    // prefabs.
                    var nameId = nameIds[++nameIdCounter % nameIds.Length];
                    AiWander.Spawn(AvatarOutfitData.GetBodyType(presets[nameId % presets.Length]) == VoxelPersonator.BodyType.Small ? "CreepNPC" : "CreepNPCMale",
                          markers[team], Quaternion.identity, team, nameId, 0, -100, float.MaxValue, 1, 1);

                    spawnedAny = true;
                    // The int overload of Random.Range excludes its upper bound, so the gap is 1
                    // or 2 whole seconds.
                    yield return new WaitForSeconds(Random.Range(1, 3));
                }
            }
            if(!spawnedAny)
            {
                yield return new WaitForSeconds(6f);
            }
        }
    }

    /// <summary>
    /// Turns a wave into a budget, round((wave + 1) × playerCount^0.7), spent on Creep2 (cost 7),
    /// Creep1 (3) and Creep0 (1), each costlier type taken with 75% chance while the budget exceeds
    /// its cost. Example: wave 2 with 4 players gives round(3 × 2.64) = 8, which can become one
    /// Creep2 and one Creep0.
    /// </summary>
    IEnumerator DoSingleSpawnWave(int wave, int playerCount, Vector3 marker, byte team, byte[] nameIds, byte nameIdCounter)
    {        
        var gooCount = Mathf.RoundToInt((wave+1) * Mathf.Pow(playerCount, 0.7f));

        int[] spawn = new int[3];
        while (gooCount > 0)
        {
            if (gooCount > 7 && Random.value > 0.25f) //12
            {
                gooCount -= 7;
                spawn[2] ++;
            }
            else if (gooCount > 3 && Random.value > 0.25f) //5
            {
                gooCount -= 3;
                spawn[1]++;
            }
            else
            {
                gooCount -= 1;
                spawn[0]++;
            }
        }
        bool isBeginner = LoginManager.isBeginner;
        for (int i = 0; i < 3; i++)
        {
            // Beginners get exactly one creep per wave, its type cycling with wave % 3: wave 0
            // spawns Creep0, 1 Creep1, 2 Creep2, 3 Creep0 again.
            var count = isBeginner ? (wave % 3 == i ? 1 : 0) : spawn[i];

            for (int c = 0; c < count; c++)
            {
                var spawnPosition = marker;
                spawnPosition.x += Random.Range(-0.5f, 0.5f);
                spawnPosition.z += Random.Range(-0.5f, 0.5f);

                // The byte nameIdCounter starts at the offset passed in and is wrapped modulo the
                // array length when indexing.
                AiWander.Spawn("Creep" + i, spawnPosition, Quaternion.identity, team, nameIds[nameIdCounter++ % nameIds.Length], 0, -100, float.MaxValue, 1, 1);
                yield return new WaitForSeconds(Random.Range(1f, 2f));
            }
        }
    }

    /// <summary>
    /// Builds the goal visuals and marks scores dirty.
    /// </summary>
    private void DaldatecBallInit()
    {
        GetValidGoalsAndUpdateGoalMeshes();
        ScoreOrLivesChanged();
    }

    /// <summary>
    /// Non-master ball clients only show the remaining time, from the shared match start, until it
    /// drops to 1.5 seconds.
    /// </summary>
    IEnumerator DoDaldatecBallClient()
    {
        yield return new WaitForSeconds(startMatchCountdown);
        DaldatecBallInit();

        float timeLeft;
        do
        {
            timeLeft = timeTrialDuration - GameStateManager.GetTimeSinceMatchStart();
            SingleMonoBehaviour<TimerHudController>.instance.SetTimeLeft(timeLeft);
            yield return UGen.waitFor1Second;
        } while (timeLeft > 1.5f);
    }

    /// <summary>
    /// Master-only ball loop: after the countdown it spawns the networked ball at a random spawner,
    /// then every physics step checks for a goal. Without forceTimeTrial it also runs the clock and
    /// decides by points at time-out; with it, reaching daldatecBallPointsToWin ends the match.
    /// </summary>
    IEnumerator DoDaldatecBall()
    {
        yield return new WaitForSeconds(startMatchCountdown);
        DaldatecBallInit();

        if (flagSpawners.Length == 0)
        {
            yield break;
        }

        var spawner = flagSpawners.SelectRandom();

        var spawnPosition = spawner.transform.position;
        GameObject flag = PhotonNetwork.Instantiate("DaldatecBall", spawnPosition, Quaternion.identity);
        FlagHandler flagHandler = flag.GetComponent<FlagHandler>();
        flagHandler.spawnPoint = spawner;

        int lastTimeLeft = 0;
        var goals = GetValidGoalsAndUpdateGoalMeshes();

        PlayerOrAi winningPlayerOrAi;
        while (true)
        {
            if(!goalsUpToDate)
            {
                goals = GetValidGoalsAndUpdateGoalMeshes();
            }

            var flagPosition = flagHandler.transform.position;
            // A goal counts only after the ball is released: nobody holds it, someone did last,
            // and that last holder's team scores.
            if (flagHandler.capturedMe == null && flagHandler.lastCapturer != null)
            {
                var capturer = flagHandler.lastCapturer;
                var team = capturer.team;
                byte i = 0;
                foreach (var goal in goals)
                {
                    // i counts goals in list order, and the goal whose index equals the holder's
                    // team is skipped unless only one goal exists.
                    if (team != i || goals.Count == 1)
                    {
                        var goalPosition = goal.transform.position;
                        // A goal is scored when the ball is within 4.25 units of a point 7 units
                        // above the goal marker.
                        if (UGen.DistanceSquared(goalPosition + Vector3.up * goalHeight, flagPosition) < goalSizeSquared)
                        {
                            AddTeamPoints(team, 1);
                            capturer.photonView.RPC(PlayerCharacter.Fn.RpcTeamPointsChanged, RpcTarget.All, true, flagPosition, team);
                            if (teamPoints[team] >= daldatecBallPointsToWin && SettingBlockStatic.IsSet(SettingBlock.Setting.forceTimeTrial))
                            {
                                capturer.CmdFinished(FinishedSelection.teamWon);
                                yield break;
                            }
                            // After a goal the ball is reset and scoring pauses 5 seconds; break
                            // then leaves the goal scan.
                            ResetFlag();
                            yield return new WaitForSeconds(5);
                            break;
                        }
                    }

                    i++;
                }
            }

            yield return new WaitForFixedUpdate();

            // If mastership moved away, this client destroys its networked ball and stops;
            // OnMasterClientSwitched starts a fresh loop on the new master.
            if (!PhotonNetwork.IsMasterClient)
            {
                PhotonNetwork.Destroy(flag);
                yield break;
            }
            else if (SettingBlockStatic.IsNotSet(SettingBlock.Setting.forceTimeTrial))
            {
                // The HUD and the time-out check run only when the rounded seconds change.
                int timeLeft = (timeTrialDuration - GameStateManager.GetTimeSinceMatchStart()).RoundToInt();

                if (timeLeft != lastTimeLeft)
                {
                    lastTimeLeft = timeLeft;
                    SingleMonoBehaviour<TimerHudController>.instance.SetTimeLeft(timeLeft);
                    if (timeLeft <= 0)
                    {
                        // The top score wins; an equal top score sets the tie sentinel, which a
                        // later higher score replaces. Example: points 2, 2, 1 tie; 2, 2, 3 go to
                        // team 2. On a tie nothing finishes and the check repeats each second, so
                        // the next goal decides.
                        byte highestPointsFound = teamPoints[0];
                        byte winningTeam = 0;

                        for (int team = 1; team < Team.maxTeams; team++)
                        {
                            var points = teamPoints[team];
                            if (points >= highestPointsFound)
                            {
                                if (points > highestPointsFound)
                                {
                                    winningTeam = (byte)team;
                                    highestPointsFound = points;
                                }
                                else
                                {
                                    winningTeam = winningTeamNone; //tie
                                }
                            }
                        }

                        if (winningTeam != winningTeamNone)
                        {
                            // A player on the winning team is preferred, then any AI on it. With
                            // nobody of that team left in the room, no one present won.
                            winningPlayerOrAi = PlayerCharacter.allPlayers.FirstOrDefault(u => u.team == winningTeam);
                            if (!winningPlayerOrAi)
                                winningPlayerOrAi = PlayerOrAi.all.Find(u => u.team == winningTeam);
                            if (winningPlayerOrAi)
                                break;
                            PlayerCharacter.localInstance?.CmdFinished(FinishedSelection.everyoneLost);
                            yield break;
                        }
                    }
                }
            }
        }
        // Reached only through the break above, once a winning team member has been found.
        winningPlayerOrAi.CmdFinished(FinishedSelection.teamWon);
    }

    /// <summary>
    /// Master loop sampling once per second: a player inside any score pad box becomes the holder
    /// and scores after timeToScore (4) samples inside; leaving resets the count. After a score
    /// that team is locked out for 30 seconds, and victory is rechecked every sample.
    /// </summary>
    IEnumerator DoKingOfTheHillMode()
    {
        yield return new WaitForSeconds(startMatchCountdown);

        var markers = GetScorePads();
        if (markers.Length == 0)
        {
            yield break;
        }
        var bounds = new Bounds[markers.Length];
        PlayerCharacter playerOnHill = null;
        float timeOnHill = 0;
        byte lastTeamOnHill = 0;
        float teamOnHillCooldownEnd = 0;
        const float sampleRate = 1;

        while (true)
        {
            // Pad boxes are rebuilt on every sample from the pads' current positions.
            int i = 0;
            foreach (var marker in markers)
            {
                bounds[i++] = new Bounds(marker.transform.position, scorePadBounds);
            }

            if (playerOnHill == null)
            {
                foreach (var player in PlayerCharacter.allPlayers)
                {
                    if (bounds.Contains(player.transform.position))
                    {
                        // A player of the team that scored last, during its cooldown, gets a
                        // floating remaining-seconds message instead of taking the hill, and the
                        // scan moves on to other players.
                        if (player.team == lastTeamOnHill && Time.time < teamOnHillCooldownEnd)
                        {
                            player.photonView.RPC(PlayerCharacter.Fn.RpcMakeFloatingText, RpcTarget.All, false, Mathf.RoundToInt(teamOnHillCooldownEnd - Time.time) + " Cooldown", false, player.team);
                        }
                        else
                        {
                            playerOnHill = player;
                            timeOnHill = 0;
                            break;
                        }
                    }
                }
            }

            if (playerOnHill)
            {
                var player = playerOnHill;
                var pos = player.transform.position;

                if (bounds.Contains(pos))
                {
                    string text;
                    bool big;
                    var team = playerOnHill.team;
                    // The entry sample already counts: a player shows 1, 2, 3 on successive
                    // samples and scores on the fourth.
                    timeOnHill += sampleRate;
                    if (timeOnHill >= timeToScore)
                    {
                        MasterAudio.PlaySoundAndForget(SoundManager.Id(SoundEvent.mapSuccess));
                        AddTeamPoints(team, 1);
                        teamOnHillCooldownEnd = Time.time + 30;
                        lastTeamOnHill = team;
                        text = teamPoints[team] + " Points!";
                        big = true;
                        ScoreOrLivesChanged();

                        playerOnHill = null;
                        timeOnHill = 0;
                        player.photonView.RPC(PlayerCharacter.Fn.RpcTeamPointsChanged, RpcTarget.All, false, pos, team);
                    }
                    else
                    {
                        text = Mathf.RoundToInt(timeOnHill).ToString();
                        big = false;
                    }

                    player.photonView.RPC(PlayerCharacter.Fn.RpcMakeFloatingText, RpcTarget.All, false, text, big, team);
                }
                else
                {
                    playerOnHill = null;
                    timeOnHill = 0;
                }
            }
            CheckVictoryConditions();
            if(hasGameEnded)
            {
                yield break;
            }
            yield return new WaitForSeconds(sampleRate);
        }
    }

    /// <summary>
    /// Master loop: when every marker's team has a player and there are several markers, it spawns
    /// three Creep0 per marker once and switches to player death match rules; otherwise it runs
    /// three waves against AI-only teams, each ending when no opposing AI remains, then marks waves
    /// finished and checks victory.
    /// </summary>
    IEnumerator DoAiDeathMatchMode()
    {
        yield return new WaitForSeconds(startMatchCountdown);

        var nameIds = GenerateNameIds();
        var markers = Team.GetMarkers();

        bool isSolo = false;
        byte team = 0;
        foreach (var marker in markers)
        {
            var teamToSpawn = team++;

            if (!PlayerCharacter.allPlayers.Exists(p => p.team == teamToSpawn))
            {
                isSolo = true;
                break;
            }
        }

        // isSolo here means at least one marker's team has no human player.
        if (!isSolo && markers.Length > 1)
        {
            isDegenerateDeathMatchAi = true;
            team = 0;
            byte nameIdCounter = 0;
            foreach (var marker in markers)
            {
                var teamToSpawn = team++;
                for (int n = 0; n < 3; n++)
                {
                    var spawnPosition = marker;
                    spawnPosition.x += Random.Range(-1f, 1f);
                    spawnPosition.z += Random.Range(-1f, 1f);

                    AiWander.Spawn("Creep0", spawnPosition, Quaternion.identity, teamToSpawn, nameIds[nameIdCounter++], 0, -100, float.MaxValue, 1, 1);
                }
            }
        }
        else
        {
            aiWave = 0;
            while (aiWave < 3)
            {
                yield return UGen.waitFor1Second;

                if (!PhotonNetwork.IsMasterClient)
                {
                    yield break;
                }

                PlayerCharacter.localInstance.photonView.RPC(PlayerCharacter.Fn.RpcAINextWaveMessage, RpcTarget.All, false, "Wave " + (aiWave + 1) + "!", aiWave);

                var playerCount = Team.GetMaxPlayersPerTeam();

                team = 0;

                int nameIdCounter = 0;
                if (markers.Length > 1)
                {
                    foreach (var marker in markers)
                    {
                        var teamToSpawn = team++;
                        if (!PlayerCharacter.allPlayers.Exists(p => p.team == teamToSpawn))
                        {
                            // Each AI team gets as many creeps as the largest team has players;
                            // the type index follows the wave and caps at 2, so waves 0, 1 and 2
                            // use Creep0, Creep1 and Creep2.
                            for (int c = 0; c < playerCount; c++)
                            {
                                //AI Deathmatch Extra Amount
                                var type = Mathf.Min(aiWave, 2);

                                var spawnPosition = marker;
                                spawnPosition.x += Random.Range(-1f, 1f);
                                spawnPosition.z += Random.Range(-1f, 1f);

                                AiWander.Spawn("Creep" + type, spawnPosition, Quaternion.identity, teamToSpawn, nameIds[nameIdCounter++], 0, -100, float.MaxValue, 1, 1);
                            }
                        }
                    }
                }

                var delay = new WaitForSeconds(2f);

                do
                {
                    yield return delay;
                } while (AreAnyAisLeft());


                aiWave++;
            }
            aiDeathmatchWavesComplete = true;
            CheckVictoryConditions();
        }
    }

    /// <summary>
    /// Runs three rounds one second apart, spawning aiWave + 1 CreepNPC each round: one at marker 1
    /// in round 0, later at distinct random markers from index 1 up, each on the team number of its
    /// marker. Rounds do not wait for earlier AI to be gone.
    /// </summary>
    IEnumerator DoCoinAIMode()
    {
        var nameIds = GenerateNameIds();
        var markers = Team.GetMarkers();

        aiWave = 0;
        while (aiWave < 3)
        {
            yield return UGen.waitFor1Second;

            byte nameIdCounter = 0;
            List<int> indexesSpawned = new List<int>();
            for (int i = 0; i < aiWave + 1; i++)
            {
                int index;
                if (aiWave == 0)
                {
                    index = 1;
                }
                else
                {
                    do
                    {
                        index = Random.Range(1, markers.Length);
                    } while (indexesSpawned.Contains(index));
                    indexesSpawned.Add(index);
                }
                var spawnPosition = markers[index];
                AiWander.Spawn("CreepNPC", spawnPosition, Quaternion.identity, (byte)index, nameIds[nameIdCounter++ % nameIds.Length], 0, -100, float.MaxValue, 1, 1);
            }

            aiWave++;
        }
    }

    /// <summary>
    /// Master loop: spawns the networked flag, then each second checks whether the carrier holds it
    /// inside a score pad and scores once time on the pad reaches GetTimeToScore. In AI mode an AI
    /// carrier is spawned whenever nobody holds the flag; in time trial the loop ends at time-out
    /// and the team with the most points wins.
    /// </summary>
    IEnumerator DoCaptureTheFlagMode(bool aiMode)
    {
        bool isTutorial = isCaptureTheFlagTutorial;
        if (!isTutorial)//if they collect a golden flag at the end of the tutorial while there is a player.
        {
            yield return new WaitForSeconds(startMatchCountdown);
        }
        else
        {
            yield return null;//give tagets time to be set
        }

        if (flagSpawners.Length == 0)
        {
            yield break;
        }

        var goals = GetScorePads();
        var bounds = new Bounds[goals.Length];

        // The tutorial always uses the first spawner, and later AI carriers use the second, so
        // those spawners must exist there.
        GameObject flagSpawner = isTutorial ? flagSpawners[0] : flagSpawners.SelectRandom();
        var spawnPosition = flagSpawner.transform.position;
        var flag = PhotonNetwork.Instantiate("Flag", spawnPosition, Quaternion.identity);
        var flagHandler = flag.GetComponent<FlagHandler>();
        flagHandler.spawnPoint = flagSpawner;

        if (SingleMonoBehaviourAuto<MinimapController>.instance != null)
        {
            SingleMonoBehaviourAuto<MinimapController>.instance.UpdateSymbols();
        }

        if (aiMode)
        {
            aiWave = 0;
            yield return UGen.waitFor1Second;
            SpawnFlagHoldingAI(flagSpawner, flagHandler);
        }

        var eventUpdateSeconds = new WaitForSeconds(1);
        float timeOnPad = 0;

        const float sampleRate = 1;
        PlayerOrAi lastCapturer = null;
        PlayerOrAi capturer;
        do
        {
            var i = 0;
            foreach (var score in goals)
            {
                bounds[i++] = new Bounds(score.transform.position, scorePadBounds);
            }

            capturer = flagHandler.capturedMe;

            // A new carrier, or the flag being dropped, restarts the time on the pad.
            if (capturer != lastCapturer)
            {
                lastCapturer = capturer;
                timeOnPad = -0;
            }

            if (capturer)
            {
                bool capturingPad = false;
                
                var pos = flag.transform.position;
                foreach (var bound in bounds)
                {
                    if (bound.Contains(pos))
                    {
                        capturingPad = true;
                    }
                }

                if (capturingPad)
                {
                    timeOnPad+= sampleRate;

                    byte team = capturer.team;
                    bool endFlagRun = false;

                    if (timeOnPad >= GetTimeToScore(team))
                    {
                        // A golden flag awards the full win amount at once, so one capture reaches
                        // the win check below.
                        if(flagHandler.isGolden)
                        {
                            AddTeamPoints(team, victoriesToWinCaptureTheFlag);
                        }
                        else
                        {
                            AddTeamPoints(team, 1);
                        }
                        timeOnPad = 0;
                        endFlagRun = true;

                        var teamPoints = ScoreManager.teamPoints[team];
                        var message = teamPoints + " points!";
                        var big = true;
                        capturer.photonView.RPC(PlayerCharacter.Fn.RpcTeamPointsChanged, RpcTarget.All, true, pos, team);

                        if (teamPoints >= victoriesToWinCaptureTheFlag)
                        {
                            capturer.CmdFinished(FinishedSelection.teamWon);
                        }
                        else if (teamPoints >= victoriesToWinCaptureTheFlag - 1 && NetworkManager.isTimeTrialOrAi)
                        {
                            NetworkManager.EndFurtherMatchmaking();
                        }
                    }
                    else
                    {
                        var message = ((int)timeOnPad).ToString();
                        var big = false;
                        capturer.photonView.RPC(PlayerCharacter.Fn.RpcMakeFloatingText, RpcTarget.All, false, message, big, team);
                    }

                    if (endFlagRun)
                    {
                        ResetFlag();
                    }
                }
                else
                {
                    timeOnPad = 0;
                }
            }
            else if(aiMode)
            {
                // In AI mode, an unheld flag gets a new AI carrier each second, advancing the wave
                // each time.
                aiWave++;
                SpawnFlagHoldingAI(isTutorial ? flagSpawners[1] : flagSpawners.SelectRandom(), flagHandler);
            }

            if (hasGameEnded)
            {
                yield break;
            }
            yield return eventUpdateSeconds;
            if (!PhotonNetwork.IsMasterClient)
            {
                PhotonNetwork.Destroy(flag);
                yield break;
            }

        } while (!NetworkManager.isTimeTrialOrAi || timeTrialDuration - GameStateManager.GetTimeSinceMatchStart() > 0);

        //timeup !
        byte points = teamPoints[0];
        // Same top-score rule as the ball: an equal top score sets the tie sentinel, and a later
        // higher score overrides it.
        byte teamWithPoints = 0;
        for (byte team = 1; team < Team.maxTeams; team++)
        {
            var otherPoints = teamPoints[team];

            if (otherPoints >= points)
            {
                if (otherPoints > points)
                {
                    teamWithPoints = team;
                    points = otherPoints;
                }
                else
                {
                    teamWithPoints = ScoreManager.winningTeamNone;
                }
            }
        }

        if (points == ScoreManager.winningTeamNone)
        {
            PlayerCharacter.localInstance.CmdFinished(FinishedSelection.everyoneLost);//this should be a tie
        }
        else
        {
            // Only a human player on the winning team can finish as the winner; if that team has
            // no player present, the local player reports everyone lost.
            bool foundLocalTeam = false;
            foreach (var player in PlayerCharacter.allPlayers)
            {
                if (player.team == teamWithPoints)
                {
                    player.CmdFinished(FinishedSelection.teamWon);
                    foundLocalTeam = true;
                    break;
                }
            }

            if (!foundLocalTeam)
            {
                PlayerCharacter.localInstance.CmdFinished(FinishedSelection.everyoneLost);
            }
        }
    }

    /// <summary>
    /// Spawns an AI on team 3 that is set to hold the flag, plus Creep0 escorts: one in the
    /// tutorial, otherwise two per player beyond the first, each 2 units from the spawner in a
    /// random direction. Outside the tutorial the carrier's last two spawn arguments grow with the
    /// wave, aiWave + 2 and min(4, 1 + 0.5 × aiWave): wave 2 gives 4 and 2.
    /// </summary>
    void SpawnFlagHoldingAI(GameObject flagSpawner, FlagHandler flagHandler)
    {
        bool isTutorial = isCaptureTheFlagTutorial;
        if (!isTutorial)
        {
            PlayerCharacter.localInstance.photonView.RPC(PlayerCharacter.Fn.RpcAINextWaveMessage, RpcTarget.All, false, "Wave " + (aiWave + 1) + "!", aiWave);
        }
        var spawnPosition = flagSpawner.transform.position;

        AiWander ai = AiWander.Spawn(isTutorial? "CreepNPC" : "Creep1", spawnPosition, Quaternion.identity, 3, (byte)Random.Range(0, 20), 0, -100, float.MaxValue, aiWave + 2, isTutorial ? 1 : Mathf.Min(4, 1 + 0.5f * aiWave)).GetComponent<AiWander>();
        flagHandler.SetCapturer(ai);

        var spawns = isTutorial ? 1 : ((PlayerCharacter.allPlayers.Count - 1) * 2);
        for (int i = 0; i < spawns; i++)
        {
            Vector3 pos;
            var markers = Team.GetMarkers();
            // In the tutorial the escort stands on the second team marker when there is one.
            if (isTutorial && markers.Length > 1)
            {
                pos = markers[1];
            }
            else
            {
                var offset = UnityEngine.Random.insideUnitCircle.normalized;
                pos = spawnPosition;
                pos.x += offset.x * 2;
                pos.z += offset.y * 2;
            }
            AiWander.Spawn("Creep0", pos, Quaternion.identity, 3, (byte)Random.Range(0, 20), 0, -100,float.MaxValue, 1, 1);
        }
    }

    /// <summary>
    /// Does nothing when no flag instance exists.
    /// </summary>
    public void ResetFlag()
    {
        var instance = FlagHandler.instance;

        if(instance)
        {
            instance.ResetToRandomSpawnPoint();
        }
    }

    /// <summary>
    /// Resumes AI death match after a host change without spawning more waves: it polls every 2
    /// seconds until no opposing AI is left, then marks waves finished and checks victory.
    /// </summary>
    IEnumerator ContinueAiDeathMatchModeFromHostDrop()
    {
        do
        {
            yield return new WaitForSeconds(2f);
        } while (AreAnyAisLeft());

        aiDeathmatchWavesComplete = true;
        CheckVictoryConditions();
    }

    /// <summary>
    /// Returns the marker voxels of active teams, in team order, as goals, and removes any goal
    /// child from inactive teams. In ball mode each active marker gets a goal child once, colored
    /// by team, spinning unless disabled, and its ScoreMarker children show its points.
    /// </summary>
    public static List<GameObject> GetValidGoalsAndUpdateGoalMeshes()
    {
        var markerVoxels = Team.GetMarkerVoxels();
        var goals = new List<GameObject>();
        byte team = 0;
        foreach (var markerVoxel in markerVoxels)
        {
            var teamToCheck = team++;
            if (Team.IsActive(teamToCheck))
            {
                goals.Add(markerVoxel.gameObject);
                if (isDaldatecBall)
                {
                    var goalT = markerVoxel.transform.Find("goal");
                    if (!goalT)
                    {
                        var goal = Instantiate(SingleMonoBehaviour<ScoreManager>.instance.daldatecBallGoal);
                        goal.name = "goal";
                        goal.transform.SetParent(markerVoxel.transform, false);

                        markerVoxel.GetComponent<IdleAnimator>().enabled =
                        goal.GetComponent<IdleAnimator>().enabled = SettingBlockStatic.IsNotSet(SettingBlock.Setting.disableSpinningGoal);                      

                        goalT = goal.transform;
                        // Only opposing teams' goals show TargetGoal, judged from the local
                        // player's team.
                        if (teamToCheck != PlayerCharacter.localInstance.team)
                        {
                            goal.transform.Find("TargetGoal").gameObject.SetActive(true);
                        }

                        goal.SetColor(Team.GetTeamColor(teamToCheck).primary);
                    }

                    var points = teamPoints[teamToCheck];
                    // Shows up to three score markers: 2 points lights ScoreMarker1 and
                    // ScoreMarker2, and any score from 3 up lights all three.
                    for (int i = 0; i < 3; i++)
                    {
                        goalT.Find("ScoreMarker" + (i + 1)).gameObject.SetActive(i < points);
                    }
                }
            }
            else
            {
                var goalT = markerVoxel.transform.Find("goal");
                if (goalT)
                {
                    Destroy(goalT.gameObject);
                }
            }
        }

        // Lets DoDaldatecBall keep its current list until something clears this flag.
        goalsUpToDate = true;
        return goals;
    }

    public static GameObject[] GetDefenceBases()
    {
        return GameObject.FindGameObjectsWithTag("DefenceHome");
    }

    /// <summary>
    /// The same tagged pads serve as king of the hill markers, capture the flag goals and keep away
    /// beacons.
    /// </summary>
    public static GameObject[] GetScorePads()
    {
        return GameObject.FindGameObjectsWithTag("KingOfTheHillMarker");
    }

    /// <summary>
    /// DestructionStarted reads each object's SpawnVoxel component to build the dungeon spawner
    /// list.
    /// </summary>
    public static GameObject[] GetBaddieSpawners()
    {
        return GameObject.FindGameObjectsWithTag("BaddieSpawner");
    }
}
