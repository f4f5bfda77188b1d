/// <summary>
/// Notification location is the ID from the vox level for where notifications should show up on.
/// Each Notification location has to be copied in the vox level and have a unique ID with a corresponding NotificationLocation
/// </summary>
public enum NotificationLocation
{
	BuildKiosk,
}

/// <summary>
/// Notification type corresponds to a UI prefab
/// </summary>
public enum NotificationType
{
	FTUE,
	Upgrade,
	Daldatec,
}
