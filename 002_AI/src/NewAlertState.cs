public enum NewAlertState
{
	Unvisited,
	New,
	Visited
}
