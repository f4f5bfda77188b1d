/*
 * Indexes the doll part slots from 0 to 10; count is 11, one past the last slot, so it can size
 * arrays or bound loops.
 */
using FlatBuffers;

namespace Daldatec.Catalog
{
    public enum DollParts : int
    {
      Accessory1 = 0,
      Accessory2 = 1,
      Backpack = 2,
      Face = 3,
      Feet = 4,
      FacialHair = 5,
      Hair = 6,
      Hands = 7,
      Hat = 8,
      Pants = 9,
      Torso = 10,
      count = 11,
    };

}
