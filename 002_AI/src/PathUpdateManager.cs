using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Navigation state of the current level: extra links (open doors, portal pairs) that blocks add
/// while the level starts, and whether the path graphs are ready for agents to path on.
/// </summary>
public static class PathUpdateManager
{
    public struct NodeLinkData
    {
        public Vector3 c0, c1;
        public bool oneWay;
    }

    public static readonly List<NodeLinkData> nodeLinks = new List<NodeLinkData>();
    public static bool graphsReady;

    /// <summary>An agent needs paths: the graphs (with the links added so far) count as built from here on.</summary>
    public static void TouchPaths()
    {
        if (graphsReady) return;
        graphsReady = true;
    }

    public static void LevelFinished()
    {
        graphsReady = false;
        nodeLinks.Clear();
    }
}
