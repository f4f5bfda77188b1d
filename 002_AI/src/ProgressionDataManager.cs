/*
 * Keeps the latest progression responses from the server in static fields and pushes them into
 * whichever UI windows are open when they arrive. GetAllOnStartup sends three independent
 * requests; the metric-definition callback then chains achievement definitions, the player's
 * achievement record and the quest list, so those are fetched only after metric definitions are
 * cached. Lookup helpers read the cached responses and give null or zero until the matching fetch
 * has landed. Quest actions refetch the quest list when they complete, and metric increments go to
 * the context server as FlatBuffers PlayerMetric messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldatec;
using FlatBuffers;
using UnityEngine;

/// <summary>
/// Caches the progression definitions (metrics, achievements, rewards), the player's quests,
/// achievement records and force factor level; sends metric increments to the context server.
/// </summary>
public static class ProgressionDataManager
{
    /// <summary>
    /// Each field stays null until its request's callback stores the response, so every reader has
    /// to cope with null.
    /// </summary>
    public static GetPlayerMetricsDefinitionsResponse getPlayerMetricsDefinitionsResponse;
    public static GetPlayerAchievementDefinitionsResponse getPlayerAchievementDefinitionsResponse;
    public static GetPlayerAchievementRecordResponse getPlayerAchievementRecordResponse;
    public static GetRewardDefinitionsResponse getRewardDefinitionsResponse;
    public static GetPlayerQuestsResponse getPlayerQuestsResponse;
    public static PlayerForceFactorResponse playerForceFactorResponse;

    /// <summary>
    /// Raised with the new level by CacheLocalPlayerForceFactorResponse, including on the first
    /// response even when the level is unchanged.
    /// </summary>
    public static event Action<int> onLevelChanged;

    /// <summary>
    /// Reads as level 1 until a force factor response with a player is cached.
    /// </summary>
    public static int PlayerLevel => playerForceFactorResponse?.player?.level ?? 1;
    public static bool HasForceFactorResponse => playerForceFactorResponse != null;
    public static bool IsRewardDefinitionsResponseNull => getRewardDefinitionsResponse == null;
    public static bool HasAnyStartedQuests => getPlayerQuestsResponse != null && getPlayerQuestsResponse.HasAnyStarted();

    #region Startup and fetches

    public static void GetAllOnStartup()
    {
        // Rewards and force factor (185, 186) go out alongside this request, so the three
        // responses can arrive in any order.
        u.Server.Send<GetPlayerMetricsDefinitionsResponse>("metrics/definitions", r =>
        {
            getPlayerMetricsDefinitionsResponse = r;
            u.Server.Send<GetPlayerAchievementDefinitionsResponse>("achievements/definitions", a =>
            {
                getPlayerAchievementDefinitionsResponse = a;
                PopulateAchievementDefinitions();
                GetPlayerAchievementRecordFromServer();
            });
            QuestsDefinitions();
        });
        u.Server.Send<GetRewardDefinitionsResponse>("rewards/definitions", r => getRewardDefinitionsResponse = r);
        u.Server.Send<PlayerForceFactorResponse>($"player/{LoginManager.ugid}/forcefactor", r => CacheLocalPlayerForceFactorResponse(r));
    }

    private static AchievementView achievementView => SingleWindow<PersonalProfileView>.instance != null ? SingleWindow<PersonalProfileView>.instance.achievementView : null;

    private static void PopulateAchievementDefinitions()
    {
        // Does nothing while the profile window is closed; achievementView is looked up again from
        // the window singleton on each call.
        if (achievementView == null || getPlayerAchievementDefinitionsResponse?.definitions == null) return;
        // Hidden definitions are dropped and the rest grouped per metric id, each group sorted by
        // tier, so tiers 3, 1, 2 of one metric become 1, 2, 3; groups keep the order in which
        // their metric first appears.
        var groups = getPlayerAchievementDefinitionsResponse.definitions
            .Where(d => d.meta == null || !d.meta.hidden)
            .GroupBy(d => d.metric)
            .Select(g => g.OrderBy(d => d.tier).ToList())
            .ToList();
        achievementView.PopulateDefinitions(groups);
    }

    public static void GetPlayerAchievementRecordFromServer()
    {
        u.Server.Send<GetPlayerAchievementRecordResponse>($"player/{LoginManager.ugid}/achievements", r =>
        {
            getPlayerAchievementRecordResponse = r;
            var view = achievementView;
            // The response is cached before this check, so lookups see it even while the view is
            // closed.
            if (view == null || r.achievements == null) return;
            view.PopulateStatuses(r.achievements);
            view.PopulateKindProgress(r);
            view.SortAchievements();
        });
    }

    public static void QuestsDefinitions()
    {
        u.Server.Send<GetPlayerQuestsResponse>($"player/{LoginManager.ugid}/quests", r =>
        {
            getPlayerQuestsResponse = r;
            // As with achievements, the quest response is cached whether or not the quest window
            // is open.
            if (SingleWindow<QuestView>.instance != null && r.quests != null)
                SingleWindow<QuestView>.instance.Populate(r.GetSimpleQuests());
        });
    }

    public static void CacheLocalPlayerForceFactorResponse(PlayerForceFactorResponse response, bool levelUp = false)
    {
        // The old level and presence are captured before the new response replaces them, so the
        // comparison is old against new.
        int previous = PlayerLevel;
        bool hadResponse = HasForceFactorResponse;
        playerForceFactorResponse = response;
        // A change from 4 to 5 fires the event; 5 to 5 fires only for the first response or when
        // levelUp is set.
        if (!hadResponse || previous != PlayerLevel || levelUp)
            onLevelChanged?.Invoke(PlayerLevel);
        // A level reached with a reward sku queues the level-up screen (it shows once nothing clashes).
        if (levelUp && response.reward_id != null && SingleWindow<LevelUpScreen>.instance != null)
            SingleWindow<LevelUpScreen>.instance.Queue(response);
    }

    #endregion

    #region Quests

    /// <summary>
    /// The response body is ignored; the callback refetches the whole quest list so open quest
    /// views repopulate.
    /// </summary>
    public static void QuestStartMaster(int questId) =>
        u.Server.Send<DailyQuestResponse>($"player/{LoginManager.ugid}/quest/{questId}/start", new WWWForm(), _ => QuestsDefinitions());

    public static void QuestDismiss(int questId) =>
        u.Server.Send<DismissQuestRequest, DailyQuestResponse>(new DismissQuestRequest(new WWWForm(), questId.ToString()), _ => QuestsDefinitions());

    public static void QuestClaim(int questId, bool watchedAd = false)
    {
        var form = new WWWForm();
        // The "ad" field is 1 when an ad was watched, else 0.
        form.AddField("ad", watchedAd ? 1 : 0);
        u.Server.Send<DailyQuestResponse>($"player/{LoginManager.ugid}/quest/{questId}/claim", form, _ =>
        {
            // The claim counts once toward QuestClaimed before quests are refetched and the
            // marketplace refreshed.
            SyncAggregateMetricWithServer(ProgressionMetric.QuestClaimed, 1);
            QuestsDefinitions();
            if (SingleMonoBehaviour<MarketplaceController>.instance != null)
                SingleMonoBehaviour<MarketplaceController>.instance.RefreshAfterClaim();
        });
    }

    #endregion

    #region Definitions lookup

    public static GetPlayerMetricsDefinitionsResponse.Definition GetMetricDefinitionById(int id) =>
        getPlayerMetricsDefinitionsResponse?.GetDefinitionById(id);

    public static GetPlayerMetricsDefinitionsResponse.Definition GetMetricDefinitionByMetric(ProgressionMetric metric)
    {
        var defs = getPlayerMetricsDefinitionsResponse?.definitions;
        if (defs == null) return null;
        string name = metric.ToString();
        // Matches the enum member's name against definition names ignoring case; the first match
        // wins and null means none.
        return Array.Find(defs, d => string.Equals(d.name, name, StringComparison.OrdinalIgnoreCase));
    }

    public static GetPlayerMetricsDefinitionsResponse.Definition GetMetricDefinitionByAchievementDefinition(GetPlayerAchievementDefinitionsResponse.Definition definition) =>
        definition == null ? null : GetMetricDefinitionById(definition.metric);

    public static GetPlayerMetricsDefinitionsResponse.Definition GetMetricDefinitionByQuest(int questId)
    {
        var goals = getPlayerQuestsResponse?.goal_definitions;
        if (goals == null) return null;
        foreach (var g in goals)
            if (g.quest == questId) return GetMetricDefinitionById(g.metric);
        return null;
    }

    public static GetPlayerAchievementDefinitionsResponse.Definition GetDefinitionByTier(IList<GetPlayerAchievementDefinitionsResponse.Definition> definitions, int tier)
    {
        if (definitions == null || definitions.Count == 0) return null;
        foreach (var d in definitions)
            if (d.tier == tier) return d;
        return definitions[definitions.Count - 1];
    }

    public static RewardDefinition GetRewardDefinitionById(int id) =>
        getRewardDefinitionsResponse?.definitions == null ? null : Array.Find(getRewardDefinitionsResponse.definitions, d => d.id == id);

    public static int GetAchievementDefinitionCount() => getPlayerAchievementDefinitionsResponse?.definitions?.Length ?? 0;

    /// <summary>Completed achievements counted per kind: play, build, citizen.</summary>
    public static (int play, int build, int citizen) GetKindCompletions(GetPlayerAchievementRecordResponse.Achievement[] achievements)
    {
        int play = 0, build = 0, citizen = 0;
        // Counts stay zero until both the record and the definitions exist; unknown ids and kinds
        // other than the three count nowhere.
        if (achievements == null || getPlayerAchievementDefinitionsResponse == null) return (0, 0, 0);
        foreach (var a in achievements)
        {
            if (!a.isComplete) continue;
            var def = getPlayerAchievementDefinitionsResponse.GetDefinitionById(a.achievement);
            switch (def?.kind)
            {
                case "play": play++; break;
                case "build": build++; break;
                case "citizen": citizen++; break;
            }
        }
        return (play, build, citizen);
    }

    #endregion

    #region Metrics

    public static void SyncMetricWithServer(ProgressionMetric metric, string data = null) => SyncAggregateMetricWithServer(metric, 1, data);

    /// <summary>Adds count to the metric on the context server; data tags the event (e.g. a gizmo id).</summary>
    public static void SyncAggregateMetricWithServer(ProgressionMetric metric, int count = 1, string data = null)
    {
        // The increment is dropped, not queued, while logged out or while the player is idle.
        if (!LoginManager.isLoggedIn || StatisticsManager.playerIsIdle) return;
        var def = GetMetricDefinitionByMetric(metric);
        // Uses the server id of the definition whose name matches the enum, else the enum's own
        // numeric value.
        int metricId = def != null ? def.id : (int)metric;
        u.ContextServer.SendRequest<PlayerMetric>(builder =>
        {
            // Null or empty data leaves the vector offset at its default, so the message carries
            // no tag.
            var dataVector = string.IsNullOrEmpty(data)
                ? default(VectorOffset)
                : PlayerMetric.CreateDataVector(builder, new[] { builder.CreateString(data) });
            return PlayerMetric.CreatePlayerMetric(builder, (uint)LoginManager.ugid, metricId, count, dataVector);
        });
    }

    /// <summary>
    /// Group ids seen so far; nothing in this class clears the set.
    /// </summary>
    private static readonly HashSet<string> signatureMoveGroups = new HashSet<string>();

    public static void TrackSignatureMoveUsed(string groupId)
    {
        SyncAggregateMetricWithServer(ProgressionMetric.SignatureMovesUsed, 1, groupId);
        // Each use sends SignatureMovesUsed, but SignatureMoveUsed3Outposts goes only the first
        // time a group id is seen, with null counted as the empty string: groups A, A, B send it
        // twice.
        if (signatureMoveGroups.Add(groupId ?? string.Empty))
            SyncMetricWithServer(ProgressionMetric.SignatureMoveUsed3Outposts, groupId);
    }

    #endregion
}
