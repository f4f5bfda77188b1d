using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests.Gameplay
{
    public class G6_Tests : EngineTest
    {
        [Fact]
        public void G6_OutfitPacksAndUnpacks()
        {
            int[] R(int k) => Enumerable.Range(0, 11).Select(i => i * k).ToArray();
            var items = R(30); items[10] = 300;
            var alts = new int[11]; alts[10] = 2; alts[3] = 1;
            var outfit = new AvatarOutfitData(1, items, alts, R(2), R(3), 7, 9);
            var packed = AvatarOutfitData.PackData(outfit);
            Assert.Equal(AvatarOutfitData.byteCount, packed.Length);
            Assert.Equal(0x2C, packed[21]); Assert.Equal(0x81, packed[22]); // item 300 with its alt bit
            Assert.Equal(1, AvatarOutfitData.GetBodyType(packed));

            var back = new AvatarOutfitData(null, packed);
            Assert.Equal(items, back.itemIDs);
            Assert.Equal(alts, back.altIDs);
            Assert.Equal(R(2), back.primaryDyeIDs);
            Assert.Equal(R(3), back.teamDyeIDs);
            Assert.Equal((1, 7, 9), (back.bodyType, back.skinColorId, back.hairDyeId));

            // the older 47-byte form carries only the alt flag
            var old = new AvatarOutfitData(null, packed.Take(AvatarOutfitData.altItemOffset).ToArray());
            Assert.Equal(1, old.altIDs[10]); Assert.Equal(1, old.altIDs[3]); Assert.Equal(300, old.itemIDs[10]);

            // lengths between the two forms, and null, are refused
            Assert.Null(new AvatarOutfitData(null, new byte[50]).itemIDs);
            Assert.Null(new AvatarOutfitData(null, null).itemIDs);
            Assert.Equal(Color.white, AvatarOutfitData.GetTorsoTeamColor(new byte[10]));
        }
    }
}
