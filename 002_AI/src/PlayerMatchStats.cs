/*
 * Holds one match's results as string-keyed float values, plus fixed fields;
 * PlayerGameStats.MergeFrom enumerates those keyed values to add each one as a sample.
 */
using System;
using UnityEngine;

[Serializable]
class PlayerMatchStats : SerializableStatsCollection<float>
{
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
    public int blocksDestroyed;
    public int blocksDestroyedBest;
    public float blocksDestroyedAverage;
    public int shotsFired;
    public int shotsFiredBest;
    public float shotsFiredAverage;
    public byte[] combos = new byte[6];
}
