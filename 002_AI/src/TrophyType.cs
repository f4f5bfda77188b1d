/// <summary>
/// Trophy kinds with explicit values from 0 to 20. count therefore equals 21, the number of those
/// kinds, and MVP takes 22, outside the range that count covers.
/// </summary>
public enum TrophyType
{
	MostKills = 0,
	FirstKnockedOut = 1,
	MostCoinsCollected = 2,
	MostShotsFired = 3,
	MostBuffsCollected = 4,
	MostBaddiesKilled = 5,
	MostPoints = 6,
	HighestAccuracy = 7,
	FirstBlood = 8,
	GameWinningShot = 9,
	Place = 10,
	MostAssists = 11,
	MostRevengeKills = 12,
	MostHammerKills = 13,
	FourKillCombo = 14,
	FiveKillCombo = 15,
	MostBlocksDestroyed = 16,
	MostEnergyCollected = 17,
	HighestPointReached = 18,
	MostDistanceTraveled = 19,
	MostHammerHits = 20,
	count,
	MVP, // after count so stored values keep their meaning
}
