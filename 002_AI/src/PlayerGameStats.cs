/*
 * Keeps long-running per-key statistics for a player. MergeFrom goes through every key and value
 * of a PlayerMatchStats and feeds each one as a sample into the Stat stored under that key,
 * creating the entry on first use. Fixed fields for best and average values sit alongside the
 * keyed map.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
class PlayerGameStats : SerializableStatsCollection<PlayerGameStats.Stat>
{
    /// <summary>
    /// Running summary of one keyed stat; it is a struct, so callers must write back a modified
    /// copy.
    /// </summary>
    [Serializable]
    internal struct Stat
    {
        public float Last;        // Most recent value
        public float Highest;     // Highest value
        public float Lowest;      // Lowest value
        public float Total;       // Sum of values
        public int Count;        // Number of samples
        public bool IsNewHighest;
        public bool IsNewLowest;

        /// <summary>
        /// Returns 0 with no samples instead of dividing by zero.
        /// </summary>
        public float Average => Count == 0 ? 0 : Total / Count;

        /// <summary>
        /// Samples 5, 3, 5 give Highest 5 and Lowest 3, with IsNewHighest false after the third
        /// sample because an equal value does not count as new.
        /// </summary>
        public void AddSample(float value)
        {
            Last = value;
            Total += value;

            // The Count check is needed because Highest and Lowest start at 0, which would block
            // the first sample from setting them.
            if (Count == 0 || value > Highest)
            {
                Highest = value;
                IsNewHighest = true;
            }
            else
            {
                IsNewHighest = false;
            }

            if (Count == 0 || value < Lowest)
            {
                Lowest = value;
                IsNewLowest = true;
            }
            else
            {
                IsNewLowest = false;
            }

            Count++;
        }
    }

    public float maxY;
    public int destruction;
    public short energyCollected;
    public byte revengeKills;
    public byte buffsCollected;
    public float timeIt;
    public int timeItBest;
    public float timeItAverage;
    public float distance;
    public int distanceBest;
    public float distanceAverage;
    public int killCountBest;
    public float KillCountAverage;
    public int deathCountBest;
    public float deathCountAverage;
    public int assistCountBest;
    public float assistCountAverage;
    public int blocksDestroyed;
    public int blocksDestroyedBest;
    public float blocksDestroyedAverage;
    public int shotsFired;
    public int shotsFiredBest;
    public float shotsFiredAverage;
    public byte[] combos = new byte[6];

    public void MergeFrom(PlayerMatchStats other)
    {
        foreach (KeyValuePair<string, float> otherStat in other)
        {
            AddSample(otherStat.Key, otherStat.Value);
        }
    }

    /// <summary>
    /// key is a format string whose {0} is replaced by arg to build the stored key.
    /// </summary>
    public void AddSample(string key, string arg, float sample)
    {
        AddSample(string.Format(key, arg), sample);
    }

    public void AddSample(string key, float sample)
    {
        // A missing key yields a default Stat with Count 0, so the first sample sets both
        // extremes.
        Stat stat = this[key];
        stat.AddSample(sample);
        // Writing back is required, since the Stat read above is a copy.
        this[key] = stat;
    }
}
