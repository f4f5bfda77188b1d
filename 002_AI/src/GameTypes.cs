/// <summary>
/// Backed by byte, like GameMode.
/// </summary>
public enum GameState : byte
{
	preGame,
	construction,
	lobby,
	destruction,
	earlyMenus,
	quit,
	invalid,
}

/// <summary>
/// Group together similar game modes
/// </summary>
public enum GameModeGroup
{
	Deathmatch,
	Playground, 
	CTF, // Even though CTF is a playground mode, it doesn't fit well with other playground modes
	Miscellaneous,
	Count,
	/// <summary>
	/// Aliases Count so an unknown group equals the sentinel.
	/// </summary>
	Invalid = Count
}

public enum RotationMode : byte
{
	none,
	random,
	randomY,
	randomZ
}

/// <summary>
/// Outcome of a finished match
/// </summary>
public enum FinishedSelection : byte
{
	teamWon,
	everyoneWon,
	everyoneLost,
	iWon,
	iLost
}

/// <summary>
/// Symbols placed on a map
/// </summary>
public enum MapSymbol
{
	FlagSpawn,
	PlayerSpawn,
	BaddieSpawn,
	FlagGoal,
	PlayerElement,
	BaddieElement,
	SportsballMarker,
	FlagMarker,
	SportsballGoal,
	TagMarker,
	KeepAwayBallMarker
}
