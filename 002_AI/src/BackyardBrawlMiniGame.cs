/*
 * Runs a score-attack arena session inside a PvP outpost. Enabling the component resets the
 * session and calls PreStartGame, which requests the rewardable metrics, finds the boss spawn
 * marker, refreshes the UI and shows the HUD after three seconds. StartGame sets the static
 * session flag, resets the boss counter, re-arms the local player and logs analytics. While the
 * session is active, RegisterKill and RegisterAssist add points from fixed tables to the HUD
 * score, and TrySpawnBoss drops a boss once enough non-boss calls have built up. EndMiniGame
 * clears the flag, kills the local player if still alive, shows the post-match window when the
 * score is at least 1, and then runs PreStartGame again.
 */
using System.Collections.Generic;
using System;
using MiniGame;
using Newtonsoft.Json;
using Photon.Pun;
using Photon.Realtime;
using AI.Core;
using UnityEngine;
using UnityEngine.Serialization;

internal sealed class BackyardBrawlMiniGame : MiniGameS<BackyardBrawlMiniGame>
{
    /// <summary>
    /// Static, so SessionIsActive can read it without an instance; OnEnable, StartGame, EndMiniGame
    /// and OnDisable are the only writers.
    /// </summary>
    private static bool sessionIsActive;
    /// <summary>
    /// Both conditions must hold, so outside a PvP outpost this reads false even if the flag was
    /// left set.
    /// </summary>
    internal static bool SessionIsActive => GameStateManager.IsPvPOutpost && sessionIsActive;

    /// <summary>
    /// Stays null until the server response arrives; PopulateRewardableMetrics treats null as "not
    /// fetched yet" and does not request again once it is set.
    /// </summary>
    private OutpostReward[] rewardableMetrics;
    private int playerScore;
    private int tier;

    /// <summary>
    /// Points per kill, indexed directly by RegisterKill, so a target missing from this table
    /// throws KeyNotFoundException.
    /// </summary>
    private Dictionary<BackyardBrawlTarget, int> killScores = new Dictionary<BackyardBrawlTarget, int>
    {
        { BackyardBrawlTarget.Baddie, 2 },
        { BackyardBrawlTarget.BossBaddie, 8 },
        { BackyardBrawlTarget.Turret, 2 }
    };

    /// <summary>
    /// Each assist is worth half the kill points for the same target, for example 4 instead of 8
    /// for a BossBaddie.
    /// </summary>
    private Dictionary<BackyardBrawlTarget, int> assistScores = new Dictionary<BackyardBrawlTarget, int>
    {
        { BackyardBrawlTarget.Baddie, 1 },
        { BackyardBrawlTarget.BossBaddie, 4 },
        { BackyardBrawlTarget.Turret, 1 },
    };

    /// <summary>
    /// Fallback used by TrySpawnBoss while bossSpawnMarkerPosition is still Vector3.zero.
    /// </summary>
    private Vector3 defaultBossPos = new Vector3(50, 0, -50);
    private Vector3 bossSpawnMarkerPosition = Vector3.zero;
    /// <summary>
    /// Assigned as the absolute y after the navmesh snap, so the boss always appears at height 20
    /// whatever the ground height.
    /// </summary>
    private const float bossDropHeight = 20;
    /// <summary>
    /// Upper bound on bosses alive at once, as counted by AIManager.
    /// </summary>
    private const int bossLimit = 3;
    /// <summary>
    /// Number of non-boss TrySpawnBoss calls needed before a spawn is attempted.
    /// </summary>
    private const int bossThreshold = 5;
    /// <summary>
    /// Reset in StartGame and after each spawn only; while the limit blocks a spawn it keeps
    /// climbing past 5, so the next call after a boss is gone spawns at once.
    /// </summary>
    private int bossCount;

    /// <summary>
    /// Plain integer formatting for leaderboard scores; the session starts inactive, and the tier
    /// read here feeds both the analytics event names and the boss prefab name.
    /// </summary>
    private void OnEnable()
    {
        LeaderboardManager.instance.scoreFormater = (x => x.ToString());
        sessionIsActive = false;
        PreStartGame();
        HUDBackyardBrawl.instance.SetVisible(false);
        PhotonProps.SetTeam(PhotonNetwork.LocalPlayer, Team.arena);
        tier = BackyardBrawlUtils.GetBackyardBrawlOutpostTier(PlayerCharacter.localInstance);
    }

    private void OnDisable()
    {
        // Exit events are logged only when a session was running as the component turned off.
        if(sessionIsActive)
        {
            UGen.GALogEvent("BackyardArenaExit");
            UGen.GALogEventWithCondition("D0BackyardArenaExit", LoginManager.IsD0);
        }
        sessionIsActive = false;
        HUDBackyardBrawl.instance.SetVisible(false, false);
        // Also stops a pending WaitToShowExit, so the HUD is not shown again after disabling.
        StopAllCoroutines();
    }

    internal void PopulateRewardableMetrics()
    {
        // Requests once: quits when metrics are already stored or when no active level name is
        // set.
        if (rewardableMetrics != null) return;
        if (UGen.IsNullOrEmpty(LeaderboardManager.activeLevelSafeName)) return;
        // Asynchronous; the result reaches RewardableMetricsResponseHandler, which also fills the
        // HUD.
        LeaderboardManager.GetRewardableMetricsForActiveLevel(RewardableMetricsResponseHandler);
    }

    private void RewardableMetricsResponseHandler(GetOutpostRewardResponse rewardResponse)
    {
        rewardableMetrics = rewardResponse.rewards;
        HUDBackyardBrawl.instance.Populate(rewardableMetrics);
    }

    internal override bool EvaluateEligability()
    {
        return GameStateManager.IsPvPOutpost;
    }

    internal override void MasterClientChanged()
    {
        base.MasterClientChanged();
    }

    internal override void PlayerJoined(Player player, float timeSinceMatchStart)
    {
        base.PlayerJoined(player, timeSinceMatchStart);
    }

    /// <summary>
    /// Runs from OnEnable and again after every EndMiniGame to put the arena back into its waiting
    /// state.
    /// </summary>
    internal void PreStartGame()
    {
        PopulateRewardableMetrics();
        FindBossSpawnMarker();

        //need to handle case for the level up screen
        SingleWindow<LevelUpScreen>.instance.TryShowQueued();
        HUDBackyardBrawl.instance.SetVisible(false, false);

        // The HUD stays hidden for three seconds, then WaitToShowExit decides how to show it.
        StartCoroutine(WaitToShowExit());
        // May pass null before the metrics response arrives; the handler calls Populate again with
        // the real data.
        HUDBackyardBrawl.instance.Populate(rewardableMetrics);
        SingleWindow<LevelUpScreen>.instance.TryShowGenericReward();
        UIManager.Refresh();
        UIManager.RefreshForContextChange();

        LeaderboardManager.instance.GetActiveOutpostLegends();
        LeaderboardManager.instance.GetProfileData();
    }

    private System.Collections.IEnumerator WaitToShowExit()
    {
        yield return new WaitForSeconds(3f);
        // Reads the flag only when the wait ends: if StartGame ran in the meantime this matches
        // its (true, false) call, otherwise the HUD is hidden and the second argument is true.
        HUDBackyardBrawl.instance.SetVisible(sessionIsActive, !sessionIsActive);
    }

    internal void StartGame()
    {
        StopCoroutine(WaitToShowExit());
        sessionIsActive = true;
        // A new session counts toward the first boss from zero.
        bossCount = 0;

        UIManager.Refresh();
        UIManager.RefreshForContextChange();
        
        HUDBackyardBrawl.instance.SetVisible(true, false);

        GadgetLoadoutTray.instance.EquipCurrentWeapon();
        PlayerCharacter.localInstance.WeaponReload();
        // Fills the gizmo meter to its maximum at session start.
        PlayerCharacter.localInstance.SetGizmoMeter(PlayerOrAi.gizmoMeterMax);

        MinimapController.instance.UpdateSymbols();
        
        UGen.GALogEvent("EntryInBackyardArena");
        UGen.GALogEventWithCondition("D0EntryInBackyardArena", LoginManager.IsD0);
        UGen.GALogEvent($"EntryInBackyardArena{tier}");
        UGen.GALogEventWithCondition($"D0EntryInBackyardArena{tier}", LoginManager.IsD0);
        // Picks the screen name from the outpost type; types other than PVP_0 to PVP_2 log the
        // generic name.
        if (NetworkManager.currentOutpostType == OvermapOutpostType.PVP_0)
        {
            UGen.GALogScreen("OutpostPVPArena0");
        }
        else if (NetworkManager.currentOutpostType == OvermapOutpostType.PVP_1)
        {
            UGen.GALogScreen("OutpostPVPArena1");
        }
        else if (NetworkManager.currentOutpostType == OvermapOutpostType.PVP_2)
        {
            UGen.GALogScreen("OutpostPVPArena2");
        }
        else
        {
            UGen.GALogScreen("OutpostPVPArena");
        }
    }

    internal void EndMiniGame(Action onEnd = null)
    {
        // Cleared first, so score and boss calls made from here on are ignored by their
        // SessionIsActive checks.
        sessionIsActive = false;
        UIManager.RefreshForContextChange();
        if (PlayerCharacter.localInstance && !PlayerCharacter.localInstance.isDead)
        {
            SaveLoadManager.KillDeployedGizmos();
            // Maximum damage with the invalid player id guarantees death whatever the remaining
            // health.
            PlayerCharacter.localInstance.TakeDamage(int.MaxValue, PlayerOrAi.playerIdInvalid, WeaponFamily.none, false, Damage.Type.fire);
        }

        if (SingleModalContent<DialogBox>.instance.isOpen)
        {
            SingleModalContent<DialogBox>.instance.Pop();
        }

        PersistantSingletonMonobehaviour<NUXManager>.instance.SetTarget(NUXTarget.BackyardBrawlAssociation);
        LoginManager.AddPlayerState(PlayerState.CompletedABrawl);

        if (PlayerCharacter.localInstance)
        {
            PlayerCharacter.localInstance.AbandonWeapon(false);
        }

        HUDBackyardBrawl.instance.SetVisible(false, false);
        HUDBackyardBrawl.instance.ClearKillFeed();
        UIManager.Refresh();
        UIManager.RefreshForContextChange();

        // Score and goal come from the HUD, which built them up through AddScore during the
        // session.
        var total = HUDBackyardBrawl.instance.GetScore();
        var goal = HUDBackyardBrawl.instance.GetGoal();

        // With a score of 0 the post-match window is skipped and PreStartGame runs at once, in
        // which case onEnd is never invoked.
        if (total >= 1)
        {
            var activeLevel = LeaderboardManager.activeLevelSafeName;
            var activeMetric = LeaderboardManager.activeMetricKey;

            SingleWindow<OutpostMiniGamePostMatch>.instance.Show(
                activeLevel,
                activeMetric,
                "SURVIVAL SCORE",
                total,
                goal,
                PostMatchType.BackyardBrawl,
                () =>
                {
                    // The caller's callback runs when the window closes, before the arena is reset
                    // for the next round.
                    onEnd?.Invoke();
                    PreStartGame();
                }
            );
        }
        else
        {
            PreStartGame();
        }

        UGen.GaLogScreenCommons();
    }

    /// <summary>
    /// Ignores Boss calls and inactive sessions. For example, after five other calls with fewer
    /// than three bosses alive, tier 2 spawns "PoopBotBoss_2" at the marker, snapped to the navmesh
    /// and set to y 20.
    /// </summary>
    internal void TrySpawnBoss(AIType aIType)
    {
        if(aIType == AIType.Boss)return;
        if (!SessionIsActive) return;
        bossCount++;
        if (AIManager.CountByType(AIType.Boss) < bossLimit && bossCount >= bossThreshold)
        {
            // Vector3.zero marks an unset marker, so a marker placed exactly at the origin falls
            // back to defaultBossPos.
            var spawnPosition = bossSpawnMarkerPosition != Vector3.zero ? bossSpawnMarkerPosition : defaultBossPos;
            spawnPosition = UGen.GetClosestPointOnNavmesh(spawnPosition);
            spawnPosition.y = bossDropHeight;
            AIManager.SpawnNoLimit($"PoopBotBoss_{tier}",spawnPosition);
            bossCount = 0;
            HUDBackyardBrawl.instance.ShowBigBaddieMessage();
        }
    }

    internal void FindBossSpawnMarker()
    {
        var marker = SingleMonoBehaviour<BossSpawnMarker>.instance;
        if (marker is not null)
        {
            // With no marker instance the earlier position is kept, or zero if none was ever
            // found.
            bossSpawnMarkerPosition = marker.transform.position;
        }
    }

    internal void RegisterKill(BackyardBrawlTarget target)
    {
        if (!SessionIsActive) return;
        var points = killScores[target];
        HUDBackyardBrawl.instance.AddScore(points);
        HUDBackyardBrawl.instance.RegisterKillForKillFeed(target, false, points);
        UGen.GALogEvent("BackyardArenaKills");
        UGen.GALogEventWithCondition("D0BackyardArenaKills", LoginManager.IsD0);
        // Of these four cohort events, Baddie kills fire only the first pair and BossBaddie kills
        // only the second; Turret kills fire neither.
        UGen.GALogCohortEventWithCondition("BackyardArenaBaddieKills", target == BackyardBrawlTarget.Baddie);
        UGen.GALogCohortEventWithCondition("D0BackyardArenaBaddieKills", target == BackyardBrawlTarget.Baddie && LoginManager.IsD0);
        UGen.GALogCohortEventWithCondition("BackyardArenaBaddieBossKills", target == BackyardBrawlTarget.BossBaddie);
        UGen.GALogCohortEventWithCondition("D0BackyardArenaBaddieBossKills", target == BackyardBrawlTarget.BossBaddie && LoginManager.IsD0);
        // Only Baddie and BossBaddie kills sync a progression metric; Turret kills only add score.
        switch (target)
        {
            case BackyardBrawlTarget.Baddie:
                ProgressionDataManager.SyncAggregateMetricWithServer(ProgressionMetric.BackyardBrawlBaddieKills, 1);
                break;
            case BackyardBrawlTarget.BossBaddie:
                ProgressionDataManager.SyncAggregateMetricWithServer(ProgressionMetric.BackyardBrawlBaddieBossKills, 1);
                break;
        }
    }
    internal void RegisterAssist(BackyardBrawlTarget target)
    {
        if (!SessionIsActive) return;
        var points = assistScores[target];
        HUDBackyardBrawl.instance.AddScore(points);
        HUDBackyardBrawl.instance.RegisterKillForKillFeed(target, true, points);
        // Every assist syncs the same metric, whatever the target.
        ProgressionDataManager.SyncAggregateMetricWithServer(ProgressionMetric.MatchAssists, 1);
    }
}
