/*
 * Pairs a match's team records with its per-player reward records.
 */
using System;

[Serializable]
public class MatchSummaryRecord
{
    public MatchTeamRecord[] teams;
    public MatchRewardsRecord[] rewards;
}
