using System;
using Object = UnityEngine.Object;
using AudioClip = UnityEngine.AudioClip;

/// <summary>
/// Backed by SByte, so the total count must stay under 128; NONE is -1, so the first event is 0.
/// </summary>
public enum SoundEvent : SByte
{
	NONE = -1,

	//Frontier Armory
	fireBazooka,
	throwGrenade,
	fireArtillery,

	//ShowDown Theter
	hitTarget,
	impact,
	
	//Core Island
	tntExplosion,
	rubberBounce,
	
	// Portal take
	portalTrigger,
	
	levelUp,
	
	//Battle arena
	mapSuccess,
	bulletExplosion, // Bigger Explosion
	bulletCollision, // Small Collision
	
	//deathMatch
	glassShatter,
	bowlingPinImpact,
	bowlingBallImpact,
	invincibleHit,

	//[Past proto match types]
	metalImpact,
	iceImpact,
	hedgeImpact,

	/// <summary>
	/// Number of real events, which can size per-event tables.
	/// </summary>
	count,
}
