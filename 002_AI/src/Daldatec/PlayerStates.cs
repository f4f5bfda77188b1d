/*
 * Signed-byte player state flags; the only member, DefaultBlocksObtained, is 1.
 */
using FlatBuffers;

namespace Daldatec
{
    public enum PlayerStates : sbyte
    {
      DefaultBlocksObtained = 1,
    };

}
