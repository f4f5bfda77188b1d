/// <summary>
/// Which outposts the player's force factor level unlocks (the levels the outpost portals check),
/// and the matching lock state of the overmap's outpost nodes.
/// </summary>
public static class ProgressionFeatureManager
{
    /// <summary>The level an outpost unlocks at; 0 for outposts that are always open.</summary>
    public static int AB_OutpostUnlockLevel(OvermapOutpostType outpost)
    {
        switch (outpost)
        {
            case OvermapOutpostType.Movement: return 3;
            case OvermapOutpostType.PVP_0:
            case OvermapOutpostType.PVP_1:
            case OvermapOutpostType.PVP_2: return 6;
            case OvermapOutpostType.Discovery: return 7;
            case OvermapOutpostType.Build: return 8;
            default: return 0;
        }
    }

    public static bool CheckIfOutpostUnlocked(OvermapOutpostType outpost)
    {
        if (outpost == OvermapOutpostType.Commons)
            return LoginManager.player != null && LoginManager.player.matches > 0;
        return ProgressionDataManager.PlayerLevel >= AB_OutpostUnlockLevel(outpost);
    }

    /// <summary>Locks or unlocks every outpost node of the overmap from the player's level.</summary>
    public static void DefineOvermapLockStatus()
    {
        var view = SingleMonoBehaviour<OvermapView>.instance;
        if (view == null || view.OvermapOutpostNodes == null) return;
        foreach (var node in view.OvermapOutpostNodes)
        {
            if (node == null) continue;
            if (LoginManager.isAdmin || CheckIfOutpostUnlocked(node.OutpostType)) node.UnlockOvermapNode();
            else node.LockOvermapNode();
        }
    }
}
