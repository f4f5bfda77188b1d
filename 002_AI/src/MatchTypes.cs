/*
 * Defines a matchmaking-type enum and serializable structs for match data: rooms, teams, the
 * result of submitting a match, and end-of-match summaries for the match, each player session and
 * construction sessions. Nested structs mirror nested record layouts, so a field's path follows
 * the struct nesting, for example SubmitGameMatchResult.data.match.id.
 */
using System;
using System.Collections.Generic;

internal enum MatchmakingType
{
	None,
	Rampage,
	Battle,
	Race,
	Infection,
	QuickPlay,
	Playground,
	BattleAI,
    RaceChallenge,
}

/// <summary>
/// Without an access modifier, this top-level struct is internal.
/// </summary>
[System.Serializable]
struct GameMatchRoom
{
	public string name;
}

[Serializable, ResponseFastParse]
public struct MatchTeamRecord
{
	public int[] players;
	public bool won;
}

[Serializable]
internal struct SubmitGameMatchResult
{
	public int status;
	public Data data;

	[Serializable]
	public struct Data
	{
		public Match match;
	}

	[Serializable]
	public struct Match
	{
		public string id;
	}
}

[Serializable]
public struct SummaryDamage
{
	public int taken;
	public int dealt;
}

[Serializable]
public struct SummaryGameMatch
{
	public int[] winner;
	public int players;
	public SummaryTeamRecord[] teams;
	public Score[] scores;
	public int kills;
	public float duration;
	public int aiWave;

	[Serializable]
	public struct Score
	{
		public int player;
		public int score;
	}
}

[Serializable]
internal struct SummaryGameMatchConstruction
{
	public int players;
}

[Serializable]
public struct SummaryPlayerSession
{
	public SummaryDamage damage;
	public int points;
	public string nemesis;
	public string favoriteTarget;
	public int kills;
	public int deaths;
	public List<TrophyRecord> trophies;
	public int outcome;
	/// <summary>
	/// NonSerialized leaves xp out when the struct is serialized, so only the other fields are
	/// written or read, and xp has to be set in code.
	/// </summary>
	[NonSerialized]
	public int xp;
}

[Serializable]
internal struct SummaryPlayerSessionConstruction
{
	public Blocks blocks;
	public Actions actions;

	[Serializable]
	public struct Actions
	{
		public int undo;
		public int redo;
		public int paste;
		public int clear;
		public int save;
	}

	[Serializable]
	public struct Blocks
	{
		public int placed;
		public int removed;
	}
}

[Serializable]
public struct SummaryTeamRecord
{
	public bool won;
	public int[] players;
}

[Serializable]
public struct StaticRewardRecord
{
	public int xp;
}
