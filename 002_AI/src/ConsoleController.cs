using System.Collections.Generic;
using UnityEngine;

/// <summary>Developer console queries about the level being built.</summary>
public static class ConsoleController
{
    /// <summary>How many different block types the construction level holds.</summary>
    public static int GetUniqueBlockCountInLevel()
    {
        var level = ConstructionGameStateManager.level;
        if (level == null) return 0;
        var types = new HashSet<VoxelType>();
        foreach (var vd in level.GetComponentsInChildren<VoxelData>(true)) types.Add(vd.voxelType);
        return types.Count;
    }
}
