/*
 * Fetches and caches the player's leaderboard profile from the server, and keeps the previous
 * response so position changes can be compared. It fills the profile banners and the weekly reset
 * countdown from that profile. It also requests weekly outpost leaderboards for the legends stand
 * and the inspector. Static helpers build the outpost key (sanitised level name plus race-mode
 * suffix) and the metric key used in requests and in the FlatBuffers record of a race result.
 * Server errors in the fetches here go to empty handlers.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using Daldatec;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using u;
using EvviNex.TRoutines;
using TMPro;
using System.Collections.Generic;
using FlatBuffers;
using MiniGame;

internal sealed class LeaderboardManager : SingleMonoBehaviour<LeaderboardManager>
{
	/// <summary>
	/// Formatter for score values that LeaderboardLegendElement calls with no null check, so it
	/// must be assigned before any slot is populated.
	/// </summary>
	internal Func<float, string> scoreFormater;
	
    [SerializeField]
    private Components _components;

    private Data _data = new Data();

    /// <summary>
    /// Uses the first active race mini-game in the order OutpostRace, ChallengeRace, QuickMatchRace
    /// and returns "_" plus its suffix. It returns an empty string when none is active.
    /// </summary>
    internal static string activeSuffix
    {
        get
        {
            if(MiniGameS<OutpostRace>.isActive)
            {
                return "_" + MiniGameS<OutpostRace>.instance.RaceModeSuffix;
            }

            if(MiniGameS<ChallengeRace>.isActive)
            {
                return "_" + MiniGameS<ChallengeRace>.instance.RaceModeSuffix;
            }

            if(MiniGameS<QuickMatchRace>.isActive)
            {
                return "_" + MiniGameS<QuickMatchRace>.instance.RaceModeSuffix;
            }

            return string.Empty;
        }
    }
    
    internal static string activeLevelSafeName
    {
        get { return GetSafeLevelName(SaveLoadManager.instance.GetLevelName()) 
                                        + activeSuffix; }
    }
    
    /// <summary>
    /// The metric is "kills" only when the BackyardBrawl mini-game instance is enabled. Otherwise
    /// it is "totalracetime".
    /// </summary>
    internal static string activeMetricKey
    {
        get
        {
            if(!MiniGameS<BackyardBrawlMiniGame>.instance.enabled)
            {
                return "totalracetime";
            }
            else
            {
                return "kills";
            }
        }
    }
	
    /// <summary>
    /// Shows minutes, seconds and hundredths. For example, 75.5 seconds gives "01:15:50".
    /// </summary>
    public static string scoreFormatterHHMMSS(float time)
	{
        return TimeSpan.FromSeconds(time).ToString("mm\\:ss\\:ff");
	}
	
    /// <summary>
    /// Matches every character that is not a letter, digit, underscore or space.
    /// </summary>
    static Regex alphaNumRegex = new Regex("[^a-zA-Z0-9_ ]");
    
    
    private bool ValidateOutpostName(string name)
    {
        foreach(var leaderboardInfo in _data.leaderboardProfileResponse.leaderboards)
        {
            if(leaderboardInfo.outpost == name)
            {
                return true;
            }
        }
        
        return false;
    }

    /// <summary>
    /// Awake is empty, so base singleton setup, the reward handler binding and the first profile
    /// fetch happen only when this is called.
    /// </summary>
    internal void AwakenInstance()
    {
        base.Awake();
        
        BindLeaderboardRewardContextMessage();

        TRoutine.Start(GetPersonalLeaderboardFromServer(), true);
    }

    protected override void Awake()
    {}

    /// <summary>
    /// Each enable starts another fetch, which waits until login and scene loading are complete.
    /// </summary>
    private void OnEnable()
    {
        TRoutine.Start(GetPersonalLeaderboardFromServer(), true);
    }
    
    internal void PopulateProfileData(LeaderboardProfileResponse leaderboardProfileResponse)
    {
        // The old response moves into the delta slot before being replaced, so GetDeltaPosition
        // reads the position from the previous fetch. After the first fetch that slot is null.
        _data.deltaLeaderboardProfileResponse = _data.leaderboardProfileResponse;

        _data.leaderboardProfileResponse = leaderboardProfileResponse;

        foreach(var leaderboardProfileElement in _components.profileBanners)
        {
            var highestName = GetHighestNameInBest(leaderboardProfileElement.outposts);
            var localMetricData = leaderboardProfileResponse.GetLocalMetricData(highestName, leaderboardProfileElement.metric);
            
            leaderboardProfileElement.Populate(localMetricData.Item1, localMetricData.Item2, localMetricData.Item3);
        }

        ShowEndDate();
    }

    /// <summary>
    /// Returns the last name that appears in the personal bests, or the first name when none do.
    /// For example, ["a","b","c"] with b and c in the bests gives "c". This reads the cached
    /// profile, so a profile must have been received first.
    /// </summary>
    internal string GetHighestNameInBest(string[] outpostNames)
    {
        if(outpostNames == null || outpostNames.Length == 0)
        {
            return string.Empty;
        }

        var hightestName = outpostNames[0];

        for(int i = 0; i < outpostNames.Length; i++)
        {
            if(BestContains(outpostNames[i]))
            {
                hightestName = outpostNames[i];
            }
        }

        return hightestName;
    }

    internal bool BestContains(string outpost)
    {
        var element = Array.Find(_data.leaderboardProfileResponse.personal_best, (p) => { return p.outpost == outpost; });

        return element != null;
    }

    /// <summary>
    /// The rollover day is found by matching the first three letters of the settings value
    /// case-insensitively against DayOfWeek names, and defaults to Monday. Sunday is index 0.
    /// </summary>
    private void ShowEndDate()
    {
        var enumDays = Enum.GetNames(typeof(DayOfWeek));

        var rolloverDate = DayOfWeek.Monday;

        for(int i = 0; i < enumDays.Length; i++)
        {
            var rollOverDayElement = LoginManager.settingsRecord.leaderboardRolloverTime.Substring(0, 3).ToLower();
            var enumDaysElement = enumDays[i].Substring(0, 3).ToLower();
            
            if(rollOverDayElement.Equals(enumDaysElement))
            {
                rolloverDate = (DayOfWeek) i;
                break;
            }
        }
        
        var date = DateTime.UtcNow;

        // Only the hour is removed, so minutes and seconds of the current time stay. The loop then
        // steps at least one day ahead. On the rollover day itself, this lands a full week later.
        date = date.AddHours(-date.Hour);

        for(int i = 0; i < 7; i++)
        {
            date = date.AddDays(1);
            if(date.DayOfWeek == rolloverDate)
            {
                break;
            }
        }

        // For example, on Wednesday at 15:40 UTC with a Monday rollover, the target is Monday at
        // 00:40 and the label shows "4d 9h".
        var rolloverTimeSpan = date - DateTime.UtcNow;

        if(rolloverTimeSpan.Days > 0)
        {
            _components.leaderboardResetCounterLabel.text = $"{rolloverTimeSpan.Days}d {rolloverTimeSpan.Hours}h";
        }
        else
        {
            _components.leaderboardResetCounterLabel.text = $"{rolloverTimeSpan.Hours}h";
        }
    }
    
    /// <summary>
    /// The inspector is shown at once with the cached profile. The weekly board request only fills
    /// it in when its response arrives.
    /// </summary>
    internal void ShowLeaderboardInspector(string[] outposts, string metric)
    {
        var highestName = GetHighestNameInBest(outposts);

        GetInspectorData(highestName);
        
        _components.leaderboardInspector.Show(this._data.leaderboardProfileResponse, highestName, metric);
    }

    internal IEnumerator GetPersonalLeaderboardFromServer()
    {
        yield return new WaitUntil(() => LoginManager.isLoggedInAndIsSceneLoaded && LoginManager.playerIsLoaded);

        GetProfileData();
    }

    internal void GetActiveOutpostLegends()
    {
        // Gizmo levels get no legends request.
        if(SaveLoadManager.isLevelGizmo)
        {
            return;
        }
        
        GetLegendData();
    }
    
    internal Coroutine GetProfileData()
    {
        return Server.Send<LeaderboardProfileResponse>($"player/{LoginManager.user.ugid}/leaderboards", data =>
        {
            PopulateProfileData(data);
        }, errorMap => { });
    }

    private Coroutine GetLegendData()
    {
        return Server.Send<LeaderboardLegendRepsonse>("outpost/" + activeLevelSafeName + "/leaderboard/weekly", data =>
        {
            LeaderboardLegends.instance.Populate(data);
        }, errorMap => { });
    }

    private Coroutine GetInspectorData(string outpost)
    {
        return Server.Send<LeaderboardLegendRepsonse>("outpost/" + outpost + "/leaderboard/weekly", data =>
        {
            _components.leaderboardInspector.PopulateLeaderboarData(data);
        }, errorMap => { });
    }

    /// <summary>
    /// These three getters return 0 until a profile has arrived. Item1 is the all-time best, Item2
    /// the current score and Item3 the position.
    /// </summary>
    internal float GetAllTimeBestScore(string outpost, string metric)
    {
        if(_data.leaderboardProfileResponse == null)
        {
            return 0;
        }
        
        return _data.leaderboardProfileResponse.GetLocalMetricData(outpost, metric).Item1;
    }

    internal float GetCurrentScore(string outpost, string metric)
    {
        if(_data.leaderboardProfileResponse == null)
        {
            return 0;
        }

        return _data.leaderboardProfileResponse.GetLocalMetricData(outpost, metric).Item2;
    }

    internal int GetCurrentPosition(string outpost, string metric)
    {
        if(_data.leaderboardProfileResponse == null)
        {
            return 0;
        }
        return _data.leaderboardProfileResponse.GetLocalMetricData(outpost, metric).Item3;
    }

    /// <summary>
    /// Reads the position from the profile that was replaced by the latest fetch.
    /// </summary>
    internal int GetDeltaPosition(string outpost, string metric)
    {
        if(_data.deltaLeaderboardProfileResponse == null)
        {
            return 0;
        }
        return _data.deltaLeaderboardProfileResponse.GetLocalMetricData(outpost, metric).Item3;
    }
    
    /// <summary>
    /// Only LeaderboardReward messages are handled here, and they go to the end-of-week popup.
    /// </summary>
    private void BindLeaderboardRewardContextMessage()
    {
        ContextServer.RegisterGlobalMessageHandler(response =>
        {
            if(response.BodyType == Daldatec.Response.LeaderboardReward)
            {
                var output = response.Body<LeaderboardReward>().Value;
                OutpostMiniGameEndOfWeek.instance.Populate(output);
            }
        });
    }
    
    internal static void GetRewardableMetricsForActiveLevel(Action<GetOutpostRewardResponse> responseHandler)
    {
        GetRewardableMetrics(activeLevelSafeName, responseHandler);
    }

    internal static void GetRewardableMetrics(string outpost, Action<GetOutpostRewardResponse> responseHandler)
    {
        var apiUri = string.Format("player/{0}/outpost/{1}/games/rewards", LoginManager.ugid, outpost);
        u.Server.Send<GetOutpostRewardResponse>(apiUri, responseHandler);
    }

    /// <summary>
    /// Strips characters matched by the regex, lowercases, then turns spaces into underscores. For
    /// example, "My Level-2!" becomes "my_level2".
    /// </summary>
    internal static string GetSafeLevelName(string levelName)
    {
        return alphaNumRegex.Replace(levelName, "").ToLower()
                                                   .Replace(" ", "_");
    }

    internal static void SendRaceMetricsToServer(string raceModeSuffix, float totalRaceTime)
    {
        ContextServer.SendRequest<LeaderboardRecord>(builder => 
        {
            // All strings are created as arguments before CreateLeaderboardRecord starts the
            // table, as FlatBuffers needs their offsets built first. A null level name is sent as
            // an empty string, and the timestamp uses local time.
            return LeaderboardRecord.CreateLeaderboardRecord(builder,
                                                      builder.CreateString(activeLevelSafeName ?? ""),
                                                      builder.CreateString(activeMetricKey),
                                                      (ulong)LoginManager.ugid,
                                                      totalRaceTime,
                                                      builder.CreateString(UGen.ToRfc3339String(System.DateTime.Now)),
                                                      builder.CreateString("{}"));
        }, OnSendRaceMetricsToServerResponse);
    }

   private static void OnSendRaceMetricsToServerResponse(ServerResponse response)
   {
       
   }
    
    internal static void GetPlayerLeaderboard(string modeSuffix, Action<LeaderboardLegendRepsonse> 
                                                                                                                    getLeaderboardResponseHandler,
                                                                                                  Action<ErrorMap> getLeaderboardErrorHandler)
    {
        // The outpost query value runs the already-sanitised active name through GetSafeLevelName
        // a second time.
        var apiUri = string.Format("player/{0}/leaderboard?outpost={1}&metric={2}",
                                    LoginManager.ugid,
                                    GetSafeLevelName(activeLevelSafeName),
                                    activeMetricKey);
        u.Server.Send<LeaderboardLegendRepsonse>(apiUri, getLeaderboardResponseHandler, getLeaderboardErrorHandler);
    }
    
    [Serializable]
    private class Components
    {
        [SerializeField]
        internal TextMeshProUGUI leaderboardResetCounterLabel;
        [SerializeField]
        internal List<LeaderboardProfileElement> profileBanners;
        [SerializeField]
        internal GameObject legendBoardContainer;
        [SerializeField]
        internal LeaderboardInspector leaderboardInspector;
    }
    
    private class Data
    {
        internal string activeOutpost;
        internal LeaderboardProfileResponse deltaLeaderboardProfileResponse;
        internal LeaderboardProfileResponse leaderboardProfileResponse;
    }
}
