/*
 * Shared damage amounts, a damage type enum, and helpers that classify player ids and colliders.
 */
using UnityEngine;

public static class Damage
{
    public enum Type
    {
        physical,
        fire,
        fuel,
        poison,
    }

    public const float killDamage = 16384f;
    public const float blockDamage = 100f;
    public const float bfgMultiplier = 1.5f;

    internal const float chargeDamage = 100f;
    internal const float bossChargeDamage = 100f;
    internal const float bossSlamDamage = 50f;

    internal const float explodingTopDamage = 50f;

    public static float GetBfgMultiplier(int playerId)
    {
        // Ids with no player or AI found get a multiplier of 1.
        var poa = PlayerOrAi.GetFromPlayerId(playerId, true);
        if (!poa) return 1;
        return poa.GetBfgDamageMultiplyer();
    }

    public static bool IsPlayer(int playerId)
    {
        return playerId >= PlayerOrAi.playerIdPlayerStart;
    }

    public static bool IsPlayerOrAi(int playerId)
    {
        // Player ids sit at or above one bound, and AI ids sit at or below the other.
        return playerId >= PlayerOrAi.playerIdPlayerStart || playerId <= PlayerOrAi.playerIdAIStart;
    }
    
    public static bool IsBouncy(this Collider cld)
    {
        // A collider with no shared material is never bouncy; one with bounciness above 0.875 is.
        return !UGen.RefEquals(cld.sharedMaterial, null) && cld.sharedMaterial.bounciness > .875f;
    }
}
