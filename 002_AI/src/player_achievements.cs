/*
 * Holds a player's achievement records and finds them either by achievement id or by metric name.
 */
using System;
using Daldatec;

[ResponseGET]
[ResponseProgression]
public class GetPlayerAchievementRecordResponse
{
	public Achievement[] achievements;

	public Achievement GetDefinitionByAchievement(int achievement)
	{
		return Array.Find(achievements, p => p.achievement == achievement);
	}

	/// <summary>
	/// Goes through the records in order, resolves each one's achievement definition and then its
	/// metric definition through ProgressionDataManager, and returns the goal of the first whose
	/// metric name matches, or null if none does.
	/// </summary>
	public int? GetMetricGoal(string metricName)
	{
		foreach (var achievementItem in achievements)
		{
			var achievement = ProgressionDataManager.getPlayerAchievementDefinitionsResponse.GetDefinitionById(achievementItem.achievement);
			if (ProgressionDataManager.GetMetricDefinitionById(achievement.metric).name == metricName)
			{
				return achievement.goal;
			}
		}
		
		return null;
	}

	public class Achievement
	{
		public int ugid;
		public string completed_at;
		public string claimed_at;

		public int achievement;
		public int tier;
		public int progress;
		public bool isComplete => completed_at != null;
		public bool isClaimed => claimed_at != null;
	}
}

[ResponseProgression]
public class ClaimPlayerAchievementRewardsResponse {
  public PackageYield[] rewards;
}
