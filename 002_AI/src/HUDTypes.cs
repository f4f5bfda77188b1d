/// <summary>
/// Defines three plain enums numbered from zero in declaration order: hit kinds, from kills and
/// combos to mode-specific events; internal HUD director slides; and internal edge effects.
/// </summary>
public enum HitType
{
	Kill,
	Capture,
	Combo,
	Assist,
	Domination,
	Dominated, 
	Revenge,
	Hammer,
	TeamBuff,
	TagIt,
	KeepAwayPickup,
	KeepAwayDrop,
	KeepAwayTransfer,
	InfectionTag,
	RampageIntro,
	RampageBlocksDestroyed,
	RampagePlayersKnockedOut,
	RampageEnergyCollected
}

internal enum HUDDirectorSlide
{
	None,
	Play,
	Overmap,
	ExitGizmo,
	BuildGizmo,
	Friends,
	Inventory,
	Quests,
	Mail,
	Avatar,
	Options,
	Build
}

internal enum HUDEdgeEffect
{
	Damage,
	Poison,
	CrossGoal
}
