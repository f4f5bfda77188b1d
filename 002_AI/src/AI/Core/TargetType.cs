/*
 * Lists the kinds of things an AI agent can take as a target.
 */
using UnityEngine;

namespace AI.Core
{
	public enum TargetType
	{
		Player,
		Waypoint,
		Ammo,
		Buff,
		Turret
	}
}
