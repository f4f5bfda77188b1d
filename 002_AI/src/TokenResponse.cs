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
/// Single token record
/// </summary>
[ResponseFastParse, ResponseGET, ResponseInventory]
public partial class TokenRecord
{
    public int id;
	public int unique_id;
	/// <summary>
	/// Stored in an int; the example millisecond value exceeds int range, so parsing such a value
	/// fails or overflows.
	/// </summary>
	public int expires_at; // eg. 1555474899000
	public int user;
	public int source; // token source id
	/// <summary>
	/// Duration is in milliseconds.
	/// </summary>
	public int duration; // in milliseconds
	public string description;
	public int amount;
	/// <summary>
	/// Once redemptions reaches max_redemptions the token counts as expired.
	/// </summary>
	public int max_redemptions; // number of times a unique token can be redeemed
	public int redemptions; // number of times this unique token has been redeemed

	/// <summary>
	/// Is the token expired? This method checks if the token is expired by date and by redemption count.
	/// </summary>
	/// <returns></returns>
	public bool isExpired()
	{
		// Expired when the expiry time is at or before now in milliseconds, or when all
		// redemptions are used; with max_redemptions of zero it is always expired.
		return expires_at <= TimeParse.ISOToMilliseconds(Timestamp.Now)
		|| redemptions >= max_redemptions;
	}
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
