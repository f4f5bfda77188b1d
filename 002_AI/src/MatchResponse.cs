/*
 * Match payload made of a status and a Match that carries its id, host, arena, kind, ranked flag,
 * summary and teams. Data, GetData and GetDataV0 each wrap one Match and differ only in their
 * attributes. Match.ToString renders a readable multi-line dump, and GetTeam maps a player's ugid
 * to a team byte by walking teams, parties and members.
 */
using System;
using System.Runtime.CompilerServices;
using ExitGames.Client.Photon.StructWrapping;
using UnityEngine;

[Serializable]
public struct MatchResponse
{
	public int status;

	public MatchResponse.Data data;

	[ResponseSocialV2]
	[Serializable]
	public struct Data
	{
		public MatchResponse.Match match;
	}

	[ResponseSocialV1]
	[ResponseGET]
	[Serializable]
	public struct GetData
	{
		public MatchResponse.Match match;
	}

	[ResponseSocial]
	[ResponseGET]
	[Serializable]
	public struct GetDataV0
	{
		public MatchResponse.Match match;
	}

	[Serializable]
	public struct Match
	{
		public override string ToString()
		{
			// For id m1, host 7 and arena 3, the lines read "ID: m1", then "Host: 7, Arena: 3,
			// Kind: …", then the ranked flag; team lines follow only when summary is set.
			string text = "<<Match Data>>\nID: " + this.id;
			text = string.Concat(new object[]
			{
				text,
				"\nHost: ",
				this.host,
				", Arena: ",
				this.arena,
				", Kind: ",
				this.kind
			});
			text = text + "\nIs ranked? " + this.ranked.ToString();
			if (this.summary != null)
			{
				text += "\nTeams: ";
				// Team lines come from summary.teams, not from the teams field that GetTeam reads;
				// each team shows its index and won flag, then one indented line per player.
				for (int i = 0; i < this.summary.teams.Length; i++)
				{
					MatchTeamRecord matchTeamRecord = this.summary.teams[i];
					text = string.Concat(new object[]
					{
						text,
						"\n  ",
						i,
						": Won? ",
						matchTeamRecord.won.ToString()
					});
					text += "\n  Players: ";
					for (int j = 0; j < matchTeamRecord.players.Length; j++)
					{
						text = text + "\n    " + matchTeamRecord.players[j];
					}
				}
			}
			return text;
		}

		public void LogTeams()
		{
			int teamCount = this.teams.Length;
			for (int i = 0; i < teamCount; i++)
			{
				if (!UGen.IsNullOrEmpty<MatchResponse.Party>(this.teams[i].parties))
				{
					foreach (MatchResponse.Party party in this.teams[i].parties)
					{
						if (!UGen.IsNullOrEmpty<MatchResponse.Member>(party.members))
						{
							foreach (MatchResponse.Member member in party.members)
							{
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Walks teams, then parties, then members in array order, stops at the first member whose
		/// ugid matches, and maps "Blue Team" to 0 and "Orange Team" to 1.
		/// </summary>
		public byte GetTeam(int ugid)
		{
			byte result;
			// When UGen.IsNullOrEmpty reports no teams, the result is 0 and nothing is logged, so
			// a 0 alone cannot tell Blue apart from a failed lookup.
			if (UGen.IsNullOrEmpty<MatchResponse.Team>(this.teams))
			{
				result = 0;
			}
			else
			{
				int teamCount = this.teams.Length;
				for (int i = 0; i < teamCount; i++)
				{
					if (!UGen.IsNullOrEmpty<MatchResponse.Party>(this.teams[i].parties))
					{
						foreach (MatchResponse.Party party in this.teams[i].parties)
						{
							if (!UGen.IsNullOrEmpty<MatchResponse.Member>(party.members))
							{
								foreach (MatchResponse.Member member in party.members)
								{
									if (ugid == member.ugid)
									{
										// Exact, case-sensitive name match; for example, ugid 42
										// in a team named "Orange Team" returns 1, while "orange
										// team" logs an error and returns 0.
										if (this.teams[i].name == "Blue Team")
										{
											return 0;
										}
										if (this.teams[i].name == "Orange Team")
										{
											return 1;
										}
										Debug.LogError("Invalid Team " + this.teams[i].name);
										return 0;
									}
								}
							}
						}
					}
				}
				// Reached only when no member in any party matches ugid; logs an error and falls
				// back to 0.
				Debug.LogError("Cannot find team for " + ugid);
				result = 0;
			}
			return result;
		}

		public string id;

		public int host;

		public int arena;

		public string kind;

		public bool ranked;

		public MatchSummaryRecord summary;

		public MatchResponse.Team[] teams;
	}

	[Serializable]
	public struct Team
	{
		public string name;

		public MatchResponse.Party[] parties;
	}

	[Serializable]
	public struct Party
	{
		public string id;

		public MatchResponse.Member[] members;
	}

	[Serializable]
	public struct Member
	{
		public int ugid;

		public float skill;
	}
}
