using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Tests.Gameplay
{
    public class G7_Tests : EngineTest
    {
        [Fact]
        public void G7_LootTableRollsByWeight()
        {
            GameObject coin = new("coin"), gem = new("gem"), none = new("none");
            LootTable Table(Dictionary<GameObject, float> drops)
            {
                var go = new GameObject("loot"); go.SetActive(false);
                var t = go.AddComponent<LootTable>();
                t.drops = drops; // as the prefab sets it, before Awake
                go.SetActive(true);
                return t;
            }
            var table = Table(new() { [coin] = 1f, [none] = 0f, [gem] = 3f });
            var emptyTable = Table(new()); // a table set up without drops
            EngineHost.Step(1);

            Random.InitState(7);
            var counts = new Dictionary<GameObject, int> { [coin] = 0, [gem] = 0, [none] = 0 };
            for (int i = 0; i < 400; i++) counts[table.Roll()]++;
            Assert.Equal(0, counts[none]);
            Assert.InRange(counts[gem], 3 * counts[coin] - 80, 3 * counts[coin] + 80);
            Assert.Null(emptyTable.Roll());
        }

        [Fact]
        public void G7_RungeKutta4IntegratesMotion()
        {
            // constant gravity is exact
            Vector3 x = Vector3.zero, v = new Vector3(2, 10, 0);
            RungeKutta4.Step(ref x, ref v, 1f, (p, vel) => new Vector3(0, -10, 0));
            Assert.Equal(new Vector3(2, 5, 0), x);
            Assert.Equal(new Vector3(2, 0, 0), v);

            // a spring x'' = -x over a quarter period: x from 1 to ~0, v to ~-1
            x = Vector3.right; v = Vector3.zero;
            RungeKutta4.SubStep(ref x, ref v, Mathf.PI / 2, 40, (p, vel) => -p);
            Assert.InRange(x.x, -0.01f, 0.01f);
            Assert.InRange(v.x, -1.01f, -0.99f);

            x = Vector3.one; v = Vector3.one;
            RungeKutta4.SubStep(ref x, ref v, 1f, 0, (p, vel) => -p); // no divisions leaves it as is
            Assert.Equal(Vector3.one, x);
        }

        [Fact]
        public void G7_WeaponLoadsAndReloadsItsClip()
        {
            PlayerCharacter.localInstance = null;
            Config.extraAmmo = false;
            SettingBlock.settings[(int)SettingBlock.Setting.ammoPlus5] = 0;
            SettingBlock.settings[(int)SettingBlock.Setting.ammoMinus5] = 0;
            var w = Add<Weapon>();
            w.shotsPerClip = 10;
            EngineHost.Step(1);
            Assert.Equal(10, w.shotsLeft);

            w.AddAmmo(-7);
            Assert.Equal(3, w.shotsLeft);
            SettingBlock.settings[(int)SettingBlock.Setting.ammoPlus5] = 1;
            w.Reload();
            Assert.Equal(15, w.shotsLeft);
            w.AddAmmo(10);
            w.Reload(); // a reload never lowers the count
            Assert.Equal(25, w.shotsLeft);
            SettingBlock.settings[(int)SettingBlock.Setting.ammoPlus5] = 0;
        }
    }
}
