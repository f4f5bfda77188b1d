/*
 * Defines the flight phases and the activity states an AI agent can be in.
 */
using UnityEngine;

namespace AI
{
	public enum AgentFlightState: int
	{
		Grounded,
		Liftoff,
		InFlight,
		Inactive
	}

	public enum AgentState : int
	{
		Active,
		Paused,
		Inactive
	}
}
