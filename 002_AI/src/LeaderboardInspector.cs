/*
 * Shows a leaderboard panel for one outpost and metric. Show stores the profile response, outpost
 * and metric in _data, sets the header labels and hides the lower rows, and PopulateLeaderboarData
 * must be called after it. PopulateLeaderboarData fills the top-ten rows from the legend response.
 * Only when the logged-in player is not among those legends does it also fill the lower rows from
 * the stored profile response, filtered to the stored outpost and metric. Each row is a
 * LeaderboardInspectorElement that takes either a legend or a profile entry.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

internal sealed class LeaderboardInspector : MonoBehaviour
{
    [SerializeField] private Components _components;

    internal void PopulateLeaderboarData(LeaderboardLegendRepsonse leaderboardLegendRepsonse)
    {
        // A false result means the player's ugid was not found among the legends, so the lower
        // rows from the profile response are shown instead; otherwise they stay hidden as Show
        // left them.
        if(PopulateTopTen(leaderboardLegendRepsonse.leaderboards) == false)
        {
            PopulateLocalAndSurrounding();
        }
    }

    internal void Show(LeaderboardProfileResponse leaderboardProfileResponse,
                       string                     outpost,
                       string                     metric)
    {
        // Underscores become spaces and the text is upper-cased, so "north_ridge" yields the
        // header "NORTH RIDGE LEADERS". The raw outpost string is still what gets stored for
        // filtering.
        var outpostString = outpost.Replace('_', ' ');
        _components.outpostNameLabel.text = outpostString.ToUpper() + " LEADERS";
        _components.metricALabel.text = metric;
        _components.container.SetActive(true);
        _data.outpost = outpost;
        _data.metric = metric;
        _data.leaderboardProfileResponse = leaderboardProfileResponse;
        _components.breakContainer.SetActive(false);
        for(var i = 0; i < _components.localAndSurroundingInspectorElements.Length; i++)
        {
            _components.localAndSurroundingInspectorElements[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Fills each top-ten slot by index from the legend array in its given order and hides slots
    /// past its end; with ten slots and seven legends, slots 7 to 9 are hidden. Returns true when
    /// any shown legend belongs to the logged-in player.
    /// </summary>
    private bool PopulateTopTen(LeaderboardLegendRepsonse.Legend[] legends)
    {
        var isPlayerInTopTen = false;
        for(var i = 0; i < _components.topTenLeaderboardInspectorElements.Length; i++)
        {
            if(legends.Length <= i)
            {
                _components.topTenLeaderboardInspectorElements[i].gameObject.SetActive(false);
            }
            else
            {
                var legend = legends[i];
                if(legend.ugid == LoginManager.ugid)
                {
                    isPlayerInTopTen = true;
    }

                _components.topTenLeaderboardInspectorElements[i].gameObject.SetActive(true);
                _components.topTenLeaderboardInspectorElements[i].Populate(legend);
            }
        }

        return isPlayerInTopTen;
    }

    /// <summary>
    /// Matching entries are kept in response order and slot i shows list entry i, so a hidden entry
    /// leaves its slot empty rather than shifting later entries up.
    /// </summary>
    private void PopulateLocalAndSurrounding()
    {
        List<LeaderboardProfileResponse.PeerInclusiveCurrent> peerInclusiveCurrents = new List<LeaderboardProfileResponse.PeerInclusiveCurrent>();
        var hasPlayer = false;
        var showBreak = true;
        foreach(LeaderboardProfileResponse.PeerInclusiveCurrent peerInclusiveCurrent in _data.leaderboardProfileResponse.leaderboards)
        {
            if(peerInclusiveCurrent.outpost == _data.outpost && peerInclusiveCurrent.metric == _data.metric)
            {
                peerInclusiveCurrents.Add(peerInclusiveCurrent);
                if(peerInclusiveCurrent.ugid == LoginManager.ugid)
                {
                    // hasPlayer is set only when the player's own entry sits at position 12, and
                    // it is then passed as the alternate-colour flag to every shown row.
                    if(peerInclusiveCurrent.position == 12)
                    {
                        hasPlayer = true;
                    }
                    // The break separator stays visible unless the player's own matching entry has
                    // position 12 or better.
                    if(peerInclusiveCurrent.position <= 12)
                    {
                        showBreak = false;
                    }
                }
            }
        }

        _components.breakContainer.SetActive(showBreak);

        for(var i = 0; i < _components.localAndSurroundingInspectorElements.Length; i++)
        {
            // Entries with position below 11 are hidden. For matching positions 9, 10, 11, 12 and
            // 13 across five slots, slots 0 and 1 are hidden and slots 2 to 4 show 11 to 13.
            if(peerInclusiveCurrents.Count <= i || peerInclusiveCurrents[i].position < 11)
            {
                _components.localAndSurroundingInspectorElements[i].gameObject.SetActive(false);
            }
            else
            {
                _components.localAndSurroundingInspectorElements[i].gameObject.SetActive(true);
                _components.localAndSurroundingInspectorElements[i].Populate(peerInclusiveCurrents[i], hasPlayer);
            }
        }
    }

    public void UE_Close()
    {
        // Deactivates this component's own GameObject; Show only turns on the container field.
        gameObject.SetActive(false);
    }

    [System.Serializable]
    private class Components
    {
        [SerializeField] internal GameObject container;
        [SerializeField] internal LeaderboardInspectorElement[] topTenLeaderboardInspectorElements;
        [SerializeField] internal LeaderboardInspectorElement[] localAndSurroundingInspectorElements;
        [SerializeField] internal GameObject                        breakContainer;
        [SerializeField] internal TextMeshProUGUI                   outpostNameLabel;
        [SerializeField] internal TextMeshProUGUI                   metricALabel;
    }

    private class Data
    {
        internal LeaderboardProfileResponse leaderboardProfileResponse;
        internal string outpost;
        internal string metric;
    }

    /// <summary>
    /// Created at field initialisation and not serialised, so it holds only what Show last stored.
    /// </summary>
    private Data _data = new Data();
}
