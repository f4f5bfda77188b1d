/// <summary>
/// Listing filters, numbered from Active at 0 through All at 16.
/// </summary>
public enum CategoryFilter
{
	Active,
	Featured,
	NewThisWeek,
	Favorites,
	MyQuirks,
	Published,
	Pending,
	InProgress,
	Rejected,
	Deactivated,
	Quickmatch,
	Ranked,
	Playground,
	RampageQueue,
	SearchByName,
	Race,
	All
}
