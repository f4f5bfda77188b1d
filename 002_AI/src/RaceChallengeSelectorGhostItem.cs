/*
 * Represents one row in the challenger list. Populate fills it from a leaderboard entry, fetching
 * the player's profile asynchronously. For an entry with ugid 0, it instead loads the default
 * ghost archive for the selected track and labels the row as a mystery challenger. Clicking the
 * row clears every selection in the selector and forwards this row's profile, entry and formatted
 * time. The selector later calls Deselect on it.
 */
using UnityEngine;
using UnityEngine.UI;
using Firebase.Analytics;
using MiniGame;
using UI.Systems.Social.Profile;
using DarkTonic.MasterAudio;
using TMPro;

internal sealed class RaceChallengeSelectorGhostItem : MonoBehaviour
{
    /// <summary>
    /// Matches the text that RaceChallengeSelector.SelectGhostDefault writes.
    /// </summary>
    public const string MysteryChallenger = "MYSTERY CHALLENGER";

    [SerializeField]
    private Components _components;

    private Data _data = new Data();

    [System.Serializable]
    private class Components
    {
        [SerializeField]
        internal TextMeshProUGUI positionLabel;

        [SerializeField]
        internal GameObject firstPlaceEmblem;

        [SerializeField]
        internal GameObject secondPlaceEmblem;

        [SerializeField]
        internal TextMeshProUGUI nameLabel;

        [SerializeField]
        internal TextMeshProUGUI durationLabel;

        [SerializeField]
        internal GameObject selectionContainer;

        [SerializeField]
        internal GameObject selectionButton;
    }

    /// <summary>
    /// Not serialized; profileData stays null until the profile lookup returns, and legend stays
    /// unset on the default row.
    /// </summary>
    private class Data
    {
        internal ProfileData profileData;

        internal LeaderboardLegendRepsonse.Legend legend;

        internal string timeString;

        internal bool isDefault;
    }

    internal void Populate(LeaderboardLegendRepsonse.Legend legend)
    {
        // ugid 0 marks the placeholder the selector creates for an empty leaderboard.
        if(legend.ugid == 0)
        {
            GetDefaultGhostArchive(0, RaceChallengeSelector.instance.mapName);
            _data.isDefault = true;
        }
        else
        {
            _data.legend = legend;

            _components.firstPlaceEmblem.SetActive(legend.position == 1);
            _components.secondPlaceEmblem.SetActive(legend.position == 2);
            _components.positionLabel.text = legend.position.ToString();
            // The formatted time is kept so UE_Select can pass it to the selector.
            _data.timeString = LeaderboardManager.scoreFormatterHHMMSS(legend.value);
            _components.durationLabel.text = _data.timeString;

            ProfileData.Get(legend.ugid,
                (ProfileData profileData) =>
                {
                    _data.profileData = profileData;
                    _components.nameLabel.text = profileData.name;
                }
            );
        }
    }

    private void GetDefaultGhostArchive(int ugid, string levelName)
    {
        SingleMonoBehaviour<SaveLoadManager>.instance.LoadRacingGhostArchive(RacingGhostArchive.GetFilename(ugid, levelName, MiniGame.ChallengeRace.instance.RaceModeSuffix),
            PersonalBestGhostResponse
            );
    }

    private void PersonalBestGhostResponse(RacingGhostArchive archive)
    {
        // With no default archive the row keeps whatever text the prefab had.
        if(archive == null)
            return;

        SyncContext.RunOnUnityThread(() =>
        {
            _components.nameLabel.text = MysteryChallenger;
            _components.positionLabel.text = string.Empty;
            _components.firstPlaceEmblem.SetActive(false);
            _components.secondPlaceEmblem.SetActive(false);

            _data.timeString = LeaderboardManager.scoreFormatterHHMMSS(archive.RaceTime);
            _components.durationLabel.text = _data.timeString;
        });
    }

    /// <summary>
    /// Clears selection on every row and on the personal-best entry first; a default row sends only
    /// its time string, which is null if the archive has not loaded.
    /// </summary>
    public void UE_Select()
    {
        RaceChallengeSelector.instance.DeselectAllGhosts();
        if(_data.isDefault)
            RaceChallengeSelector.instance.SelectGhostDefault(_data.timeString);
        else
            RaceChallengeSelector.instance.SelectGhost(_data.profileData, _data.legend, _data.timeString, clicked:true);
    }

    internal void Deselect()
    {
        SetSelected(false);
    }
    private void SetSelected(bool state)
    {
        _components.selectionButton.SetActive(!state);
        _components.selectionContainer.SetActive(state);
    }
}
