/*
 * Lists current treasure hunts, each with a key and a commons count, plus the long values next and
 * remaining.
 */
using System;

[Serializable]
[ResponseGET]
[ResponseProgression]
public class CurrentTreasureHuntsResponse
{
    public TreasureHuntsData[] hunts;
    public long next;
    public long remaining;

    [Serializable]
    public class TreasureHuntsData
    {
        public string key;
        public int commons;
    }
}
