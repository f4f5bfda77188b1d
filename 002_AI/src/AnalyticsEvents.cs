/// <summary>Analytics event names used by construction.</summary>
public static class AnalyticsEvents
{
    /// <summary>
    /// Each constant's value is the same text as its name.
    /// </summary>
    public const string GizmoTutGunMountPlaced = "GizmoTutGunMountPlaced";
    public const string GizmoPaint = "GizmoPaint";
    public const string D0GizmoPaint = "D0GizmoPaint";
    public const string MapPaint = "MapPaint";
}

/// <summary>Analytics event names used by profiles and force factor.</summary>
public static class AnalyticsEvent
{
    /// <summary>
    /// This class is AnalyticsEvent, singular, and is separate from AnalyticsEvents above;
    /// constants must be read through the right one.
    /// </summary>
    public const string FFLevelUp = "FFLevelUp";
    /// <summary>
    /// The four FriendVisit names differ only in the place visited.
    /// </summary>
    public const string SpeedwayFriendVisit = "SpeedwayFriendVisit";
    public const string BackyardFriendVisit = "BackyardFriendVisit";
    public const string FindersFriendVisit = "FindersFriendVisit";
    public const string CommonsFriendVisit = "CommonsFriendVisit";
    public const string Friend_Report = "Friend_Report";
    public const string TeleportToFriend = "TeleportToFriend";
}
