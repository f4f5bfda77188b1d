/*
 * Kinds of player ads, numbered from 1; a zero value matches no named member.
 */
using FlatBuffers;

namespace Daldatec
{
    public enum PlayerAdKind : int
    {
      Match = 1,
      DailyQuest = 2,
      DailyLogin = 3,
      Shopping = 4,
    };

}
