/*
 * Drives the race-challenge setup window in three steps: pick a track, pick a challenger ghost,
 * then review and race. On Awake it asks the server for published arenas carrying the three
 * race-challenge difficulty tags. Each returned arena goes to the map item whose expected tag
 * matches. Choosing a map fetches that track's weekly leaderboard, cached per safe level name
 * until the next Push, to build the ghost items. It also loads the local player's personal-best
 * ghost archive. Ghost and map items call back into this singleton to select themselves, and
 * UE_Race hands the chosen track, best time and ghost id to the race mode.
 */
using System.Collections.Generic;
using System.Globalization;
using UI.Systems.Social.Profile;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

internal sealed class RaceChallengeSelector : SingleWindow<RaceChallengeSelector>
{
    [SerializeField]
    private Components _components;

    [SerializeField]
    private Data _data = new Data();

    [SerializeField]
    private Prefabs _prefabs;

    /// <summary>
    /// Name of the selected track; ghost items read it to load the default ghost archive.
    /// </summary>
    internal string mapName => _data.mapName;

    protected override void Awake()
    {
        base.Awake();

        GetMaps();
    }

    public override void Push(bool isModal = false)
    {
        base.Push(isModal);

        // Each opening starts on the track tab with no map or ghost selected and an empty
        // leaderboard cache, so leaderboards are fetched again each time the window opens.
        UE_SelectTrack();

        DeselectAllMaps();

        _data.outpostLeaderboardResponseMap.Clear();
        _components.reviewContent.SetActive(false);
    }

    [System.Serializable]
    private class Components
    {
        [SerializeField]
        internal TextMeshProUGUI topbarTitleLabel;

        [SerializeField]
        internal GameObject mapContent;

        [SerializeField]
        internal GameObject challengerContent;

        [SerializeField]
        internal GameObject reviewContent;

        [SerializeField]
        internal GameObject mapTabBackground;

        [SerializeField]
        internal GameObject challengerTabBackground;

        [SerializeField]
        internal GameObject challengerTab;

        [SerializeField]
        [Space(15)]
        internal GameObject personalBestChallengeContainer;

        [SerializeField]
        internal TextMeshProUGUI personalBestRaceTimeLabel;

        [SerializeField]
        internal TextMeshProUGUI personalBestRaceDateLabel;

        [SerializeField]
        internal GameObject personalBestButton;

        [SerializeField]
        internal GameObject personalBestSelection;

        [SerializeField]
        internal RectTransform ghostContainer;

        /// <summary>
        /// Ghost rows created at runtime, tracked so they can be destroyed before another
        /// leaderboard is shown.
        /// </summary>
        internal List<RaceChallengeSelectorGhostItem> raceChallengeSelectorGhostItems
            = new List<RaceChallengeSelectorGhostItem>();

        [SerializeField]
        [Space(15)]
        internal Image mapImage;

        [SerializeField]
        internal TextMeshProUGUI mapNameLabel;

        [SerializeField]
        [Space(15)]
        internal Image challengerAvatarImage;

        [SerializeField]
        internal TextMeshProUGUI challengerNameLabel;

        [SerializeField]
        internal TextMeshProUGUI challengerTimeLabel;

        [SerializeField]
        internal GameObject challengerFirstPlace;

        [SerializeField]
        internal GameObject challengerSecondPlace;

        [SerializeField]
        internal TextMeshProUGUI challengerPlaceLabel;

        /// <summary>
        /// Inspector-assigned map slots that are reused; PopulateMaps fills them but never creates
        /// or removes any.
        /// </summary>
        [SerializeField]
        internal List<RaceChallengeSelectorMapItem> raceChallengeSelectorMapItems
            = new List<RaceChallengeSelectorMapItem>();
    }

    [System.Serializable]
    private class Prefabs
    {
        [SerializeField]
        internal RaceChallengeSelectorGhostItem raceChallengeSelectorGhostItem;
    }

    [System.Serializable]
    private class Data
    {
        [SerializeField] internal string mapTopbarTitle;
        [SerializeField] internal string challengerTopbarTitle;
        [SerializeField] internal string reviewTopbarTitle;

        /// <summary>
        /// Track id and name are passed together to the level loader in UE_Race.
        /// </summary>
        internal int mapId;

        internal string mapName;

        /// <summary>
        /// Ghost raced against: a leaderboard player's ugid, the local ugid for the personal best,
        /// or 0 for the default ghost.
        /// </summary>
        internal int ghostUgid;

        /// <summary>
        /// Personal-best time for the selected track, reset to the default 0 when no archive is
        /// found.
        /// </summary>
        internal float bestRaceTime;

        /// <summary>
        /// Weekly leaderboard responses keyed by safe level name; Push clears it every time.
        /// </summary>
        internal Dictionary<string, LeaderboardLegendRepsonse> outpostLeaderboardResponseMap
            = new Dictionary<string, LeaderboardLegendRepsonse>();
    }

    private void GetMaps()
    {
        // Only the first result page is requested; the response is handed to PopulateMaps.
        u.Server.PostSearchArena(new SearchArenasData()
        {
            Page = 1,
            Tags = new[]
            {
                "race_challenge_easy",
                "race_challenge_medium",
                "race_challenge_hard"
            },
            SortOrder = "alphanumeric",
            Status = "published",
            TimePeriod = "allTimeFilterString",
            SearchString = string.Empty
        }, PopulateMaps);
    }

    private void PopulateMaps(LevelPostResponse levelPostResponse)
    {
        LevelRecord[] arenas = levelPostResponse.arenas;

        // Each arena fills at most one slot: the first slot in list order whose expected tag
        // appears among the arena's tags. If two arenas match the same slot, the later one
        // overwrites the earlier.
        for(int i=0; i<arenas.Length; i++)
        {
            LevelRecord levelRecord = arenas[i];
            bool populated = false;

            // populated ends the slot search once a match is found; the inner break only leaves
            // the tag loop.
            for(int j=0; j<_components.raceChallengeSelectorMapItems.Count && !populated; j++)
            {
                RaceChallengeSelectorMapItem raceChallengeSelectorMapItem = _components.raceChallengeSelectorMapItems[j];

                for(int k=0; k<levelRecord.tags.Length; k++)
                {
                    if(raceChallengeSelectorMapItem.expectedTag == levelRecord.tags[k])
                    {
                        raceChallengeSelectorMapItem.Populate(arenas[i], null);
                        populated = true;
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Called by a map item: stores the selection, starts the leaderboard and personal-best loads,
    /// and unlocks the challenger tab; clicked true also switches to that tab.
    /// </summary>
    internal void SelectMap(string name, int id, Sprite thumbnail, bool clicked)
    {
        _data.mapName = name;
        _data.mapId = id;
        _components.mapImage.sprite = thumbnail;

        GetLeaderboardData(name);

        GetPersonalBestGhost(LoginManager.ugid, name);

        _components.challengerTab.SetActive(true);

        if(clicked)
        {
            UE_SelectChallenger();
        }
    }

    /// <summary>
    /// Returns null on a cache hit, rebuilding the rows at once; otherwise it returns the request
    /// coroutine, and the response is cached and shown when it arrives.
    /// </summary>
    private Coroutine GetLeaderboardData(string outpost)
    {
        //Assure the correct leaderboard is fetched
        outpost = LeaderboardManager.GetSafeLevelName(outpost);

        //Try to get leaderboard data from the cache
        if (_data.outpostLeaderboardResponseMap.ContainsKey(outpost))
        {
            PopulateGhostsSelectables(_data.outpostLeaderboardResponseMap[outpost]);
            return null;
        }

        // The path appends the race mode suffix to the safe level name, while the cache key is the
        // safe level name alone.
        return u.Server.Send( 
            $"outpost/{outpost}_{MiniGame.ChallengeRace.instance.RaceModeSuffix}/leaderboard/weekly", 
            (LeaderboardLegendRepsonse data) => 
            {
                _data.outpostLeaderboardResponseMap.Add(outpost, data); 
                PopulateGhostsSelectables(data); 

            },
            (ErrorMap errorMap) => 
            {
                
            }
        );
    }

    /// <summary>
    /// Replaces every ghost row; a response with no leaderboards produces one placeholder row with
    /// ugid 0, which the row treats as the default ghost.
    /// </summary>
    private void PopulateGhostsSelectables(LeaderboardLegendRepsonse leaderboardLegendRepsonse)
    {
        //Destroy existing items
        foreach (RaceChallengeSelectorGhostItem ghostItem in _components.raceChallengeSelectorGhostItems)
        {
            Destroy(ghostItem.gameObject);
        }
        _components.raceChallengeSelectorGhostItems.Clear();

        //Link up new items
        if (leaderboardLegendRepsonse.leaderboards != null
        && leaderboardLegendRepsonse.leaderboards.Length != 0)
        {
            for (int i = 0; i < leaderboardLegendRepsonse.leaderboards.Length; i++)
            {
                LeaderboardLegendRepsonse.Legend legend = leaderboardLegendRepsonse.leaderboards[i];

                RaceChallengeSelectorGhostItem raceChallengeSelectorGhostItem
                    = Instantiate(_prefabs.raceChallengeSelectorGhostItem.gameObject, _components.ghostContainer).GetComponent<RaceChallengeSelectorGhostItem>();
                _components.raceChallengeSelectorGhostItems.Add(raceChallengeSelectorGhostItem);
                raceChallengeSelectorGhostItem.Populate(legend);
            }
        }
        else
        {
            LeaderboardLegendRepsonse.Legend legend = new LeaderboardLegendRepsonse.Legend();
            legend.ugid = 0;

            RaceChallengeSelectorGhostItem raceChallengeSelectorGhostItem
                = Instantiate(_prefabs.raceChallengeSelectorGhostItem.gameObject, _components.ghostContainer).GetComponent<RaceChallengeSelectorGhostItem>();
            raceChallengeSelectorGhostItem.Populate(legend);
            _components.raceChallengeSelectorGhostItems.Add(raceChallengeSelectorGhostItem);
        }

        // Layout is rebuilt after the rows change so the container resizes to them.
        UIManager.instance.RebuildLayoutRecursive(this.transform as RectTransform);
        UIManager.instance.RebuildLayoutRecursive(this.transform as RectTransform);
    }

    internal void SelectGhost(ProfileData profileData, LeaderboardLegendRepsonse.Legend legend, string timeString, bool clicked)
    {
        if(profileData == null)
        {
            // profileData is null when the row's own profile lookup has not returned yet, so the
            // profile is fetched here and the labels and ghostUgid are set in the callback.
            ProfileData.Get(legend.ugid,
            (ProfileData pd) =>
            {
                pd.GetAvatarImage
                (
                    (profileDataSprite) =>
                    {
                        _components.challengerAvatarImage.sprite = profileDataSprite;
                    }
                );
                _components.challengerNameLabel.text = pd.name;
                _components.challengerTimeLabel.text = timeString;
                _data.ghostUgid = pd.ugid;
            }
            );
        }
        else
        {
            profileData.GetAvatarImage
            (
                (profileDataSprite) =>
                {
                    _components.challengerAvatarImage.sprite = profileDataSprite;
                }
            );
            _components.challengerNameLabel.text = profileData.name;
            _components.challengerTimeLabel.text = timeString;
            _data.ghostUgid = profileData.ugid;
        }
        // Position and emblems come straight from the legend whichever branch ran, so they may
        // update before the name does.
        _components.challengerAvatarImage.gameObject.SetActive(true);
        // Positions 1 and 2 show an emblem; all other positions show only the number.
        _components.challengerFirstPlace.SetActive(legend.position == 1);
        _components.challengerSecondPlace.SetActive(legend.position == 2);
        
        _components.challengerPlaceLabel.text = legend.position.ToString();

        // Only a click opens the review panel; otherwise just the challenger details change.
        if(clicked)
        {
            _components.reviewContent.SetActive(true);
            _components.topbarTitleLabel.text = _data.reviewTopbarTitle;
        }
    }
    /// <summary>
    /// The default ghost has no profile, so the avatar is hidden and ghostUgid 0 is raced.
    /// </summary>
    internal void SelectGhostDefault(string timeString)
    {
        _components.challengerAvatarImage.gameObject.SetActive(false);
        _components.challengerTimeLabel.text = timeString;
        _components.challengerNameLabel.text = "MYSTERY CHALLENGER";
        _data.ghostUgid = 0;
        _components.reviewContent.SetActive(true);
        _components.topbarTitleLabel.text = _data.reviewTopbarTitle;
    }

    /// <summary>
    /// Also resets the personal-best row, so it and the leaderboard rows behave as one selection
    /// group.
    /// </summary>
    internal void DeselectAllGhosts()
    {
        _components.personalBestSelection.SetActive(false);
        _components.personalBestButton.SetActive(true);

        foreach (RaceChallengeSelectorGhostItem ghostItem in _components.raceChallengeSelectorGhostItems)
        {
            ghostItem.Deselect();
        }
    }

    internal void DeselectAllMaps()
    {
        _components.challengerTab.SetActive(false);
        foreach (RaceChallengeSelectorMapItem mapItem in _components.raceChallengeSelectorMapItems)
        {
            mapItem.Deselect();
        }
    }

    private void GetPersonalBestGhost(int ugid, string levelName)
    {
        // The personal-best row stays hidden until the archive load answers; the file name
        // combines ugid, level name and race mode suffix.
        _components.personalBestChallengeContainer.SetActive(false);
        SingleMonoBehaviour<SaveLoadManager>.instance.LoadRacingGhostArchive(RacingGhostArchive.GetFilename(ugid, levelName, MiniGame.ChallengeRace.instance.RaceModeSuffix),
            PersonalBestGhostResponse
            );
    }

    private void PersonalBestGhostResponse(RacingGhostArchive archive)
    {
        // UI updates go through SyncContext.RunOnUnityThread, so the load callback may arrive on
        // any thread.
        SyncContext.RunOnUnityThread(() =>
        {
            _components.personalBestChallengeContainer.SetActive(archive != null);
            // Reset before the null check so a track with no archive does not keep the previous
            // track's time.
            _data.bestRaceTime = default;
            if (archive != null)
            {
                _data.bestRaceTime = archive.RaceTime;
                _components.personalBestRaceTimeLabel.text = LeaderboardManager.scoreFormatterHHMMSS(_data.bestRaceTime);
                // Shows the current culture's month name, then the day and the year without
                // leading zeros.
                _components.personalBestRaceDateLabel.text = $"{CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(archive.Date.Month)} {archive.Date.Day}, {archive.Date.Year}";
            }
        });
    }

    public void UE_Race()
    {
        //Set Game Mode
        ScoreManager.gameMode = GameMode.raceChallenge;
        // Game mode and start mode are set before the level load is requested.
        NetworkManager.SetStartMode(StartMode.raceChallenge);

        GameStateManager.instance.LoadRaceChallengeLevelFromCommons(new LevelId(_data.mapName, _data.mapId));

        // bestRaceTime is left at its default value if the current track has no personal
        // best.
        MiniGame.ChallengeRace.instance.SetBestRaceTime(_data.bestRaceTime);
        // The race mode receives a one-element ghost list holding ghostUgid.
        MiniGame.ChallengeRace.instance.SetGhosts(new List<int>() { _data.ghostUgid });
    }

    /// <summary>
    /// Shows the track tab and hides the challenger and review panels; Push also calls this.
    /// </summary>
    public void UE_SelectTrack()
    {
        _components.topbarTitleLabel.text = _data.mapTopbarTitle;
        _components.challengerContent.SetActive(false);
        _components.challengerTabBackground.SetActive(false);
        _components.mapContent.SetActive(true);
        _components.mapTabBackground.SetActive(true);
        _components.reviewContent.SetActive(false);
    }

    public void UE_SelectChallenger()
    {
        // Title is the challenger title, then " : ", then the selected map name.
        _components.topbarTitleLabel.text = _data.challengerTopbarTitle +" : "+ _data.mapName;
        _components.challengerContent.SetActive(true);
        _components.challengerTabBackground.SetActive(true);
        _components.mapContent.SetActive(false);
        _components.mapTabBackground.SetActive(false);
        // Layout is rebuilt after the challenger content becomes active, so it sizes correctly.
        UIManager.instance.RebuildLayoutRecursive(this.transform as RectTransform);
        _components.reviewContent.SetActive(false);
    }

    public void UE_SelectPersonalBest()
    {
        DeselectAllGhosts();
        _components.personalBestSelection.SetActive(true);
        _components.personalBestButton.SetActive(false);

        _data.ghostUgid = LoginManager.ugid;
        // ProfileData.Find must return a profile for the logged-in ugid, because it is
        // dereferenced without a check.
        ProfileData profileData = ProfileData.Find(LoginManager.ugid);

        //Avatar Image
        profileData.GetAvatarImage
        (
            (profileDataSprite) =>
            {
                _components.challengerAvatarImage.sprite = profileDataSprite;
            }
        );

        //Names
        _components.challengerNameLabel.text = profileData.name;

        //Time
        _components.challengerTimeLabel.text = LeaderboardManager.scoreFormatterHHMMSS(_data.bestRaceTime);

        //No first/second emblems
        _components.challengerFirstPlace.SetActive(false);
        _components.challengerSecondPlace.SetActive(false);

        //Clear position. No points in the leaderboard.
        _components.challengerPlaceLabel.text = "";

        _components.reviewContent.SetActive(true);
        _components.topbarTitleLabel.text = _data.reviewTopbarTitle;
    }

    public void UE_Exit()
    {
        Pop();
    }
}
