/// <summary>
/// Target kinds; BossPhase1 aliases BossBaddie, so both have the value 1.
/// </summary>
public enum BackyardBrawlTarget
{
	Baddie,
	BossBaddie,
	Player,
	Turret,
	BossPhase1 = BossBaddie
}
