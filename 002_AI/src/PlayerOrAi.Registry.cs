using System.Collections.Generic;
using UnityEngine;

public abstract partial class PlayerOrAi
{
    /// <summary>Characters (players, baddies, turrets) registered as spawned and alive.</summary>
    internal static readonly List<PlayerOrAi> allAlivePlayers = new List<PlayerOrAi>();

    /// <summary>RPC method names, for photonView.RPC calls made from outside (e.g. PlayerCharacter.Fn.X).</summary>
    internal static class Fn
    {
        internal const string RpcAINextWaveMessage = nameof(PlayerOrAi.RpcAINextWaveMessage);
        internal const string RpcMakeFloatingText = nameof(PlayerOrAi.RpcMakeFloatingText);
        internal const string RpcTeamPointsChanged = nameof(PlayerOrAi.RpcTeamPointsChanged);
        internal const string RpcSyncPlayerGameStats = nameof(PlayerCharacter.RpcSyncPlayerGameStats);
    }

    /// <summary>The player whose client should own this networked character: the nearest living one.</summary>
    internal PlayerCharacter GetIdealOwner()
    {
        var pos = tr != null ? tr.position : transform.position;
        PlayerCharacter best = PlayerCharacter.localInstance;
        float bestDistance = float.MaxValue;
        foreach (var pc in PlayerCharacter.allPlayers)
        {
            if (pc == null || pc.isDead) continue;
            float d = (pc.transform.position - pos).sqrMagnitude;
            if (d < bestDistance) { bestDistance = d; best = pc; }
        }
        return best;
    }
}
