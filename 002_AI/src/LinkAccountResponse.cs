using System;

/// <summary>
/// Data returned from an account link request
/// </summary>
[Serializable, ResponseFastParse]
public struct LinkAccountResponse
{
	public Data data;

	[Serializable]
	public struct Data
	{
		public string token;
		/// <summary>
		/// ugid is the user id returned with the link token.
		/// </summary>
		public int ugid;
	}
}
