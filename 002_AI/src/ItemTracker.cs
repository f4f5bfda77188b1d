/// <summary>Names of the per-match item counters kept in a player's stats (stats[nameof(Counter.X)]).</summary>
public static class ItemTracker
{
    public enum Counter { TagCount }
}
