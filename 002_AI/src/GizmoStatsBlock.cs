/*
 * Stores the aggregate stats given to Populate and, when grabbed, opens the stats window on them
 * before the base grab runs.
 */
using UnityEngine;

sealed class GizmoStatsBlock : VoxelData
{
	class Data {
		internal u.GizmoAggregateStats stats;
	}

	Data _data = new Data();

	internal void Populate( u.GizmoAggregateStats stats )
	{
		_data.stats = stats;
	}

	public override GameObject Grabbed() {
		SingleWindow<GizmoStatsInfo>.instance.Inspect( _data.stats );
		return base.Grabbed();
	}
}
