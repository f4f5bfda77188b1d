/*
 * Serializable party response: a status plus a data wrapper holding the party's id, leader,
 * rejection count and match.
 */
using System;

[Serializable, ResponseFastParse]
public struct PartyResponse
{
	public int status;
	public Data data;

	[Serializable]
	public struct Data
	{
		public Party party;
	}

	[Serializable]
	public struct Party
	{
		public string id;
		public int leader;
		public int rejections;
		public string match;
	}
}
