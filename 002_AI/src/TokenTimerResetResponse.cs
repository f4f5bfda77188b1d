using System;

/// <summary>The player's token timers after a recharge timer was refilled.</summary>
[Serializable]
public struct TokenTimerResetResponse
{
	public TokenTimersRecord timers;
}
