using System.Linq;
using Photon.Pun;
using UnityEngine;
using Xunit;
using static Tests.Gameplay.G8_SpecialBlockTests;

namespace Tests.Gameplay
{
    public class G8_PlayStartBlockTests : EngineTest
    {
        // Play starts: a remover hides the block below it and itself, half blocks flatten their colliders, a gauntlet
        // spawner sends enemies (never more than its cap alive), a dash block drives the player on it, and catapult ammo
        // blows up only when launched.
        [Fact]
        public void G8_PlayStartRemovesFlattensSpawnsDashesAndBlowsUpAmmo()
        {
            Tests.AI.A3_AgentTests.JoinRoom(); Tests.Meta.M6_Tests.ResetCatalog();
            var cm = new GameObject("cm"); cm.AddComponent<PhotonView>(); cm.AddComponent<ConstructionManager>();
            foreach (var t in new[] { VoxelType.blockRed, VoxelType.removerPC, VoxelType.waterH3x3, VoxelType.marbleH3x3_gray, VoxelType.spawnGauntlet, VoxelType.dash, VoxelType.ammoFire })
                G8_Tests.Meta(t, false, u.VoxelDynamics.kinematic);
            u.VoxelLevel.voxels = new VoxelData[1];
            u.VoxelStruct.level = new u.VoxelStruct[2]; u.VoxelStruct.level[1].c = new u.int3s(60, 1, 0); // the ammo's place in the level
            var under = Placed<VoxelData>(VoxelType.blockRed, new Vector3(0, 1, 0)); var aside = Placed<VoxelData>(VoxelType.blockRed, new Vector3(4, 1, 0));
            under.gameObject.layer = aside.gameObject.layer = Layer.kinematicCube;
            var remover = Placed<RemoverBlock>(VoxelType.removerPC, new Vector3(0, 3, 0));
            var slab = Placed<HalfHeightVoxel>(VoxelType.marbleH3x3_gray, new Vector3(10, 1, 0));
            var flipped = Placed<HalfHeightVoxel>(VoxelType.marbleH3x3_gray, new Vector3(14, 1, 0)); flipped.transform.rotation = Quaternion.Euler(180, 0, 0);
            var pool = Placed<HalfHeightVoxel>(VoxelType.waterH3x3, new Vector3(20, 1, 0));
            var enemy = PhotonNetwork.DefaultPool.ResourceCache["Baddie"] = EngineHost.CreatePrefab("Baddie", typeof(PhotonView));
            var gauntlet = Placed<SpawnGauntletVoxel>(VoxelType.spawnGauntlet, new Vector3(30, 1, 0)); gauntlet.prefabs = new[] { enemy }; gauntlet.maxSpawned = 1;
            var dash = Placed<DashVoxel>(VoxelType.dash, new Vector3(40, 1, 0)); dash.gameObject.layer = Layer.kinematicCube;
            var ammo = Placed<CatapultAmmoVoxel>(VoxelType.ammoFire, new Vector3(60, 1, 0), 1);
            var crate = Placed<VoxelData>(VoxelType.blockRed, new Vector3(62.5f, 1, 0)).gameObject.AddComponent<Rigidbody>(); crate.useGravity = false;
            new GameObject("cam", typeof(Camera), typeof(CameraManager)).transform.position = new Vector3(60, 1, 20); // looking away: no blast effect drawn
            GameStateManager.gameState = GameState.destruction;
            var errs = G11_Tests.Errors();
            foreach (var v in new VoxelData[] { under, aside, remover, slab, flipped, pool, gauntlet, dash, ammo }) v.ModeChanged(GameState.construction);
            Assert.Equal((false, false, true), (under.gameObject.activeSelf, remover.gameObject.activeSelf, aside.gameObject.activeSelf));
            BoxCollider Box(VoxelData v) => v.GetComponent<BoxCollider>();
            Assert.Equal((new Vector3(2, 0.75f, 2), -0.625f, 0.625f, new Vector3(6, 0.75f, 6)), (Box(slab).size, Box(slab).center.y, Box(flipped).center.y, Box(pool).size)); // lower, upper half; a 3x3 slab

            var me = PlayerCharacter.localInstance = Player(new Vector3(40, 2.4f, 0)); // standing on the dash block
            EngineHost.RunFor(0.5f);
            Assert.InRange(me.rb.velocity.z, 5f, 21f); // driven along the block's forward, toward dash speed

            ammo.TakeDamage(500, WeaponFamily.bazooka, ammo.transform.position); // knocked out unlaunched: back a second later
            Assert.Equal((false, Vector3.zero), (ammo.gameObject.activeSelf, crate.velocity));
            EngineHost.RunFor(1.2f);
            ammo.FiredFromCatapult(); // as the catapult does on launch: one hit breaks it, and it blows up
            EngineHost.Step(1);
            Assert.Equal((true, true, 1), (ammo.gameObject.activeSelf, ammo.firedFromCatapult, ammo.currentDurability));
            ammo.TakeDamage(5, WeaponFamily.bazooka, ammo.transform.position);
            EngineHost.Step(2);
            Assert.Equal((true, false), (crate.velocity.x > 1f, ammo.firedFromCatapult));

            GameObject[] Baddies() => Object.FindObjectsOfType<PhotonView>().Select(p => p.gameObject).Where(g => g.name.StartsWith("Baddie") && g.activeInHierarchy).ToArray();
            EngineHost.RunFor(10f);
            Assert.Equal(new Vector3(30, 3, 0), Assert.Single(Baddies()).transform.position); // on top of the spawner
            EngineHost.RunFor(12f);
            var first = Assert.Single(Baddies()); // at its cap
            first.SetActive(false); // defeated: a new one comes
            EngineHost.RunFor(12f);
            Assert.Single(Baddies());

            GameStateManager.gameState = GameState.construction; // back to building: the remover shows again
            remover.ModeChanged(GameState.destruction);
            Assert.True(remover.gameObject.activeSelf);
            Assert.Empty(errs);
        }

        public override void Dispose() { PlayerCharacter.localInstance = null; GameStateManager.gameState = GameState.earlyMenus; u.VoxelLevel.voxels = new VoxelData[0]; base.Dispose(); }
    }
}
