using Photon.Pun;
using UnityEngine;
using Xunit;
using G6 = Tests.Gameplay.G6_InputTests;

namespace Tests.Gameplay
{
    public class G7_ProjectileTests : EngineTest
    {
        public override void Dispose() { G6.Forget(); base.Dispose(); }

        static void Click() { Input.SetMouseButton(0, true); EngineHost.Step(1); Input.SetMouseButton(0, false); EngineHost.Step(1); }

        // The local player picks the gun up and waits out its time between shots.
        static PlayerCharacter Armed(WeaponFamily id, long stand = 0)
        {
            var pc = PlayerCharacter.localInstance;
            pc.CmdSetWeapon(id, stand);
            EngineHost.RunFor(1f);
            Assert.Equal(id, pc.CurrentWeapon.weaponId.id);
            return pc;
        }

        static void Wall(float y) { var w = new GameObject("wall", typeof(BoxCollider)); w.transform.position = new Vector3(0, y, 15); w.transform.localScale = new Vector3(10, 10, 1); }

        [Fact]
        public void G7_ZapGunChainsToBotsNearItsHit()
        {
            G6.Me();
            var zap = G6.Gun<ZapGun>(WeaponFamily.stunGun, null);
            zap.gameObject.AddComponent<LineRenderer>();
            zap.damage = 30; zap.chainRange = 3; zap.chainDamageGain = 0.5f; zap.gadgetItemData = ScriptableObject.CreateInstance<GadgetItemData>();
            var bots = new[] { G6.Enemy(new Vector3(1.5f, 0, 10)), G6.Enemy(new Vector3(3.5f, 0, 10)), G6.Enemy(new Vector3(0, 0, 16)) }; // the first off the line of fire
            var pc = Armed(WeaponFamily.stunGun);
            Click();
            Assert.Equal(new[] { 70f, 85f, 100f }, System.Array.ConvertAll(bots, b => b.hp)); // aim assist found the first; a chained neighbour at half; one out of reach
            Assert.Equal(4, pc.CurrentWeapon.shotsLeft);
            pc.CurrentWeapon.shotsLeft = 0; EngineHost.RunFor(1f);
            Click();
            Assert.Equal(70f, bots[0].hp); // empty: only a click
        }

        [Fact]
        public void G7_GrenadeBlowsUpAndRomanCandleHomes()
        {
            G6.Me();
            G6.Gun<GrenadeThrower>(WeaponFamily.grenade, G6.Projectile<Grenade>("Grenade", 1f));
            G6.Gun<HandHeldWeapon>(WeaponFamily.romanCandle, G6.Projectile<RomanCandle>("RomanCandle", 5f));
            var near = G6.Enemy(new Vector3(0, 0, 12)); var far = G6.Enemy(new Vector3(0, 0, 30));
            var pc = Armed(WeaponFamily.grenade);
            pc.CurrentWeapon.fireForce = 10; pc.CurrentWeapon.aimAssist = 0; // thrown straight, not lobbed at the bot
            Click();
            EngineHost.RunFor(0.5f);
            Assert.NotNull(Object.FindObjectOfType<Grenade>());
            EngineHost.RunFor(0.7f);
            Assert.Null(Object.FindObjectOfType<Grenade>());
            Assert.Equal((20f, 100f, 100f), (near.hp, far.hp, pc.hp)); // blown up 10 ahead: only the bot in reach

            far.rb.position = far.transform.position = new Vector3(12, 0, 20); near.rb.position = near.transform.position = new Vector3(0, 0, -12);
            Armed(WeaponFamily.romanCandle).CurrentWeapon.aimAssist = 0;
            Click();
            var c = Object.FindObjectOfType<RomanCandle>().transform;
            EngineHost.RunFor(0.5f);
            Assert.True(c.position.x > 2f && c.forward.x > 0.3f); // fired straight ahead, it turned toward the bot aside
        }

        // A rocket's blast burns and drains the foes in its reach, never the shooter's side; in free-for-all only the shooter is spared.
        [Fact]
        public void G7_RocketBlastBurnsFoesAndSparesItsSide()
        {
            var pc = G6.Me();
            Add<LightManager>(); Tests.Meta.M5_Tests.Ui<HUDEdgeEffectManager>(); Tests.Meta.M5_Tests.Ui<DeluxeTonemapper>(); GameStateManager.gameStarted = true; GameStateManager.gameState = GameState.destruction; // a match under way
            var rocket = G6.Projectile<Rocket>("Rocket", 5f).GetComponent<Rocket>();
            rocket.fireDamagePerSecond = 4; rocket.effectDuration = 4; rocket.hpSteal = 0.25f; // a fire, hp-steal rocket's stats
            G6.Gun<HandHeldWeapon>(WeaponFamily.bazooka, rocket.gameObject);
            var mode = ScoreManager.gameMode; ScoreManager.gameMode = GameMode.time_trial; // teams
            var foe = G6.Enemy(new Vector3(0, 0, 8)); var mate = G6.Enemy(new Vector3(2, 0, 8)); mate.team = pc.team;
            G1_Tests.Path(foe.transform, "OnFireFX");
            Armed(WeaponFamily.bazooka).CurrentWeapon.aimAssist = 0;
            pc.hp = 50;
            Click();
            EngineHost.RunFor(0.5f);
            Assert.Equal((20f, 100f), (foe.hp, mate.hp)); // blown up on the foe: its team mate untouched
            EngineHost.RunFor(4f);
            Assert.Equal((4f, 70f), (foe.hp, pc.hp)); // burnt 4 a second over the 4 s; the shooter given 80 x 0.25 back

            ScoreManager.gameMode = GameMode.death_match; rocket.hpSteal = 0; // free-for-all
            var go = new GameObject("other", typeof(SphereCollider)); go.SetActive(false); go.transform.position = new Vector3(2, 0, 0);
            var other = go.AddComponent<PlayerCharacter>(); other.photonView = go.AddComponent<PhotonView>(); other.photonView.OwnerActorNr = 9; // another player (of the same team number), run here
            other.rb = go.AddComponent<Rigidbody>(); other.rb.isKinematic = true; other.enabled = false; go.SetActive(true); other.hp = 100; other.livesLeft = 1; other.team = pc.team;
            PlayerCharacter.allPlayers.Add(other);
            var wall = new GameObject("wall", typeof(BoxCollider)).transform; wall.position = new Vector3(0, 0, 3); wall.localScale = new Vector3(10, 10, 1); // just ahead: the shooter in the blast too
            Click();
            EngineHost.RunFor(0.5f);
            Assert.Equal((20f, 70f), (other.hp, pc.hp)); // both in the blast: only the shooter spared
            GameStateManager.gameState = GameState.earlyMenus; ScoreManager.gameMode = mode;
        }

        [Fact]
        public void G7_BoomerangComesBackWithItsRound()
        {
            var boomerang = G6.Projectile<Boomerang>("Boomerang", 3f);
            boomerang.GetComponent<Boomerang>().weaponId = WeaponFamily.boomerang;
            G6.Me().gameObject.AddComponent<CapsuleCollider>(); // the body that catches it (its sphere ignores its own shots)
            G6.Gun<HandHeldWeapon>(WeaponFamily.potatoGun, boomerang);
            Wall(0);
            var pc = Armed(WeaponFamily.potatoGun);
            Click();
            var b = Object.FindObjectOfType<Boomerang>();
            Assert.Equal(4, pc.CurrentWeapon.shotsLeft);
            EngineHost.RunFor(0.5f);
            Assert.True(b.rb.velocity.z < -20f); // hit the wall head-on: on its way back
            EngineHost.RunFor(0.5f);
            Assert.True(b == null); // caught, and its round refunded
            Assert.Equal(5, pc.CurrentWeapon.shotsLeft);
        }

        [Fact]
        public void G7_GrapplingHookPullsThePlayer()
        {
            G6.Me();
            GameStateManager.instance.lineMaterialGrapplingHook = new Material((Shader)null);
            G6.Gun<GrapplingHookGun>(WeaponFamily.grapplingHook, G6.Projectile<GrapplingHook>("GrapplingHook", 20f)).gameObject.AddComponent<AudioSource>();
            Wall(1.6f);
            var pc = Armed(WeaponFamily.grapplingHook);
            pc.rb.useGravity = true; // (the rope takes gravity off)
            Click();
            var h = Object.FindObjectOfType<GrapplingHook>();
            EngineHost.RunFor(1f);
            Assert.True(h.IsStuck && pc.rb.velocity.z > 5f); // stuck in the wall, reeling in
            EngineHost.RunFor(2f);
            Assert.True(h == null); // let go near the wall
            Assert.True(pc.transform.position.z > 10f); // (this physics has no solid response: it sails on)
        }

        [Fact]
        public void G7_JetpackLiftsItsWearer()
        {
            var pc = G6.Me();
            pc.rb.useGravity = true;
            SaveLoadManager.weaponPrefabs[(int)WeaponFamily.jetpack] = EngineHost.CreatePrefab("Jetpack", typeof(Jetpack));
            pc.CmdSetJetpack(true);
            EngineHost.Step(2);
            Assert.True(pc.hasJetpack);
            Input.SetKey(KeyCode.Space, true); EngineHost.Step(1); // a jump
            pc.currentJetpack.FireStart(); // as the held key does once airborne (the ground probe that tells so is not in the code)
            EngineHost.RunFor(1f);
            Assert.Equal(6f, pc.rb.velocity.y, 0); // held at a steady climb
            Input.SetKey(KeyCode.Space, false); EngineHost.Step(1);
            Assert.False(pc.currentJetpack.isOn); // let go: off
            EngineHost.RunFor(1f);
            Assert.True(pc.rb.velocity.y < -3f);
        }

        [Fact]
        public void G7_WhirlerTopRollsToThePlayerAndBlowsUp()
        {
            var pc = G6.Me();
            var top = EngineHost.CreatePrefab("WhirlerExplodingTop", typeof(PhotonView), typeof(Rigidbody), typeof(SphereCollider), typeof(Pathfinding.Seeker), typeof(MeshRenderer), typeof(ExplodingTop));
            top.GetComponent<MeshRenderer>().material = new Material((Shader)null); top.tag = "Top";
            PhotonNetwork.DefaultPool.ResourceCache[top.name] = top;
            var whirler = G6.Enemy(new Vector3(0, 0, 16));
            Add<LightManager>(); Tests.Meta.M5_Tests.Ui<HUDEdgeEffectManager>(); Tests.Meta.M5_Tests.Ui<DeluxeTonemapper>(); GameStateManager.gameStarted = true; // a match under way
            var gravity = Physics.gravity; Physics.gravity = Vector3.zero; // (no floor in this physics: it rolls level)
            try
            {
                whirler.ShootTopAt(pc); // thrown by the boss's attack
                var t = Object.FindObjectOfType<ExplodingTop>().transform;
                EngineHost.RunFor(1f);
                Assert.True(t.position.z < 17.5f); // rolling toward where the player stood
                for (int i = 0; i < 14 && t; i++) EngineHost.RunFor(1f); // seeks the spot, then a 3 s fuse
                Assert.True(t == null);
                Assert.Equal((80f, 100f), (pc.hp, whirler.hp)); // blown up near the player: the boss out of reach
                var host = PhotonServer.AddPlayer("host"); // a top of another client's: its owner's explosion reaches this one
                var other = PhotonServer.InstantiateFor(host, top.name, pc.transform.position + Vector3.forward, Quaternion.identity, new object[] { whirler.id, pc.playerId, 1f });
                PhotonServer.SendRpc(host, other.GetComponent<PhotonView>(), "DoExplosion", true); EngineHost.Step(2);
                Assert.Equal(60f, pc.hp); // the blast hits the player here
            }
            finally { Physics.gravity = gravity; }
        }

        [Fact]
        public void G7_CatapultLaunchesTheBlockBehindIt()
        {
            G6.Me();
            Tests.Meta.M6_Tests.ResetCatalog(); GameStateManager.gameState = GameState.destruction; // in play
            var cm = new GameObject("cm"); cm.AddComponent<PhotonView>(); cm.AddComponent<ConstructionManager>();
            foreach (var t in new[] { VoxelType.catapult, VoxelType.blockRed }) G8_Tests.Meta(t, false, u.VoxelDynamics.mixed);
            u.VoxelLevel.voxels = new VoxelData[1];
            var stand = G8_SpecialBlockTests.Placed<CatapultVoxel>(VoxelType.catapult, new Vector3(0, 0, 3), 1); // the catapult standing in the level
            var block = G8_SpecialBlockTests.Placed<VoxelData>(VoxelType.blockRed, new Vector3(1, 0, 1), 2);
            var far = G8_SpecialBlockTests.Placed<VoxelData>(VoxelType.blockRed, new Vector3(0, 0, -8), 3);
            G1_Tests.Path(G6.Gun<Catapult>(WeaponFamily.catapult, null).transform, "CatapultA/CR_SPOON");
            var w = (Catapult)Armed(WeaponFamily.catapult, 1).CurrentWeapon; // taken from the stand
            Assert.False(stand.gameObject.activeSelf);
            Input.SetMouseButton(0, true); EngineHost.Step(2);
            Assert.Equal(block.gameObject, w.ammo); // the block behind, held on the spoon
            Assert.False(block.GetComponent<Collider>().enabled);
            Input.SetMouseButton(0, false); EngineHost.Step(2);
            Assert.Null(w.ammo);
            Assert.True(block.rb.velocity.z > 25f && block.GetComponent<Collider>().enabled); // launched ahead
            Assert.Null(far.rb); // out of its reach: left in place
            GameStateManager.gameState = GameState.earlyMenus;
        }
    }
}
