internal enum NavigationPanelState
{
	Expanded,
	Closed,
	Compact = Closed
}

/// <summary>
/// Notification type shown as a pip or button alert on navigation buttons
/// </summary>
internal enum NavigationNotificationType
{
	Map,
	Play,
	Inventory,
	Quests,
	Friends,
	Mail,
	Avatar,
	Build
}
