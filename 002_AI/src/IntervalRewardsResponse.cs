/*
 * Pairs reward definitions with named interval rewards and answers queries by name: summed counts
 * per reward kind, the time a reward becomes available, and whether that time has passed. The time
 * queries stop at the first reward with the name, while the totals add up every reward with it.
 */
using System;
using System.Collections.Generic;
using Daldatec;

[Serializable]
[ResponseProgression]
[ResponseGET]
public class IntervalRewardsResponse
{
    public RewardDefinition[] definitions;

    public Reward[] rewards;

    public Dictionary<string, int> GetCombinedRewardsByName(string name)
    {
        var ans = new Dictionary<string, int>();
        foreach (Reward reward in rewards)
        {
            if (reward.name == name)
            {
                foreach (int rewardPart in reward.rewards)
                {
                    // Each id listed in the reward is looked up in definitions and its count is
                    // added under its kind; for example ids 1 and 2, both of kind xp with counts
                    // 50 and 25, give xp = 75.
                    var def = Array.Find(definitions, d => d.id == rewardPart);
                    if (ans.ContainsKey(def.kind))
                        ans[def.kind] += def.count;
                    else
                        ans.Add(def.kind, def.count);
                }
            }
        }

        return ans;
    }

    public DateTime GetAvailableAtByName(string name)
    {
        foreach (Reward reward in rewards)
        {
            if (reward.name == name)
            {
                return DateTime.Parse(reward.available_at).ToUniversalTime();
            }
        }

        return DateTime.Now;
    }

    public TimeSpan GetTimeSpanByName(string name)
    {
        foreach (Reward reward in rewards)
        {
            if (reward.name == name)
            {
                return DateTime.Parse(reward.available_at) - DateTime.Now;
            }
        }

        return new TimeSpan(0);
    }

    public bool CheckAvailableByName(string name)
    {
        // A reward counts as available when its UTC available time is at or before the current UTC
        // time, so a difference of exactly zero ticks already counts.
        TimeSpan timeTillAvailable = GetAvailableAtByName(name) - DateTime.UtcNow;
        return timeTillAvailable.Ticks <= 0;
    }
}
