namespace UI.Systems.Social
{
	// A small enum that we can use to determine from most places what the status is of a user, in how we want to
	// display them
	// NOTE: Do NOT reorder, it's a lookup table
	public enum OnlineStatus
	{
		Offline,
		Away,
		InCommons = 64,
		InBuilder,
		InPlayground,
		InQuickMatch,
		InGallery,
		InAvatarCustomization,
		InTinkering,
		InOvermap,
		InHomeBase,
		InRace,
		InRaceChallenge,
		InAiTest,
	}
}
