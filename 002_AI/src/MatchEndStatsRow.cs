/*
 * Fills one row of the end-of-match results table for a single player or AI. Populate writes the
 * rank, name, per-mode statistics and first award into the row's text fields, and Clear blanks
 * them. Both then call SetStatsVisibility, so the number of visible stat cells matches the current
 * game mode. The mode is read from static ScoreManager flags at the moment of each call and is
 * never stored, so the row reflects whatever mode is set when it is filled. SetColor tints the
 * row's graphics and Show fires an inspector-wired event, independently of the row's contents.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using EvviNex;

#pragma warning disable 0649

public class MatchEndStatsRow : MonoBehaviour
{
    [SerializeField] private Components _components;
    [SerializeField] private Events _events;

    //
    // Public Methods
    //
    internal void Show()
    {
        // Listeners are assigned in the inspector; this method only relays the call to them.
        _events.onShow.Invoke();
    }

    internal void Populate(PlayerOrAi playerOrAi, System.Collections.Generic.List<TrophyRecord> trophyRecords)
    {
        int rank = playerOrAi.Rank;
        _components.rankLabel.text = rank.ToString();
        _components.rankEmblem.gameObject.SetActive(true);

        // Only the race branch uses the level name, where it selects per-level stat records.
        var levelName = SingleMonoBehaviour<SaveLoadManager>.instance.GetLevelName();

        _components.playerNameLabel.text = playerOrAi.GetName();

        // The mode flags are tested in this order and only the first true one fills stats. If none
        // is set, the stat labels keep whatever text they already had.
        if (ScoreManager.isDeathMatchAny)
        {
            _components.stat0Label.text = $"{playerOrAi.killCount}";
            _components.stat1Label.text = $"{playerOrAi.deathCount}";
            _components.stat2Label.text = $"{playerOrAi.assistCount}";
            _components.stat3Label.text = $"{playerOrAi.hammerKills}";
            _components.stat4Label.text = $"{playerOrAi.stats.shotsFired}";
            _components.stat5Label.text = $"{playerOrAi.hits.Count}";
        }
        else if (ScoreManager.isRace)
        {
            // The key is a format pattern and the level name is passed alongside it, so each level
            // keeps its own record. Values print with one decimal, e.g. 12.345 shows as "12.3s".
            float fastestTime = playerOrAi.stats.GetValue("QUickMatchRace.{0}.FastestTime", levelName);
            _components.stat0Label.text = $"{fastestTime:0.0}s";

            float fastestLap = playerOrAi.stats.GetValue("QUickMatchRace.{0}.FastestLapTime", levelName);
            _components.stat1Label.text = $"{fastestLap:0.0}s";

            float topSpeed = playerOrAi.stats.GetValue("QUickMatchRace.{0}.TopSpeed", levelName);
            _components.stat2Label.text = $"{topSpeed:0.0} MPH";
        }
        else if(ScoreManager.isRampage)
        {
            _components.stat0Label.text = $"{playerOrAi.stats.blocksDestroyed}";
            _components.stat1Label.text = $"{playerOrAi.stats.shotsFired}";
            _components.stat2Label.text = $"{playerOrAi.killCount}";
        }
        else if(ScoreManager.isInfection)
        {
            // TagCount is read through the stats indexer and rounded to a whole number, e.g. 4.6
            // shows as "5". timeIt is printed with default formatting.
            _components.stat0Label.text = $"{Mathf.RoundToInt(playerOrAi.stats["TagCount"])}";
            _components.stat1Label.text = $"{playerOrAi.stats.timeIt}";
            _components.stat2Label.text = $"{playerOrAi.killCount}";
            _components.stat3Label.text = $"{playerOrAi.deaths}";
            _components.stat4Label.text = $"{playerOrAi.assistCount}";
        }

        // Only the first trophy record is shown; an empty list shows the fallback text instead.
        _components.awardsLabel.text = trophyRecords.Count > 0 ? trophyRecords[0].name : "NO AWARDS EARNED";

        SetStatsVisibility();
    }

    internal void Clear()
    {
        // Hides the emblem and blanks every text except the rank label, then reapplies mode
        // visibility.
        _components.rankEmblem.gameObject.SetActive(false);

        _components.playerNameLabel.text = "";

        _components.stat0Label.text = "";
        _components.stat1Label.text = "";
        _components.stat2Label.text = "";
        _components.stat3Label.text = "";
        _components.stat4Label.text = "";
        _components.stat5Label.text = "";

        _components.awardsLabel.text = "";

        SetStatsVisibility();
    }

    //
    // Other Methods
    //
    void SetStatsVisibility()
    {
        // show all
        _components.stat0Graphic.SetActive(true);
        // Every cell is turned on first, so a row reused after a mode with fewer stats gets its
        // hidden cells back; the branches below then hide the unused ones. Deathmatch, and any
        // mode not listed here, keeps all six cells.
        _components.stat1Graphic.SetActive(true);
        _components.stat2Graphic.SetActive(true);
        _components.stat3Graphic.SetActive(true);
        _components.stat4Graphic.SetActive(true);
        _components.stat5Graphic.SetActive(true);

        if(ScoreManager.isRace)
        {
            // hide with the exception of 0, 1 & 2
            _components.stat3Graphic.SetActive(false);
            _components.stat4Graphic.SetActive(false);
            _components.stat5Graphic.SetActive(false);
        }
        else if (ScoreManager.isRampage)
        {
            // hide with the exception of 0, 1 & 2
            _components.stat3Graphic.SetActive(false);
            _components.stat4Graphic.SetActive(false);
            _components.stat5Graphic.SetActive(false);
        }
        else if(ScoreManager.isInfection)
        {
            // hide with the exception of 0, 1, 2, 3, 4
            _components.stat5Graphic.SetActive(false);
        }
    }

    //
    // SETUP
    //

    [System.Serializable]
    class Components
    {
        [SerializeField] internal GameObject rankEmblem;
        [SerializeField] internal TextMeshProUGUI rankLabel;
        [SerializeField] internal Graphic rankGraphic;
        [SerializeField] internal TextMeshProUGUI playerNameLabel;
        [SerializeField] internal Graphic playerNameGraphic;
        /// <summary>
        /// Each stat slot is a label and graphic pair. The label holds the value, and the graphic
        /// is what SetStatsVisibility toggles and SetColor tints.
        /// </summary>
        [SerializeField] internal TextMeshProUGUI stat0Label;
        [SerializeField] internal Graphic stat0Graphic;
        [SerializeField] internal TextMeshProUGUI stat1Label;
        [SerializeField] internal Graphic stat1Graphic;
        [SerializeField] internal TextMeshProUGUI stat2Label;
        [SerializeField] internal Graphic stat2Graphic;
        [SerializeField] internal TextMeshProUGUI stat3Label;
        [SerializeField] internal Graphic stat3Graphic;
        [SerializeField] internal TextMeshProUGUI stat4Label;
        [SerializeField] internal Graphic stat4Graphic;
        [SerializeField] internal TextMeshProUGUI stat5Label;
        [SerializeField] internal Graphic stat5Graphic;
        [SerializeField] internal TextMeshProUGUI awardsLabel;
        [SerializeField] internal Graphic awardsGraphic;
    }

    [System.Serializable]
    class Events
    {
        [SerializeField] internal UnityEvent onShow;
    }

    //
    // Utility Methods
    //

    internal void SetColor(Color color)
    {
        // Applies the same colour to every Graphic in the row; the rank emblem object is not part
        // of this set.
        _components.rankGraphic.color = color;
        _components.playerNameGraphic.color = color;
        _components.stat0Graphic.color = color;
        _components.stat1Graphic.color = color;
        _components.stat2Graphic.color = color;
        _components.stat3Graphic.color = color;
        _components.stat4Graphic.color = color;
        _components.stat5Graphic.color = color;
        _components.awardsGraphic.color = color;
    }
}
