/// <summary>
/// Sorting methods
/// </summary>
public enum SortMethod
{
	MostRecent,
	Popularity,
	/// <summary>
	/// AllTimeBest is an alias of Popularity, so the two sort the same way.
	/// </summary>
	AllTimeBest = Popularity,
	ByBuilder,
	AlphaAZ,
	AlphaZA,
	Oldest,
	Priority,
	WeeklyBest,
}
