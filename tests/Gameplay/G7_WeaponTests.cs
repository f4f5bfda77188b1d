/*
 * Checks weapon helpers one by one: weighted loot rolls, a fourth-order Runge-Kutta step for
 * position and velocity, the rotation a hit effect takes from a wall normal, clip loading and
 * reloading under the ammo settings, and a turret's artillery heat and homing rockets. Each test
 * builds its objects directly and steps the engine host so Awake and updates run. The turret test
 * joins a room and clears the AI and turret registries first, because it picks the shooter and
 * target from them by index.
 */
using AI.Components;
using AI.Core;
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
            // Table keeps the object inactive while drops is set, so Awake, which runs on
            // activation, already sees the drops.
            LootTable Table(Dictionary<GameObject, float> drops)
            {
                var go = new GameObject("loot"); go.SetActive(false);
                var t = go.AddComponent<LootTable>();
                t.drops = drops; // as the prefab sets it, before Awake
                go.SetActive(true);
                return t;
            }
            // The zero-weight entry must never come up. With weights 1 and 3, the gem should come
            // up about three times as often as the coin.
            var table = Table(new() { [coin] = 1f, [none] = 0f, [gem] = 3f });
            var emptyTable = Table(new()); // a table set up without drops
            EngineHost.Step(1);

            // A fixed seed makes the 400 rolls repeatable. The band of ±80 around three times the
            // coin count leaves room for sampling spread.
            Random.InitState(7);
            var counts = new Dictionary<GameObject, int> { [coin] = 0, [gem] = 0, [none] = 0 };
            for (int i = 0; i < 400; i++) counts[table.Roll()]++;
            Assert.Equal(0, counts[none]);
            Assert.InRange(counts[gem], 3 * counts[coin] - 80, 3 * counts[coin] + 80);
            // A table with no drops rolls null rather than an object.
            Assert.Null(emptyTable.Roll());
        }

        [Fact]
        public void G7_RungeKutta4IntegratesMotion()
        {
            // constant gravity is exact
            Vector3 x = Vector3.zero, v = new Vector3(2, 10, 0);
            // With acceleration (0, -10, 0) and dt 1, x = v·t + ½·a·t² = (2, 10 − 5, 0) and v =
            // (2, 10 − 10, 0). RK4 reproduces this exactly.
            RungeKutta4.Step(ref x, ref v, 1f, (p, vel) => new Vector3(0, -10, 0));
            Assert.Equal(new Vector3(2, 5, 0), x);
            Assert.Equal(new Vector3(2, 0, 0), v);

            // a spring x'' = -x over a quarter period: x from 1 to ~0, v to ~-1
            x = Vector3.right; v = Vector3.zero;
            // Forty sub-steps of (π/2)/40 take x = cos t to about 0 and v = −sin t to about −1,
            // within 0.01.
            RungeKutta4.SubStep(ref x, ref v, Mathf.PI / 2, 40, (p, vel) => -p);
            Assert.InRange(x.x, -0.01f, 0.01f);
            Assert.InRange(v.x, -1.01f, -0.99f);

            x = Vector3.one; v = Vector3.one;
            // With zero divisions the state must come back unchanged.
            RungeKutta4.SubStep(ref x, ref v, 1f, 0, (p, vel) => -p); // no divisions leaves it as is
            Assert.Equal(Vector3.one, x);
        }

        [Fact]
        public void G7_HitEffectFacesOutOfAWallHitHeadOn()
        {
            // a shot along +z meets the wall's normal at -z: the effect turns round to face it
            var q = u.Quat.LookRotation(new Unity.Mathematics.float3(0, 0, -1));
            // Rotating +z by a look rotation toward −z must give −z, compared on z to 4 decimals.
            Assert.Equal(-1f, Unity.Mathematics.math.mul(q, new Unity.Mathematics.float3(0, 0, 1)).z, 4);
        }

        [Fact]
        public void G7_WeaponLoadsAndReloadsItsClip()
        {
            // With no local player and both ammo settings at 0, the first step gives a plain clip
            // of shotsPerClip.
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
            // With the +5 setting on, a reload from 3 fills to 10 + 5 = 15. After 10 more raise
            // the count to 25, the next reload keeps 25.
            SettingBlock.settings[(int)SettingBlock.Setting.ammoPlus5] = 1;
            w.Reload();
            Assert.Equal(15, w.shotsLeft);
            w.AddAmmo(10);
            w.Reload(); // a reload never lowers the count
            Assert.Equal(25, w.shotsLeft);
            // The setting is a static, so it is set back for later tests.
            SettingBlock.settings[(int)SettingBlock.Setting.ammoPlus5] = 0;
        }

        [Fact]
        public void G7_TurretArtilleryHeatsUpAndItsRocketsHome()
        {
            Tests.AI.A3_AgentTests.JoinRoom();
            AIManager.allAis.Clear();
            TurretController.allTurrets.Clear();
            var rocket = EngineHost.CreatePrefab("Rocket", typeof(Photon.Pun.PhotonView), typeof(Rigidbody), typeof(SphereCollider), typeof(Rocket));
            rocket.GetComponent<Rigidbody>().useGravity = false;
            rocket.GetComponent<Rocket>().lifeTime = 10;
            Photon.Pun.PhotonNetwork.DefaultPool.ResourceCache["Rocket"] = rocket;
            var prefab = EngineHost.CreatePrefab("Turret", typeof(Photon.Pun.PhotonView), typeof(Rigidbody), typeof(SuperArtillery), typeof(TurretController));
            var barrel = new GameObject("barrel", typeof(MeshRenderer)).transform;
            barrel.SetParent(prefab.transform, false);
            var gun = prefab.GetComponent<SuperArtillery>();
            Set(gun, "pitchTransform", barrel); Set(gun, "bulletPrefab", rocket);
            gun.shotsPerClip = 20;
            prefab.GetComponent<Rigidbody>().isKinematic = true;
            var tc = prefab.GetComponent<TurretController>();
            tc.baseStats = ScriptableObject.CreateInstance<AIStatsData>(); tc.baseStats.maxHp = 100;
            // The tree's only node does nothing.
            tc.behaviorTree = new BehaviorTree("t", null) { Root = new ActionNode("Idle", _ => { }) };
            Photon.Pun.PhotonNetwork.DefaultPool.ResourceCache["Turret"] = prefab;
            Assert.True(AIManager.SpawnTurret("Turret", Vector3.zero, Quaternion.identity));
            Tests.AI.A3_AgentTests.AgentPrefab("Target", AIType.small, new ActionNode("Idle", _ => { })).GetComponent<Rigidbody>().isKinematic = true;
            Assert.True(AIManager.SpawnNoLimit("Target", new Vector3(3, 0, 30)));
            var (shooter, target) = (TurretController.allTurrets[0], AIManager.allAis[1]);
            // The spawned agent is put on the opposite team from the turret, so it is a foe for
            // the rockets.
            shooter.team = 1; target.team = 2;
            EngineHost.Step(2);
            var art = shooter.GetComponent<SuperArtillery>();

            shooter.DoFire();
            var rocket1 = Object.FindObjectOfType<Rocket>();
            // A single shot adds 0.625 heat.
            Assert.Equal(0.625f, art.heat, 2);
            EngineHost.RunFor(1f);
            Assert.True(rocket1.transform.forward.x > 0.01f); // steering toward the target on its right
            Assert.True(rocket1.transform.position.z > 10f);
            Assert.Equal(0f, art.heat); // cooled at 1 a second

            int fired = 0;
            // Cooldown is checked before each DoFire. One step of cooling is small next to the
            // 0.625 each shot adds, so heat climbs until the gun locks.
            for (int i = 0; i < 8; i++) { if (!art.IsInCooldown()) fired++; shooter.DoFire(); EngineHost.Step(1); }
            Assert.Equal(7, fired); // 7 x 0.625 heat reaches 4 and locks the gun
            Assert.True(art.IsInCooldown());
            // Five seconds at 1 a second cools a heat near 4.4 all the way to 0.
            EngineHost.RunFor(5f);
            Assert.False(art.IsInCooldown()); // only once back at 0
            shooter.DoFire();
            // A shot after the cooldown adds the same 0.625, starting again from 0.
            Assert.Equal(0.625f, art.heat, 2);
        }
    }
}
