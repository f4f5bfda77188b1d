/*
 * Byte tags for request kinds: NONE is 0, and eight kinds follow, numbered 1 to 8.
 */
using FlatBuffers;

namespace Daldatec
{
    public enum Request : byte
    {
      NONE = 0,
      Broadcast = 1,
      ContextState = 2,
      Message = 3,
      Ping = 4,
      Subscribe = 5,
      Unsubscribe = 6,
      PlayerMetric = 7,
      LeaderboardRecord = 8,
    };

}
