/// <summary>
/// Player state used on player_state_changed event
/// </summary>
public enum PlayerState
{
    /// <summary>
    /// Values start at 1, so a zero PlayerState is not a valid state and each later value is one
    /// higher than the one before it.
    /// </summary>
    SavedGizmo = 1,
    DeployedGizmo,
    CompletedABrawl,
    CompletedNUX
}

/// <summary>
/// Entries take implicit sequential values, so new metrics belong just before COUNT; inserting or
/// reordering shifts every later value.
/// </summary>
public enum ProgressionMetric
{
	TimeSpentPlaying,				// Keep track of the total time a players spends in game
	BattleMatchesPlayed,			// Times Played New Battle Matches
	PlaygroundMatchesPlayed,		// Times Played in Playground Matches
	MatchTop3Reached,				// Matches Player Finished in Top 3
	GadgetUnlocked,					// Times a Gadget had Been Unlocked. Generic Top
	GizmoDeployedCommons,			// Gizmos Deployed in the Outpost(the new Overmap). Generic Top
	GizmoDeployedMatches,			// Gizmos Deployd in Play Matches. Generic Top
	EnemyGizmoDestroyed,			// Other Players Gizmos Destroyed in Play Matches. Generic Top
	CapsuleFlowerCollected,			// Times a Flower is Picked Up in Playground Matches
	BowlingStrikesPerformed,		// Times a Full Drop of Pins happens in a Bowling Match
	TimeSpentBuilding,				// Ammount of time the player has spent in the builder
	HomebaseRennovated,				// Times the player has placed a Top Level Voxel in Their HomeBase. Generic Top
	MapsSubmitted,					// Number of Maps Player Submits
	MapsFeatures,					// Number of times a Player Arena has been selected to play on Featured Column 1
	Maps5StarReceived,				// Number of Player Created Maps that have rated 5 star by players. Builder Award
	Maps4StarReceived,				// Number of Player Created Maps that have rated 4 star or higher by players. Builder Award I
	GizmosCreated,					// Gizmos Saved in Gizmo Workshop
	BlocksUnlocked,					// Total number of Unlocked Blocks a Player Has Unlocked. Builder Award III
	DaysLoggedIn,					// Number of Total Days Logged in a Player Has Played. Generic Achievement
	FriendInviteSent,
	FriendInviteAccepted,
	HomebasesVisited,
	GuestbooksSigned,
	SelfiesTaken,
	SelfiesShared,
	ChatMessagesSent,
	AvatarMakeoversDone,
	MapsRated,
	GizmoDeployed,
	BackyardBrawlBaddieKills,
	BackyardBrawlBaddieBossKills,
	FindersFallsBeeCaptures,
	MatchAssists,		            // Number of Playground Kill Assists
	BattleBotMatchesPlayed,
    RaceMatchesPlayed,
	RaceChallengeMatchesWon,
	BlocksDestroyed,
	GadgetUnlockedTier1,
	GadgetUnlockedTier2,
	GadgetUnlockedTier3,
	GadgetUnlockedTier4,
	GadgetUnlockedTier5,
	GadgetUnlockedTier6,
	GizmoBlocksUnlockedTier1,
	GizmoBlocksUnlockedTier2,
	GizmoBlocksUnlockedTier3,
	GizmoBlocksUnlockedTier4,
	GizmoBlocksUnlockedTier5,
	GizmoBlocksUnlockedTier6,
	BecomeDizzy,
	SignatureMovesUsed,
	GizmoDeployed3DifferentInMatch,
	BalloonRideUntilPop,
	PlayerLaunchedCatapult,
	NPCTalkedTo,
	PlungerGunNoLandingTravel1mile,
	ThrowBaddieGnomeAtBaddieBoss,
	DistanceTraveled1WheeledGizmo,
	EmotesUsed,
	DanceCommons,
	GizmosAllDrivenToybox,
	JetpackUsedCommons,
	BowlingGamesCompleted,
	AnythingLaunchedCatapult,
	RoleplaySetWorn,
	GizmosCreatedFlying,
	PlungerGunUsedCommons,
	GizmosAllDrivenCommons,
	TimeTrialLap,
    GizmosCreated2WheelsOnly,
    GizmosCreated500Durability,
	GizmoDriven70MPH,
    RaceChallengeMatchesPlayed,
    GizmosCreated500Engine,
	GizmoDriven80MPH,
	BowlingSparesPerformed,
    GizmosCreated4GunMounts,
	SignatureMoveUsed3Outposts,
	GizmoDriven90MPH,
    GizmosCreated600Durability,
    GizmosCreated4GunMountsFlyingNoWeightPenalty,
	GizmoDriven100MPH,
	FlyThroughAllRingsToybox,
    GizmosCreated1WheelOnly,
    GizmosCreated4DifferentWheels,
    MatchesWon,
    GizmosCreated5level3parts,
    GizmosCreated4level4parts,
    GizmosCreated5level5parts,
	OutpostEnteredCommons,
	GadgetPurchased,
	QuestClaimed,
	TokenClaimed,
	MailClaimedWelcome,
	AccountLinked,
	LoadoutChanged,
	AchievementClaimed,
    OutpostEnteredFindersFalls,
    OutpostEnteredBackyardBrawl,
    OutpostEnteredGizmoSpeedway,

	/// <summary>
	/// Sentinel equal to the number of metrics, usable to size per-metric arrays; it is not a
	/// metric itself.
	/// </summary>
	COUNT
}

public enum GadgetFeatureType
{
	None,
	RocketJump,
	ReturningAmmo,
	RapidFire,
	Scattershot,
	LargeAmmo,
	Fire,
	Poison,
	Vampire,
	StreamShooter,
	Lockon,
	Chaining,
	HeavyHitting,
	LongRange,
	BurstFiring,
	SplashDamage,
	Speedy,
	Baddie,
	Water
}

public enum GadgetStatType
{
	None,
	Damage,
	ProjectileSpeed,
	AmmoCount,
	AreaOfEffect,
	RateOfFire,
	ReloadSpeed,
	BaddieDamage,
	BaddieHealth,
	LightningRange,
	ChainRadius
}

public enum GizmoStatType
{
	None,
	HitPoints,
	Might,
	Acceleration,
	Deceleration,
	TopSpeed,
	Handling,
	SupportedMass,
	OverweightPenalty
}

public enum GadgetType
{
	rocketLauncher,
	potatoGun,
	zapGun,
	melee,
	count,
	/// <summary>
	/// Aliases count so an out-of-range gadget type compares equal to the count sentinel.
	/// </summary>
	invalid = count
}


public enum GizmoEnhancementType
{
	None,
	Sticky,
	Flying,
	Gliding,
	Floating,
	Jumping,
	Boost,
	Bumpers,
	RideAlong
}

/// <summary>
/// Backed by byte, so the enum holds at most 256 values including count.
/// </summary>
public enum GameMode : byte
{
	targets,					// 0
	destruction,				// 1
	tower_defence,				// 2
	king_of_the_hill,			// 3
	capture_the_flag,			// 4
	daldatec_ball,					// 5
	death_match,				// 6
	dungeon,					// 7
	bowling,                    // 8
	ai_death_match,				// 9
	time_trial,                 // 10
	ai_time_trial,              // 11
	ai_capture_the_flag,		// 12
	coin_ai,
	deathmatch_tutorial,
	capture_the_flag_tutorial,
	tutorial_intro,
	rampage,
	tag,
	keepAway,
	infection,
	gizmo,
	race,
	raceChallenge,
	aiTest,

	/// <summary>
	/// Equals the number of real modes; invalid aliases it, so any value at or above count is not a
	/// mode.
	/// </summary>
	count,
	invalid = count,
}

/// <summary>
/// Each role is a distinct bit, so one value can carry several roles combined with bitwise OR.
/// </summary>
[System.Flags]
public enum UserRole
{
	Support = 1 << 0,
	Test = 1 << 1,
	Moderator = 1 << 2,
	Builder = 1 << 3,
	Employee = 1 << 4,
	Developer = 1 << 5,
	Admin = 1 << 6,
	None = 0,
}

/// <summary>
/// Bit flags like UserRole; BuilderAuth uses bit 8, so the set no longer fits in a byte.
/// </summary>
[System.Flags]
public enum UserAction
{
	Auth = 1 << 0,
	Build = 1 << 1,
	Save = 1 << 2,
	Submit = 1 << 3,
	Play = 1 << 4,
	Vote = 1 << 5,
	Report = 1 << 6,
	Wiki = 1 << 7,
	BuilderAuth = 1 << 8,
}

public enum ForceFactorType
{
	Build,
	Play,
	Citizen
}

public enum ForceFactorCategoryViewType
{
	Day,
	Week,
	Lifetime
}

internal enum ForceFactorMetricDisplayType
{
	Value,
	Time,
	Fraction
}

public enum FTUE
{
	Quickmatch,
	VendingMachine,
	Tinkering,
	Finished
}
