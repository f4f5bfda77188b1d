/*
 * Byte codes for the buff kinds, numbered 0 to 7, with invalid at 8 after the rest.
 */
using FlatBuffers;

namespace Daldatec.DataOld
{
    public enum BuffType : byte
    {
      shield = 0,
      bfg = 1,
      extraLife = 2,
      invulnerability = 3,
      reload = 4,
      invisibility = 5,
      speed = 6,
      armYourself = 7,
      invalid = 8,
    };

}
