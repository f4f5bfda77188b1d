using System;

/// <summary>
/// Data that was returned from a token request
/// </summary>
[Serializable, ResponseFastParse, ResponseGET, ResponseInventory]
public struct TokensResponse
{
	public TokenRecord[] tokens;
}

/// <summary>
/// Token timers of a player
/// </summary>
[Serializable]
public struct PlayerTokensTimersResponse
{
	public TokenTimersRecord timers;
}

/// <summary>
/// Yields of spent tokens
/// </summary>
[Serializable, ResponseFastParse, ResponseInventory]
public struct SpendTokensResponse
{
	public SpendTokenRecord[] yields;
}

public struct TimerRecord
{
	/// <summary>
	/// Expiry is kept as a string; parse it before comparing times.
	/// </summary>
	public string expiry;
}
