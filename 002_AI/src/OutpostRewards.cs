/*
 * Declares reward data: a definition maps an integer id to a kind and a count, and outpost tiers
 * and named rewards refer to definitions by listing their ids in rewards arrays.
 */
using System;

[Serializable] public class RewardDefinition
{
    public int id;
    public string kind; // xp, credits, crystals, emojis, emotes, wearables, parts, gadget, tool
    public int count;
}
[Serializable] public class OutpostReward
{
    public string outpost;
    public string metric;
    public int tier;
    public int goal;
    public int[] rewards;
}

[Serializable] public class Reward
{
    public string name;
    public int[] rewards;
    public string available_at;
}

[Serializable]
[ResponseProgressionV1][ResponseGET]
public class GetOutpostRewardResponse
{
    public RewardDefinition[] definitions;
    public OutpostReward[] rewards;
}
