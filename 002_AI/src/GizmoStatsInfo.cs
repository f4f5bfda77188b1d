using UnityEngine;

/// <summary>Window showing the stats of a gizmo stats block the player picked up.</summary>
public class GizmoStatsInfo : SingleWindow<GizmoStatsInfo>
{
    [SerializeField] private GizmoStatView statView;

    public void Inspect(u.GizmoAggregateStats stats)
    {
        if (stats == null) return;
        if (statView != null) statView.Populate(stats);
        Push();
    }
}
