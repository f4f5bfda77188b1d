/*
 * Fills the end-of-match stats page, either as one free-for-all list or as a winning section and a
 * losing section, with each row bound to a player and that player's trophies. Each Populate method
 * sets the team headers, then passes a row array, the players and a colour to PopulatePlayers.
 * PopulatePlayers tints the rows in alternating alpha bands, highlights the local player and
 * clears rows beyond the player count. PopulateLoser changes no visibility, so the losing header
 * shows only after PopulateWinner or Clear has turned it on. Clear restores the headers, empties
 * the FFA rows and relabels the six stat column headings for the current score mode.
 */
using Photon.Pun;
using Photon.Realtime;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

#region UE Additions
public class MatchEndStatsPage : MonoBehaviour {
    [Serializable]
    class Components {
        [SerializeField] internal Graphic winningTeamGraphic;
        [SerializeField] internal TextMeshProUGUI winningTeamLabel;
        [SerializeField] internal TextMeshProUGUI winningTeamScoreLabel;
        [Space(5)]
        [SerializeField] internal GameObject teamBreak;
        [Space(5)]
        [SerializeField] internal Graphic losingTeamGraphic;
        [SerializeField] internal TextMeshProUGUI losingTeamLabel;
        [SerializeField] internal TextMeshProUGUI losingTeamScoreLabel;

        [Space(10)]
        [SerializeField] internal GameObject stat0Graphic;
        [SerializeField] internal TextMeshProUGUI stat0Label;

        [Space(10)]
        [SerializeField] internal GameObject stat1Graphic;
        [SerializeField] internal TextMeshProUGUI stat1Label;

        [Space(10)]
        [SerializeField] internal GameObject stat2Graphic;
        [SerializeField] internal TextMeshProUGUI stat2Label;

        [Space(10)]
        [SerializeField] internal GameObject stat3Graphic;
        [SerializeField] internal TextMeshProUGUI stat3Label;

        [Space(10)]
        [SerializeField] internal GameObject stat4Graphic;
        [SerializeField] internal TextMeshProUGUI stat4Label;

        [Space(10)]
        [SerializeField] internal GameObject stat5Graphic;
        [SerializeField] internal TextMeshProUGUI stat5Label;

        [Space(10)]
        [SerializeField] internal MatchEndStatsRow[] winners;
        [SerializeField] internal MatchEndStatsRow[] losers;
        [Space(5)]
        [SerializeField] internal MatchEndStatsRow[] ffa;
    }
    [Serializable]
    class Data {
        [SerializeField] internal Color fFAColor;
        [SerializeField] internal Color localPlayerColor;
    }

    [SerializeField] Components _components;
    [SerializeField] Data _data;

    public void UE_Show() {
        // Only the FFA rows get Show here; the winner and loser rows are not called.
        foreach (var statRow in _components.ffa) {
            statRow.Show();
        }
    }

    internal void PopulateFFA(List<PlayerOrAi> players, Dictionary<int, List<TrophyRecord>> trophyMap) {
        // Team headers and the divider are hidden because an FFA result has no teams.
        _components.winningTeamGraphic.gameObject.SetActive(false);
        _components.losingTeamGraphic.gameObject.SetActive(false);
        _components.teamBreak.gameObject.SetActive(false);

        Color ffaColor = _data.fFAColor;

        PopulatePlayers(_components.ffa, players, trophyMap, ffaColor);
    }

    internal void PopulateWinner(int team, List<PlayerOrAi> players, Dictionary<int, List<TrophyRecord>> trophyMap) {
        _components.winningTeamGraphic.gameObject.SetActive(true);
        _components.losingTeamGraphic.gameObject.SetActive(true);
        _components.teamBreak.gameObject.SetActive(true);

        // team is cast to byte for every Team lookup, so a value outside 0–255 wraps.
        _components.winningTeamScoreLabel.text = Team.GetScore((byte)team).ToString();
        // The team's primary colour tints both the header and, through PopulatePlayers, that
        // team's rows.
        var teamColor = Team.GetTeamColor((byte)team).primary;
        _components.winningTeamGraphic.color = teamColor;
        _components.winningTeamLabel.text = Team.GetName((byte)team);

        PopulatePlayers(_components.winners, players, trophyMap, teamColor);
    }
    internal void PopulateLoser(int team, List<PlayerOrAi> players, Dictionary<int, List<TrophyRecord>> trophyMap) {
        // Fills the losing header the same way PopulateWinner fills the winning one, but leaves
        // its visibility as it is.
        _components.losingTeamScoreLabel.text = Team.GetScore((byte)team).ToString();
        var teamColor = Team.GetTeamColor((byte)team).primary;
        _components.losingTeamGraphic.color = teamColor;
        _components.losingTeamLabel.text = Team.GetName((byte)team);

        PopulatePlayers(_components.losers, players, trophyMap, teamColor);
    }

    private void PopulatePlayers(MatchEndStatsRow[] matchEndStatsRows, List<PlayerOrAi> players, Dictionary<int, List<TrophyRecord>> trophyMap, Color color) {
        // Loops over rows, not players: with 5 rows and 3 players, rows 0–2 are filled and rows
        // 3–4 cleared, and players beyond the row count are not shown.
        for (int i = 0; i < matchEndStatsRows.Length; i++) {
            bool even = i % 2 == 0;
            // Color is a struct passed by value, so setting alpha here leaves the caller's colour
            // alone; even rows get 0.6 and odd rows 0.75, e.g. row 0 at 0.6 and row 1 at 0.75.
            color.a = even ? .6f : .75f;
            matchEndStatsRows[i].SetColor(color);

            if (i < players.Count) {
                var player = players[i];

                // The local player's row replaces the band tint, alpha included, with
                // localPlayerColor.
                if (player == PlayerCharacter.localInstance) {
                    matchEndStatsRows[i].SetColor(_data.localPlayerColor);
                }

                // A player with no entry in trophyMap gets an empty list rather than null.
                List<TrophyRecord> trophyRecords = new List<TrophyRecord>();
                if (trophyMap.ContainsKey(player.playerId)) {
                    trophyRecords = trophyMap[player.playerId];
                }

                matchEndStatsRows[i].Populate(player, trophyRecords);
            }
            else {
                matchEndStatsRows[i].Clear();
            }
        }
        // Rebuilds the layout of this page's hierarchy once every row has changed.
        UIManager.instance.RebuildLayoutRecursive((RectTransform)transform);
    }

    public void Clear() {
        // Turns back on the team headers and divider that PopulateFFA hides.
        _components.winningTeamGraphic.gameObject.SetActive(true);
        _components.losingTeamGraphic.gameObject.SetActive(true);
        _components.teamBreak.gameObject.SetActive(true);

        for (int i = 0; i < _components.ffa.Length; i++) {
            _components.ffa[i].Clear();
        }

        SetStats();
    }

    /// <summary>
    /// All six headings are enabled first, so each mode only hides the ones it does not use: three
    /// in race and rampage, one in infection. In any other mode all six stay visible and keep their
    /// previous labels.
    /// </summary>
    private void SetStats() {
        _components.stat0Graphic.SetActive(true);
        _components.stat1Graphic.SetActive(true);
        _components.stat2Graphic.SetActive(true);
        _components.stat3Graphic.SetActive(true);
        _components.stat4Graphic.SetActive(true);
        _components.stat5Graphic.SetActive(true);

        if (ScoreManager.isDeathMatchAny) {
            _components.stat0Label.text = "Kills";
            _components.stat1Label.text = "Deaths";
            _components.stat2Label.text = "Assists";
            _components.stat3Label.text = "Melee Kills";
            _components.stat4Label.text = "Shots Fired";
            _components.stat5Label.text = "Hits";
        }
        else if (ScoreManager.isRace) {
            _components.stat0Label.text = "Race Time";
            _components.stat1Label.text = "Best Lap";
            _components.stat2Label.text = "Top Speed";

            _components.stat3Graphic.SetActive(false);
            _components.stat4Graphic.SetActive(false);
            _components.stat5Graphic.SetActive(false);
        }
        else if (ScoreManager.isRampage) {

            _components.stat0Label.text = "Blocks Destroyed";
            _components.stat1Label.text = "Shots Fired";
            _components.stat2Label.text = "Kills";


            _components.stat3Graphic.SetActive(false);
            _components.stat4Graphic.SetActive(false);
            _components.stat5Graphic.SetActive(false);
        }
        else if (ScoreManager.isInfection) {
            _components.stat0Label.text = "Infections";
            _components.stat1Label.text = "Time Not Infected";
            _components.stat2Label.text = "Kills";
            _components.stat3Label.text = "Deaths";
            _components.stat4Label.text = "Assists";

            _components.stat5Graphic.SetActive(false);
        }
    }
}
#endregion
