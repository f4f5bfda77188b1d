/*
 * Team assignment and team queries for matches: id constants and limits, whether the current mode
 * counts as free-for-all, per-team lists and scores drawn from the global player and AI lists and
 * ScoreManager.teamPoints, spawn marker positions cached from marker voxels, friendly-fire checks
 * by attacker id, and team choice written to Photon player properties. isFreeForAll feeds many
 * queries: when it is true, list grouping puts everyone on team 0 and IsSameTeam returns false.
 * Marker positions are rebuilt lazily whenever teamMarkersDirty is set. A joining player goes
 * through ChooseTeamForPlayer, which in a two-marker match lobby reassigns every player, by party
 * first and by skill otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Mathematics;
using UnityEngine;
using PhotonPlayer = Photon.Realtime.Player;

public static class Team
{
    /// <summary>
    /// Size of the per-team arrays built here; team ids must stay below it, as
    /// GetTeamsAsPlayerCharacters and GetTeamLists index their arrays by team.
    /// </summary>
    public const byte maxTeams = 4;
    public const int matchTeamCount = 2;
    public const int matchMaxPlayersPerTeam = 4;
    public const int matchMaxTotalPlayers = 8;
    /// <summary>
    /// Returned by GetTeamFromId when no player or AI matches the id.
    /// </summary>
    public const byte teamIDInvalid = 255;
    internal const byte freeForAllTeam = 0;
    /// <summary>Backyard Brawl players share this team; its baddies spawn on team 1.</summary>
    internal const byte arena = 2;
    /// <summary>
    /// The two sides used by party and skill balancing, where the opposite side of side s is s ^ 1.
    /// </summary>
    private const int TeamCount = 2;

    public static Action teamChanged;
    /// <summary>
    /// When set, the next GetMarkers or GetMarkerVoxels call rebuilds markers from markerVoxels.
    /// </summary>
    public static bool teamMarkersDirty;

    public static string lastTeamPath = Application.persistentDataPath + "/lastTeam";
    /// <summary>
    /// GetName only ever indexes entries 0 and 1 of this array.
    /// </summary>
    private static string[] teamNames = new string[] { "Blue", "Orange", "Purple", "Green", "Blue", "Magenta" };
    /// <summary>
    /// Cached spawn positions: one per marker voxel in normal modes, exactly two in rampage and
    /// time-trial or AI modes.
    /// </summary>
    private static Vector3[] markers = new Vector3[0];
    internal static TeamMarkerVoxel[] markerVoxels = Array.Empty<TeamMarkerVoxel>();
    /// <summary>
    /// Four rows of two packed 32-bit values.
    /// </summary>
    public static uint[,] auraColors = new uint[,]
    {
        { 3470786559u, 668139519u },
        { 4294106111u, 4289865727u },
        { 3892168191u, 2379620351u },
        { 4071811583u, 2552072191u }
    };

    /// <summary>
    /// Keeps a Photon player and its skill together so sorting and swapping move them as one entry.
    /// </summary>
    private struct PlayerWithSkill
    {
        public PhotonPlayer player;
        public float skill;
    }

    public static void TeamChanged()
    {
        teamChanged?.Invoke();
    }

    /// <summary>
    /// Compares against team ^ 1, the other member of the pair (0 against 1, 2 against 3); a tie is
    /// not winning.
    /// </summary>
    internal static bool isWinning(byte team)
    {
        return ScoreManager.teamPoints[team] > ScoreManager.teamPoints[team ^ 1];
    }

    /// <summary>
    /// Pre-lobby outside a PvP outpost is always free-for-all; otherwise it is free-for-all when
    /// there is at most one marker or the mode is tag, keep-away or infection, unless rampage or
    /// time-trial or AI is active. For example, tag with two markers gives true, while rampage with
    /// one marker gives false.
    /// </summary>
    public static bool isFreeForAll
    {
        get
        {
            if (NetworkManager.isPreLobby && !GameStateManager.IsPvPOutpost)
            {
                return true;
            }
            bool sharedArena = markers.Length <= 1
                || ScoreManager.gameMode == GameMode.tag
                || ScoreManager.gameMode == GameMode.keepAway
                || ScoreManager.gameMode == GameMode.infection;
            return sharedArena && !ScoreManager.isRampage && !ScoreManager.isTimeTrialOrAi;
        }
    }

    /// <summary>
    /// Names are relative to the viewer: the local player's team is mapped to index 0 ("Blue") and
    /// every other team to index 1 ("Orange"), so a local player instance must exist.
    /// </summary>
    public static string GetName(byte team)
    {
        team = team == PlayerCharacter.localInstance.team ? (byte)0 : (byte)1;
        if (team < teamNames.Length)
        {
            return teamNames[team];
        }
        return "Team";
    }

    /// <summary>
    /// Team colors are used only in the destruction state, outside free-for-all and outside a PvP
    /// outpost.
    /// </summary>
    public static bool WantTeamColors()
    {
        if (!GameStateManager.isStateDestruction)
        {
            return false;
        }
        if (isFreeForAll)
        {
            return false;
        }
        if (GameStateManager.IsPvPOutpost)
        {
            return false;
        }
        return true;
    }

    public static void SetTeamColorAll()
    {
        if (WantTeamColors())
        {
            foreach (PlayerOrAi player in PlayerOrAi.all)
            {
                player.SetTeamColor();
            }
        }
    }

    /// <summary>
    /// Even ids are on the left: 0 and 2 left, 1 and 3 right.
    /// </summary>
    public static bool IsOnLeft(byte team)
    {
        return (team & 1) == 0;
    }

    /// <summary>
    /// Reads the cached markers array directly, without the dirty check done by GetMarkers.
    /// </summary>
    public static int Count
    {
        get
        {
            if (!isFreeForAll)
            {
                return markers.Length;
            }
            return 1;
        }
    }

    /// <summary>
    /// Color ids are relative to the viewer: 0 for the local team, or when there is no local
    /// player, and 1 for every other team.
    /// </summary>
    public static byte GetTeamColorId(byte team)
    {
        if (!PlayerCharacter.localInstance || team == PlayerCharacter.localInstance.team)
        {
            return 0;
        }
        return 1;
    }

    public static TeamColor GetTeamColor(byte team)
    {
        return ColorManager.GetTeamColor(GetTeamColorId(team));
    }

    public static List<PlayerOrAi> GetPlayersOnTeam(byte team)
    {
        List<PlayerOrAi> result = new List<PlayerOrAi>();
        // The order of PlayerOrAi.all is kept in the result.
        for (int count = PlayerOrAi.all.Count, i = 0; i < count; i++)
        {
            PlayerOrAi player = PlayerOrAi.all[i];
            if (player.team == team)
            {
                result.Add(player);
            }
        }
        return result;
    }

    public static List<PlayerCharacter> GetPlayerCharactersOnTeam(byte team)
    {
        List<PlayerCharacter> result = new List<PlayerCharacter>();
        for (int count = PlayerCharacter.allPlayers.Count, i = 0; i < count; i++)
        {
            PlayerCharacter player = PlayerCharacter.allPlayers[i];
            if (player.team == team)
            {
                result.Add(player);
            }
        }
        return result;
    }

    /// <summary>
    /// Always returns maxTeams lists, some of which may be empty; in free-for-all every player goes
    /// into list 0.
    /// </summary>
    public static List<PlayerCharacter>[] GetTeamsAsPlayerCharacters()
    {
        List<PlayerCharacter>[] teams = new List<PlayerCharacter>[maxTeams];
        for (int i = 0; i < maxTeams; i++)
        {
            teams[i] = new List<PlayerCharacter>();
        }
        int count = PlayerCharacter.allPlayers.Count;
        for (int i = 0; i < count; i++)
        {
            PlayerCharacter player = PlayerCharacter.allPlayers[i];
            byte team = isFreeForAll ? (byte)0 : player.team;
            teams[team].Add(player);
        }
        return teams;
    }

    /// <summary>
    /// Same grouping as GetTeamsAsPlayerCharacters, but over players and AIs together.
    /// </summary>
    public static List<PlayerOrAi>[] GetTeamLists()
    {
        List<List<PlayerOrAi>> teams = new List<List<PlayerOrAi>>();
        for (int i = 0; i < maxTeams; i++)
        {
            teams.Add(new List<PlayerOrAi>());
        }
        int count = PlayerOrAi.all.Count;
        for (int i = 0; i < count; i++)
        {
            PlayerOrAi player = PlayerOrAi.all[i];
            byte team = isFreeForAll ? (byte)0 : player.team;
            teams[team].Add(player);
        }
        return teams.ToArray();
    }

    /// <summary>
    /// The index is the number of same-team entries that come before me in PlayerOrAi.all; for
    /// example, with [A team 0, B team 1, C team 0], C gets 1. An invalid team gives 0, and if me
    /// is not in the list the result is the team's full count.
    /// </summary>
    public static int GetIdInTeam(this PlayerOrAi me)
    {
        int idInTeam = 0;
        byte team = me.team;
        if (team >= maxTeams)
        {
            return idInTeam;
        }
        for (int count = PlayerOrAi.all.Count, i = 0; i < count; i++)
        {
            PlayerOrAi player = PlayerOrAi.all[i];
            if (player == me)
            {
                return idInTeam;
            }
            if (player.team == team)
            {
                idInTeam++;
            }
        }
        return idInTeam;
    }

    public static List<PlayerCharacter> GetTeamByID(byte teamID)
    {
        List<PlayerCharacter> result = new List<PlayerCharacter>();
        foreach (PlayerCharacter player in PlayerCharacter.allPlayers)
        {
            if (player.team == teamID)
            {
                result.Add(player);
            }
        }
        return result;
    }

    public static int GetKillsForDeathMatch(byte team)
    {
        return ScoreManager.teamPoints[team];
    }

    public static int GetEnergyCollected(byte team)
    {
        int energy = 0;
        foreach (PlayerCharacter player in PlayerCharacter.allPlayers)
        {
            if (player.team == team)
            {
                energy += player.stats.energyCollected;
            }
        }
        return energy;
    }

    public static int GetScore(byte team)
    {
        return ScoreManager.teamPoints[team];
    }

    /// <summary>
    /// Removes the kill counts of the team's players from the team points; for example, 50 points
    /// with kills of 3 and 2 gives 45.
    /// </summary>
    public static int GetBlocksDestroyedRampage(byte team)
    {
        int blocks = ScoreManager.teamPoints[team];
        foreach (PlayerCharacter player in PlayerCharacter.allPlayers)
        {
            if (player.team == team)
            {
                blocks -= player.killCount;
            }
        }
        return blocks;
    }

    public static u.Scores GetKillsForDeathMatch()
    {
        return ScoreManager.teamPoints;
    }

    public static bool IsActive(byte team)
    {
        return PlayerCharacter.allPlayers.Exists(player => player.team == team);
    }

    public static bool IsActiveAndAlive(byte team)
    {
        // A team counts as alive when at least one of its player characters has livesLeft above 0.
        return PlayerCharacter.allPlayers.Exists(player => player.team == team && player.livesLeft > 0);
    }

    public static Vector3[] GetMarkers()
    {
        if (teamMarkersDirty)
        {
            UpdateMarkers();
        }
        return markers;
    }

    public static TeamMarkerVoxel[] GetMarkerVoxels()
    {
        if (teamMarkersDirty)
        {
            UpdateMarkers();
        }
        return markerVoxels;
    }

    /// <summary>
    /// Goes through GetMarkerVoxels, so dirty markers are rebuilt first; the truthiness check skips
    /// voxels Unity has destroyed.
    /// </summary>
    public static void HideMarkers()
    {
        foreach (TeamMarkerVoxel marker in GetMarkerVoxels())
        {
            TeamMarkerVoxel voxel = marker.GetComponent<TeamMarkerVoxel>();
            if (voxel)
            {
                voxel.Hide();
            }
        }
    }

    /// <summary>
    /// Decides from the voxel count alone, ignoring game mode.
    /// </summary>
    public static bool IsLobbyFreeForAll()
    {
        return GetMarkerVoxels().Length <= 1;
    }

    /// <summary>
    /// The flag is cleared first. Rampage and time-trial or AI modes always get two positions: one
    /// voxel is used for both, no voxels use the built-in spawn point twice, and beyond two only
    /// the first two are used. Every other mode gets one position per voxel.
    /// </summary>
    private static void UpdateMarkers()
    {
        teamMarkersDirty = false;
        if (ScoreManager.isRampage || ScoreManager.isTimeTrialOrAi)
        {
            markers = new Vector3[2];
            if (markerVoxels.Length == 1)
            {
                markers[0] = markers[1] = markerVoxels[0].transform.position;
                return;
            }
            if (markerVoxels.Length == 0)
            {
                markers[0] = GameStateManager.GetBuiltInSpawnPoint();
                markers[1] = GameStateManager.GetBuiltInSpawnPoint();
                return;
            }
            markers[0] = markerVoxels[0].transform.position;
            markers[1] = markerVoxels[1].transform.position;
            return;
        }
        markers = new Vector3[markerVoxels.Length];
        for (int i = 0; i < markers.Length; i++)
        {
            markers[i] = markerVoxels[i].transform.position;
        }
    }

    /// <summary>
    /// The voxel's index in the array is its team id, so the i-th voxel belongs to team i; the
    /// post-increment hands out 0, 1, 2 in turn.
    /// </summary>
    public static GameObject[] GetMarkersForActiveAndAlive()
    {
        TeamMarkerVoxel[] voxels = GetMarkerVoxels();
        List<GameObject> result = new List<GameObject>();
        byte team = 0;
        foreach (TeamMarkerVoxel marker in voxels)
        {
            byte markerTeam = team++;
            if (IsActiveAndAlive(markerTeam))
            {
                result.Add(marker.gameObject);
            }
        }
        return result.ToArray();
    }

    public static GameObject[] GetPlayerMarkers()
    {
        TeamMarkerVoxel[] voxels = GetMarkerVoxels();
        List<GameObject> result = new List<GameObject>();
        byte team = 0;
        foreach (TeamMarkerVoxel marker in voxels)
        {
            byte markerTeam = team++;
            if (PlayerCharacter.allPlayers.Exists(player => player.team == markerTeam))
            {
                result.Add(marker.gameObject);
            }
        }
        return result.ToArray();
    }

    /// <summary>
    /// A marker counts as a baddie marker when no player character is on its team; AIs are not
    /// checked.
    /// </summary>
    public static GameObject[] GetBaddieMarkers()
    {
        TeamMarkerVoxel[] voxels = GetMarkerVoxels();
        List<GameObject> result = new List<GameObject>();
        byte team = 0;
        foreach (TeamMarkerVoxel marker in voxels)
        {
            byte markerTeam = team++;
            if (!PlayerCharacter.allPlayers.Exists(player => player.team == markerTeam))
            {
                result.Add(marker.gameObject);
            }
        }
        return result.ToArray();
    }

    public static byte GetTeamFromId(int id)
    {
        PlayerOrAi player = PlayerOrAi.GetFromPlayerId(id, false);
        if (player)
        {
            return player.team;
        }
        return teamIDInvalid;
    }

    /// <summary>
    /// Always false in free-for-all, even for equal ids.
    /// </summary>
    internal static bool IsSameTeam(byte team1, byte team2)
    {
        return !isFreeForAll && team1 == team2;
    }

    /// <summary>
    /// Ids from -1 to -99 are never friendly fire, and nothing is in free-for-all. Ids of 0 or more
    /// are matched against Photon owner actor numbers, and ids of 0 or less against both AI lists,
    /// so 0 checks both. An id that matches nothing counts as friendly fire, returning true; for
    /// example, -5 returns false at once, while -150 is looked up among the AIs.
    /// </summary>
    public static bool IsPhotonPlayerIdFriendlyFire(byte team, int attackerId)
    {
        if (attackerId < 0 && attackerId > -100 || isFreeForAll)
        {
            return false;
        }
        if (attackerId >= 0)
        {
            for (int i = 0; i < PlayerCharacter.allPlayers.Count; i++)
            {
                PlayerCharacter player = PlayerCharacter.allPlayers[i];
                if (player.photonView.OwnerActorNr == attackerId)
                {
                    return team == player.team;
                }
            }
        }
        if (attackerId <= 0)
        {
            for (int i = 0; i < AiWander.allAis.Count; i++)
            {
                AiWander ai = AiWander.allAis[i];
                if (ai.id == attackerId)
                {
                    return ai.team == team;
                }
            }
            for (int i = 0; i < AI.Core.AIManager.allAis.Count; i++)
            {
                AI.AgentController agent = AI.Core.AIManager.allAis[i];
                if (agent.id == attackerId)
                {
                    return agent.team == team;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Hitting oneself counts as friendly fire before any team or free-for-all check.
    /// </summary>
    public static bool IsPhotonPlayerIdFriendlyFire(PlayerOrAi pc, int attackerId)
    {
        if (pc.playerId == attackerId)
        {
            return true;
        }
        return IsPhotonPlayerIdFriendlyFire(pc.team, attackerId);
    }

    /// <summary>
    /// A gizmo without a controller never counts as friendly fire.
    /// </summary>
    public static bool IsPhotonPlayerIdFriendlyFire(u.Gizmo g, int attackerId)
    {
        return g.controller && IsPhotonPlayerIdFriendlyFire(g.controller, attackerId);
    }

    /// <summary>
    /// Uses the AIManager list when it has any agents and falls back to AiWander only when it is
    /// empty; baddieGun types are left out in both cases.
    /// </summary>
    public static List<PlayerOrAi> GetAisOnTeam(byte team)
    {
        List<PlayerOrAi> result = new List<PlayerOrAi>();
        if (AI.Core.AIManager.allAis.Count > 0)
        {
            foreach (AI.AgentController agent in AI.Core.AIManager.allAis)
            {
                if (agent.team == team && agent.baseStats.aiType != AI.Core.AIType.baddieGun)
                {
                    result.Add(agent);
                }
            }
        }
        else if (AiWander.allAis.Count > 0)
        {
            foreach (AiWander ai in AiWander.allAis)
            {
                if (ai.team == team && ai.type != AiWander.Type.baddieGun)
                {
                    result.Add(ai);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Counts only teams below maxTeams and logs any other team; with no players the result is 0.
    /// </summary>
    public static int GetMaxPlayersPerTeam()
    {
        int[] counts = new int[maxTeams];
        foreach (PlayerCharacter player in PlayerCharacter.allPlayers)
        {
            byte team = player.team;
            if (team < maxTeams)
            {
                counts[team]++;
            }
            else
            {
                Debug.LogError("Invalid Team " + team);
            }
        }
        return counts.Max(count => count);
    }

    public static void ChooseTeamForAllPlayers()
    {
        if (!ChooseTeamForAllPlayersByParty())
        {
            ChooseTeamForAllPlayersBySkill();
        }
    }

    /// <summary>
    /// Players without a UGID or party id become groups of one, and the rest are grouped by party
    /// id. Party balancing is skipped (false) when there are no parties, when each player is in a
    /// distinct party, or when the largest group has one player. Groups then go largest first to
    /// team 0 unless team 0 is already larger; for groups of sizes 3, 2, 1 and 1 the sizes run 3/0,
    /// 3/2, 3/3 and end at 4/3.
    /// </summary>
    private static bool ChooseTeamForAllPlayersByParty()
    {
        IList<PhotonPlayer> roomPlayers = NetworkManager.roomPlayers;
        Dictionary<int, PhotonPlayer> playersById = new Dictionary<int, PhotonPlayer>();
        Dictionary<long, List<PhotonPlayer>> parties = new Dictionary<long, List<PhotonPlayer>>();
        List<List<PhotonPlayer>> groups = new List<List<PhotonPlayer>>();
        for (int i = 0; i < roomPlayers.Count; i++)
        {
            PhotonPlayer player = roomPlayers[i];
            int ugid = PhotonProps.GetUGID(player);
            long partyId = PhotonProps.GetPartyId(player);
            if (ugid == 0 || partyId == 0L)
            {
                groups.Add(new List<PhotonPlayer> { player });
            }
            else
            {
                playersById[ugid] = player;
                List<PhotonPlayer> party;
                if (!parties.TryGetValue(partyId, out party))
                {
                    party = new List<PhotonPlayer>();
                    parties[partyId] = party;
                }
                party.Add(playersById[ugid]);
            }
        }
        if (parties.Count == 0 || parties.Count == roomPlayers.Count)
        {
            return false;
        }
        groups.AddRange(parties.Values);
        groups.Sort((first, second) => second.Count.CompareTo(first.Count));
        if (groups[0].Count == 1)
        {
            return false;
        }
        int[] teamSizes = new int[TeamCount];
        foreach (List<PhotonPlayer> group in groups)
        {
            byte team = 0;
            if (teamSizes[0] > teamSizes[1])
            {
                team = 1;
            }
            teamSizes[team] += group.Count;
            foreach (PhotonPlayer player in group)
            {
                PhotonProps.SetTeam(player, team);
            }
        }
        return true;
    }

    /// <summary>
    /// Players are sorted strongest first and each goes to the smaller team; on equal counts, a
    /// positive imbalance, meaning team 0 is stronger, sends them to team 1. imbalance holds the
    /// team 0 skill minus the team 1 skill, plus a small random start that breaks the first tie.
    /// </summary>
    private static void ChooseTeamForAllPlayersBySkill()
    {
        List<PlayerWithSkill>[] teams = new List<PlayerWithSkill>[] { new List<PlayerWithSkill>(), new List<PlayerWithSkill>() };
        List<PlayerWithSkill> players = new List<PlayerWithSkill>();
        foreach (PhotonPlayer player in NetworkManager.roomPlayers)
        {
            players.Add(new PlayerWithSkill { player = player, skill = PhotonProps.GetSkill(player) });
        }
        players.Sort((first, second) => second.skill.CompareTo(first.skill));
        float imbalance = UnityEngine.Random.Range(-0.0625f, 0.0625f);
        foreach (PlayerWithSkill player in players)
        {
            int team;
            if (teams[0].Count > teams[1].Count)
            {
                team = 1;
            }
            else if (teams[0].Count < teams[1].Count)
            {
                team = 0;
            }
            else
            {
                team = imbalance > 0f ? 1 : 0;
            }
            teams[team].Add(player);
            imbalance += team == 0 ? player.skill : -player.skill;
        }
        // With uneven team sizes, imbalance is lowered by 0.25 when team 0 has the extra player
        // and raised by 0.25 when team 1 does, before the swap pass.
        if (teams[0].Count > teams[1].Count)
        {
            imbalance -= 0.25f;
        }
        else if (teams[0].Count < teams[1].Count)
        {
            imbalance += 0.25f;
        }
        // Swap pass: swapping own skill x with other skill y changes the imbalance, from the own
        // side's view, by 2y - 2x. The best partner is taken only if it brings the value closer to
        // zero; for example, at 0.6 with x = 0.7 and y = 0.3 the result is 0.6 - 1.4 + 0.6 = -0.2,
        // and since 0.2 < 0.6 they swap. Team sizes never change.
        for (int side = 0; side < TeamCount; side++)
        {
            List<PlayerWithSkill> own = teams[side];
            List<PlayerWithSkill> other = teams[side ^ 1];
            int ownCount = own.Count;
            int otherCount = other.Count;
            for (int i = 0; i < ownCount; i++)
            {
                PlayerWithSkill candidate = own[i];
                float skill = candidate.skill;
                float best = side == 0 ? imbalance : -imbalance;
                float withoutCandidate = best - skill * 2f;
                best = math.abs(best);
                int swapIndex = -1;
                for (int j = 0; j < otherCount; j++)
                {
                    float swapped = math.abs(withoutCandidate + other[j].skill * 2f);
                    if (swapped < best)
                    {
                        best = swapped;
                        swapIndex = j;
                    }
                }
                if (swapIndex != -1)
                {
                    float delta = (skill - other[swapIndex].skill) * 2f;
                    own[i] = other[swapIndex];
                    other[swapIndex] = candidate;
                    imbalance -= side == 0 ? delta : -delta;
                }
            }
        }
        for (int side = 0; side < TeamCount; side++)
        {
            foreach (PlayerWithSkill player in teams[side])
            {
                PhotonProps.SetTeam(player.player, (byte)side);
            }
        }
    }

    /// <summary>
    /// In the pre-lobby, or with no markers, the team is 0. In AI or time-trial modes the player
    /// copies the team of the first other room player, or 0 if there is none.
    /// </summary>
    public static void ChooseTeamForPlayer(PhotonPlayer player)
    {
        Vector3[] teamMarkers = GetMarkers();
        byte team = 0;
        if (NetworkManager.isPreLobby)
        {
            team = 0;
        }
        else if (teamMarkers.Length != 0)
        {
            if (ScoreManager.isAiDeathMatchOrTimeTrial || ScoreManager.isCaptureTheFlagAiOrTutorial || NetworkManager.isTimeTrialAi)
            {
                foreach (PhotonPlayer other in NetworkManager.roomPlayers)
                {
                    if (other != player)
                    {
                        team = PhotonProps.GetTeam(other, 0);
                        break;
                    }
                }
            }
            else if (teamMarkers.Length == 2 && NetworkManager.isMatch && GameStateManager.isStateLobby)
            {
                ChooseTeamForAllPlayers();
                return;
            }
            else
            {
                // Picks the team with the fewest other players; ties go to the lower skill total,
                // and the random start of up to 0.25 makes equal totals break unpredictably. For
                // example, counts 2 and 2 with totals 1.3 and 1.1 give team 1. Teams at or above
                // the marker count are not counted.
                int[] playerCounts = new int[teamMarkers.Length];
                float[] skillTotals = new float[teamMarkers.Length];
                for (int i = 0; i < teamMarkers.Length; i++)
                {
                    skillTotals[i] = UnityEngine.Random.Range(0f, 0.25f);
                }
                foreach (PhotonPlayer other in NetworkManager.roomPlayers)
                {
                    if (other != player)
                    {
                        byte otherTeam = PhotonProps.GetTeam(other, 0);
                        if (otherTeam < teamMarkers.Length)
                        {
                            playerCounts[otherTeam]++;
                            skillTotals[otherTeam] += PhotonProps.GetSkill(other);
                        }
                    }
                }
                int fewest = int.MaxValue;
                for (int i = 0; i < playerCounts.Length; i++)
                {
                    int count = playerCounts[i];
                    if (count <= fewest)
                    {
                        if (count == fewest)
                        {
                            if (skillTotals[i] <= skillTotals[team])
                            {
                                team = (byte)i;
                            }
                        }
                        else
                        {
                            fewest = count;
                            team = (byte)i;
                        }
                    }
                }
            }
        }
        // The match-lobby branch returns before this line, as ChooseTeamForAllPlayers has already
        // set this player's team.
        PhotonProps.SetTeam(player, team);
    }
}
