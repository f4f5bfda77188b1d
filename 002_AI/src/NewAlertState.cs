public enum NewAlertState
{
	Unvisited,
	New,
	Visited,
	// Older names: Active shows the alert; the others are seen.
	Active = New, Inactive = Visited, NotNew = Visited, Seen = Visited
}
