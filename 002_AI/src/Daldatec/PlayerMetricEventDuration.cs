/*
 * Signed-byte codes for the time span of a metric event: lifetime, day or week.
 */
using FlatBuffers;

namespace Daldatec
{
    public enum PlayerMetricEventDuration : sbyte
    {
      Lifetime = 0,
      Day = 1,
      Week = 2,
    };

}
