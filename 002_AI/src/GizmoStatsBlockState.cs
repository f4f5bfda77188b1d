/// <summary>
/// Lists the states of a gizmo stats block, with NONE at zero.
/// </summary>
public enum GizmoStatsBlockState
{
	NONE,
	HIDDEN,
	UNLOCKED,
	OWNED
}
