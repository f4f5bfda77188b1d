/*
 * Holds a player's account profile and match statistics as the server reports them, plus a nested
 * Meta record of kill, death and state counters. The two-argument constructor copies each field
 * from a server player object and parses the Meta JSON. When a previous profile is passed in, it
 * keeps the larger of each local and server counter, so counts recorded locally are never lowered
 * by the server copy. AddPoint, AddDeath and AddGizmoDeath raise Meta counters and set its dirty
 * flag, and the constructor carries that flag over from the prior profile. CombinePlayerStates
 * merges Meta's state ids into the top-level states array without adding repeats.
 */
using System;
using System.Collections.Generic;
using Daldatec;
using Newtonsoft.Json;
using UnityEngine;
using Unity.Mathematics;

[Serializable]
public class ServerPlayer
{
    /// <summary>
    /// AI and playerControlledGizmo are aliases with the same values as ai and gizmo, so AddPoint
    /// treats them exactly like those two.
    /// </summary>
    public enum KillType { player, ai, gizmo, assist, AI = ai, playerControlledGizmo = gizmo }

    public int ugid;
    public string name;
    public int credits;
    public int crystals;
    public int xp;
    public int delta;
    public int level;
    public int matches;
    public int wins;
    public int losses;
    public int draws;
    public Meta meta;
    public int renames;
    public int[] states;

    public string region;
    public string country;
    public bool? approved;
    public int invites;

    /// <summary>
    /// Each named kind raises one Meta counter. A value outside the four names changes no counter
    /// but still marks meta dirty. meta must be set first; the parameterless constructor leaves it
    /// null.
    /// </summary>
    public void AddPoint(KillType type)
    {
        switch (type)
        {
            case KillType.player:
                meta.playerKills++;
                break;
            case KillType.ai:
                meta.aiKills++;
                break;
            case KillType.gizmo:
                meta.gizmoKills++;
                break;
            case KillType.assist:
                meta.assists++;
                break;
            default:
                break;
        }

        meta.dirty = true;
    }

    public void AddDeath()
    {
        meta.deaths++;
        meta.dirty = true;
    }

    public void AddGizmoDeath()
    {
        meta.gizmoDeaths++;
        meta.dirty = true;
    }

    /// <summary>
    /// Converts the 1-based level to a 0-based index, e.g. level 1 gives 0.
    /// </summary>
    public int levelIndex => level - 1;
    public string Region => region ?? "";
    public string Country => country ?? "";
    /// <summary>
    /// True only when approved is explicitly true; a null value counts as not approved.
    /// </summary>
    public bool isApproved => approved.GetValueOrDefault();
    /// <summary>
    /// True only when approved is explicitly false, so while approved is null both isApproved and
    /// isDisapproved are false.
    /// </summary>
    public bool isDisapproved => !approved.GetValueOrDefault(true);
    /// <summary>
    /// Rank is simply the win count.
    /// </summary>
    public int rank => wins;

    public ServerPlayer()
    {
    }

    /// <summary>
    /// Builds a profile from a Daldatec.Player and keeps local stats that the server copy has not
    /// caught up with yet.
    /// </summary>
    public ServerPlayer(Daldatec.Player p, ServerPlayer priorPlayer)
    {
        // Each numeric server field is cast to int on copy.
        ugid = (int)p.Ugid;
        name = p.Name.Value.Value;
        credits = (int)p.Credits;
        crystals = (int)p.Crystals;
        xp = (int)p.Xp;
        delta = (int)p.Delta;
        level = (int)p.Level;
        matches = (int)p.Matches;
        wins = (int)p.Wins;
        losses = (int)p.Losses;
        draws = (int)p.Draws;
        // Meta.FromJson returns null for a null or empty string, so an empty Meta is used instead.
        meta = Meta.FromJson(p.Meta) ?? new Meta();

        // Only update certain game stats from the server when needed.
        if (priorPlayer != null && priorPlayer.meta != null)
        {
            // Keeps the higher count per stat, e.g. server deaths 5 and prior local deaths 7 gives
            // 7.
            meta.deaths = math.max(meta.deaths, priorPlayer.meta.deaths);
            meta.gizmoDeaths = math.max(meta.gizmoDeaths, priorPlayer.meta.gizmoDeaths);
            meta.killPoints = math.max(meta.killPoints, priorPlayer.meta.killPoints);
            meta.aiKills = math.max(meta.aiKills, priorPlayer.meta.aiKills);
            meta.playerKills = math.max(meta.playerKills, priorPlayer.meta.playerKills);
            meta.gizmoKills = math.max(meta.gizmoKills, priorPlayer.meta.gizmoKills);
            meta.assists = math.max(meta.assists, priorPlayer.meta.assists);
            // The dirty flag comes from the prior profile rather than the server, so a profile
            // that was flagged stays flagged after a refresh.
            meta.dirty = priorPlayer.meta.dirty;
        }

        renames = p.Renames.GetValueOrDefault().Value;
        // States are copied element by element through the server object's indexed accessor.
        int stateLength = p.StatesLength;
        states = new int[stateLength];
        for (int i = 0; i < stateLength; i++)
            states[i] = p.States(i);

        // Region, country and approved are only assigned when present. Otherwise they stay null,
        // and Region and Country then return an empty string.
        if (p.Region.HasValue)
            region = p.Region.Value.Value;
        if (p.Country.HasValue)
            country = p.Country.Value.Value;
        if (p.Approved.HasValue)
            approved = p.Approved.Value.Value;
        invites = p.Invites;
    }

    /// <summary>
    /// A null meta, null meta.states or null states is treated as empty. Existing states keep their
    /// order and unseen meta ids are appended in order, e.g. states [1,2] with meta.states [2,3]
    /// gives [1,2,3]. Repeats already inside states are left as they are.
    /// </summary>
    internal void CombinePlayerStates()
    {
        var metaStates = meta == null ? new int[0] : meta.states == null ? new int[0] : meta.states;
        var rootStates = states == null ? new List<int>() : new List<int>(states);

        for (int i = 0; i < metaStates.Length; i++)
        {
            if (!rootStates.Contains(metaStates[i]))
            {
                rootStates.Add(metaStates[i]);
            }
        }

        states = rootStates.ToArray();
    }
    
    [Serializable]
    public class Meta
    {
        public int[] states;
        public int killPoints;
        public int playerKills;
        public int aiKills;
        public int gizmoKills;
        public int assists;
        public int deaths;
        public int gizmoDeaths;

        /// <summary>
        /// Internal and not marked SerializeField, so Unity's JsonUtility leaves it out of ToJson.
        /// </summary>
        internal bool dirty;

        /// <summary>
        /// Player kills weigh 4, gizmo kills 2, AI kills 1, on top of stored killPoints, e.g. 10 +
        /// 2×4 + 3 + 1×2 = 23.
        /// </summary>
        public int GetKillPoints()
        {
            return killPoints + playerKills * 4 + aiKills + gizmoKills * 2;
        }

        public int GetDeathPoints()
        {
            // Deaths weigh 4 and gizmo deaths 2, e.g. 3 deaths and 2 gizmo deaths give 16.
            return deaths * 4 + gizmoDeaths * 2;
        }

        public Meta()
        {
            // Starts with an empty array so ToString and CombinePlayerStates have an array to
            // read.
            states = new int[0];
        }

        public string ToJson()
        {
            return JsonUtility.ToJson(this);
        }

        /// <summary>
        /// Lists only the state ids, each followed by a space, e.g. "states: 4 7 ".
        /// </summary>
        public string ToString()
        {
            var result = "states: ";
            for (int i = 0; i < states.Length; i++)
            {
                result += states[i] + " ";
            }
            return result;
        }

        public static Meta FromJson(string json)
        {
            return JsonUtility.FromJson<Meta>(json);
        }
    }
}
