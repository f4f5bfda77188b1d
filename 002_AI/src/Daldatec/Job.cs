/*
 * Byte tags for job kinds: NONE is 0, and the three kinds are numbered 1 to 3.
 */
using FlatBuffers;

namespace Daldatec
{
    public enum Job : byte
    {
      NONE = 0,
      PlayerMetric = 1,
      PlayerAd = 2,
      LeaderboardRecord = 3,
    };

}
