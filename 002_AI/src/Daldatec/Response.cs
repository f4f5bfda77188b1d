/*
 * Byte tags for response kinds: NONE is 0, and twelve kinds follow, numbered 1 to 12 with no gaps,
 * through QuestComplete.
 */
using FlatBuffers;

namespace Daldatec
{
    public enum Response : byte
    {
      NONE = 0,
      Basic = 1,
      ForceFactorLevel = 2,
      Message = 3,
      PlayerMetricEvent = 4,
      PlayerMetricNotRewardable = 5,
      PlayerLogout = 6,
      PlayerLogin = 7,
      PlayerAdReward = 8,
      LeaderboardChange = 9,
      LeaderboardReward = 10,
      AchievementComplete = 11,
      QuestComplete = 12,
    };

}
