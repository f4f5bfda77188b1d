/*
 * Int codes for the two dye targets: hair is 0 and skin is 1.
 */
using FlatBuffers;

namespace Daldatec.Catalog
{
    public enum DyeTag : int
    {
      hair = 0,
      skin = 1,
    };

}
