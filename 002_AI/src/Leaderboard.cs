/*
 * Reads leaderboard replies: a profile carries personal bests and current leaderboard rows, and
 * GetLocalMetricData picks the values for one outpost and metric. The current row is matched
 * against the logged-in player's ugid taken from LoginManager. A second type holds legend rows
 * keyed by metric.
 */
using Daldatec;

[ResponseProgression]
[ResponseGET]
public class LeaderboardProfileResponse
{
    public Best[] personal_best;
    public PeerInclusiveCurrent[] leaderboards;

    /// <summary>
    /// Returns all zeros when either array is null; otherwise takes the first personal best
    /// matching outpost and metric, and the first leaderboard row matching ugid, outpost and
    /// metric, leaving 0 for any part that is not found.
    /// </summary>
    internal (float personalMetricValue, float gameMetricValue, int positionInLeaderboard) GetLocalMetricData(string outpost, string metric)
    {
        if (personal_best == null || leaderboards == null)
        {
            return (0, 0, 0);
        }
        
        var personalBestValue = 0f;
        
        foreach (var bestEntry in personal_best)
        {
            if (bestEntry.outpost != outpost || bestEntry.metric != metric) 
                continue;
            
            personalBestValue = bestEntry.value;
            break;
        }

        var currentGameValue = 0f;
        var currentPosition = 0;
        
        foreach (var entry in leaderboards)
        {
            if (entry.ugid != LoginManager.ugid) continue;
            if (entry.outpost != outpost) continue;
            if (entry.metric != metric) continue;

            currentGameValue = entry.value;
            currentPosition = entry.position;

            break;
        }
        
        return (personalBestValue, currentGameValue, currentPosition);
    }
    
    public class Best
    {
        public string updated_at;
        public string outpost;
        public string metric;
        public float value;
    }

    public class PeerInclusiveCurrent
    {
        public string outpost;
        public string metric;
        public int position;
        public float value;
        public int ugid;
    }
}

[ResponseProgression]
[ResponseGET]
public class LeaderboardLegendRepsonse
{
    public Legend[] leaderboards;

    public class Legend
    {
        public string metric;
        public int position;
        public float value;
        public int ugid;
    }
}
