/*
 * Checks, in a destruction match, that a pellet fired by the local player chips a plain block and
 * marks that player as its last hitter, and that a popup target takes a hit only once its shutter
 * is up. Each shot is spawned through the Photon pool from a prefab cached under its name, with
 * the shooter's id in its instantiation data. The engine is then stepped so physics carries the
 * shot into its target.
 */
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace Tests.Gameplay
{
    public class G7_BulletTests : EngineTest
    {
        /// <summary>
        /// Calls the input tests' Forget and puts the game state back to menus, since this test
        /// leaves a match running in static state.
        /// </summary>
        public override void Dispose() { G6_InputTests.Forget(); GameStateManager.gameState = GameState.earlyMenus; base.Dispose(); }

        [Fact]
        public void G7_PlayersBulletsChipBlocksAndDropPopupTargets()
        {
            var me = G6_InputTests.Me();
            var cm = new GameObject("cm"); cm.AddComponent<PhotonView>(); cm.AddComponent<ConstructionManager>();
            GameStateManager.gameState = GameState.destruction; GameStateManager.gameStarted = true; u.VoxelLevel.voxels = new VoxelData[1];
            G8_Tests.Meta(VoxelType.blockRed, false, u.VoxelDynamics.kinematic);
            // The pellet is put on the bullet layer with 30 damage per shot, and cached under
            // "Pellet" so PhotonNetwork.Instantiate can find it by name.
            var pellet = G6_InputTests.Projectile<Bullet>("Pellet", 10); pellet.layer = Layer.bullet; pellet.GetComponent<Bullet>().damagePerShot = 30;
            PhotonNetwork.DefaultPool.ResourceCache["Pellet"] = pellet;
            // The shooter's player id goes first in the instantiation data, and lastHitBy is
            // checked against it below. The body is also given the 20-unit forward velocity
            // directly.
            Bullet Shoot(Vector3 from) { var b = PhotonNetwork.Instantiate("Pellet", from, Quaternion.identity, 0, new object[] { me.playerId, Vector3.forward * 20, null }).GetComponent<Bullet>(); b.rb.velocity = Vector3.forward * 20; return b; }

            var crate = G8_SpecialBlockTests.Placed<VoxelData>(VoxelType.blockRed, new Vector3(30, 1, 10), 1);
            Shoot(new Vector3(30, 1, 6));
            EngineHost.Step(10);
            Assert.Equal(me.playerId, crate.lastHitBy);
            Assert.InRange(crate.currentDurability, 1f, 70f); // the shot's 30, and the knock

            // a popup target counts only hits on its raised shutter
            var popup = G8_SpecialBlockTests.Placed<PopupVoxel>(VoxelType.blockRed, new Vector3(60, 1, 10), 2);
            var shutter = new GameObject("target"); shutter.SetActive(false); shutter.transform.SetParent(popup.transform, false); shutter.AddComponent<BoxCollider>().size = Vector3.one * 2; popup.gameObject.AddComponent<Rigidbody>().isKinematic = true; // (its body carries the shutter)
            // Reading Random.value and then reseeding to 3 gives the delay, up to 30 s, that a
            // draw from the same seed yields. Running for that delay plus 3 s waits past it.
            Random.InitState(3); var delay = 30f * Random.value; Random.InitState(3);
            popup.ModeChanged(GameState.construction);
            EngineHost.RunFor(delay + 3f);
            Assert.True(shutter.activeSelf);
            Shoot(new Vector3(60, 2.8f, 6)); // over the block, into the raised shutter
            EngineHost.Step(10);
            Assert.Equal(me.playerId, popup.lastHitBy);
            // Either state passes, since ten steps after the hit the popup may still be dying or
            // may already be deactivated.
            Assert.True(popup.isDying || !popup.gameObject.activeSelf);
        }
    }
}
