/// <summary>
/// Holds stat key strings. The Fmt keys carry a {0} placeholder for string.Format, so formatting
/// TopSpeed with 3 gives "QUickMatchRace.3.TopSpeed".
/// </summary>
internal static class PlayerStatsKeys
{
    public const string Key_QuickMatchRaceTopSpeedFmt = "QUickMatchRace.{0}.TopSpeed";
    public const string Key_QuickMatchRaceFastestTimeFmt = "QUickMatchRace.{0}.FastestTime";
    public const string Key_QuickMatchRaceFastestLapTimeFmt = "QUickMatchRace.{0}.FastestLapTime";
    public const string Key_QuickMatchRaceBestRankFmt = "QUickMatchRace.{0}.BestRank";
    public const string Key_TagCount = "TagCount";
}
