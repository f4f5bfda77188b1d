/*
 * Maps the player's level to one of three PvP outpost types, and to tier numbers 0 to 2. The level
 * caps are read once from remote config and shifted by the player's A/B testing group. Until
 * remote config is initialized, the built-in caps 5, 10 and 15 apply. A few enum helpers classify
 * outpost types.
 */
using u;
using UnityEngine;

public static class BackyardBrawlUtils
{
    /// <summary>
    /// Inclusive upper player levels per tier, overwritten once from remote config; levels above
    /// Tier1Max fall through to PVP_2.
    /// </summary>
    private static int Tier0Max = 5;
    private static int Tier1Max = 10;
    private static int Tier2Max = 15;
    private static bool initialized = false;

    public static OvermapOutpostType GetBackyardBrawlOutpostType(this PlayerCharacter player)
    {
        // Runs once, and only after remote config is ready. For example, in GroupC with the config
        // returning 4, Tier0Max becomes 4 + 3 = 7. A negative config value keeps the current cap.
        if (!initialized && BellaRenFirebase.remoteConfigInitialized)
        {
            var addToLevelNeededToTier = 0;
            switch (LoginManager.ABTestingGroup)
            {
                case ABTestingGroup.Group30or60min:
                case ABTestingGroup.Group60min:
                    addToLevelNeededToTier = 1;
                    break;
                case ABTestingGroup.GroupC:
                    addToLevelNeededToTier = 3;
                    break;
                default:
                    addToLevelNeededToTier = 0;
                    break;
            }

            // ConfigGetInt is passed 4, 8 and 13 as its defaults, one below the built-in caps.
            var fromConfig = BellaRenFirebase.ConfigGetInt("bybTier0MaxLevel", 4);
            if (fromConfig > -1)
                Tier0Max = fromConfig + addToLevelNeededToTier;
            
            fromConfig = BellaRenFirebase.ConfigGetInt("bybTier1MaxLevel", 8);
            if (fromConfig > -1)
                Tier1Max = fromConfig + addToLevelNeededToTier;

            fromConfig = BellaRenFirebase.ConfigGetInt("bybTier2MaxLevel", 13);
            if (fromConfig > -1)
                Tier2Max = fromConfig + addToLevelNeededToTier;

            initialized = true;
        }

        var playerLevel = ProgressionDataManager.PlayerLevel;

        // With caps 4 and 8, level 4 gives PVP_0, level 6 gives PVP_1 and level 9 gives PVP_2.
        if (playerLevel <= Tier0Max)
        {
            return OvermapOutpostType.PVP_0;
        }

        if (playerLevel > Tier0Max && playerLevel <= Tier1Max)
        {
            return OvermapOutpostType.PVP_1;
        }

        return OvermapOutpostType.PVP_2;
    }

    public static int GetBackyardBrawlOutpostTier(this PlayerCharacter player)
    {
        var outpostType = GetBackyardBrawlOutpostType(player);
        return PvPOutpostTypeToTier(outpostType);
    }

    public static bool IsPvP(this OvermapOutpostType outpostType)
    {
        switch (outpostType)
        {
            case OvermapOutpostType.PVP_0:
            case OvermapOutpostType.PVP_1:
            case OvermapOutpostType.PVP_2:
                return true;
        }

        return false;
    }

    public static bool IsFinders(this OvermapOutpostType outpostType)
    {
        return outpostType == OvermapOutpostType.Discovery;
    }

    public static int PvPOutpostTypeToTier(this OvermapOutpostType outpostType)
    {
        switch (outpostType)
        {
            case OvermapOutpostType.PVP_0:
                return 0;
            case OvermapOutpostType.PVP_1:
                return 1;
            case OvermapOutpostType.PVP_2:
                return 2;
            // Any non-PvP type maps to -1.
            default:
                return -1;
        }
    }
}
