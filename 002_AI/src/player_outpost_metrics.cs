/*
 * Carries a player's outpost metric scores, each keyed by ugid, outpost and metric, plus an empty
 * store reply.
 */
using System;
using UnityEngine;

[Serializable]
[ResponseProgression]
[ResponseGET]
public class PlayerOutpostMetricScores
{
    public Score[] scores;
    public class Score
    {
        public int ugid;
        public string outpost;
        public string metric;
        public float value;
    }
}

[Serializable]
[ResponseProgression]
public class StorePlayerOutpostMetric
{
}
