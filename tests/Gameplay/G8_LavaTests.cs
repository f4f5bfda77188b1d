using Photon.Pun;
using UnityEngine;
using Xunit;

namespace Tests.Gameplay
{
    public class G8_LavaTests : EngineTest
    {
        public override void Dispose() { G6_InputTests.Forget(); PhotonNetwork.PrefabPool = null; SingleMonoBehaviour<u.PhotonPool>.instance = null; GameStateManager.gameState = GameState.earlyMenus; base.Dispose(); }

        [Fact]
        public void G8_LavaSetsPlayersAndBlocksOnFire()
        {
            Tests.AI.A3_AgentTests.JoinRoom();
            var cm = new GameObject("cm"); cm.AddComponent<PhotonView>(); cm.AddComponent<ConstructionManager>();
            GameStateManager.gameState = GameState.destruction; GameStateManager.gameStarted = true; Add<LightManager>(); u.VoxelLevel.voxels = new VoxelData[1];
            G8_Tests.Meta(VoxelType.blockRed, false, u.VoxelDynamics.dynamic);
            var pool = new GameObject("Pool"); pool.SetActive(false); var pp = pool.AddComponent<u.PhotonPool>(); // the game's pool keeps the fire effect's name
            pp.prefabs = new(); pp.pooledPrefabs = new() { EngineHost.CreatePrefab("FX_BlockFire", typeof(PhotonView), typeof(ParticleSystem)) }; SingleMonoBehaviour<u.PhotonPool>.instance = null; pool.SetActive(true);
            var lava = new GameObject("lava"); lava.AddComponent<BoxCollider>().isTrigger = true; lava.GetComponent<BoxCollider>().size = new Vector3(10, 2, 10);
            var burn = lava.AddComponent<LavaDamage>();
            Assert.False(burn.enabled); // idle until something falls in

            // a loose crate dropped in burns at 20 per second and keeps burning 3 s after it is pulled out
            var crate = G8_SpecialBlockTests.Placed<VoxelData>(VoxelType.blockRed, new Vector3(30, 0, 0), 1);
            var rb = crate.gameObject.AddComponent<Rigidbody>(); rb.useGravity = false; rb.isKinematic = true;
            rb.position = crate.transform.position = new Vector3(2, 0, 0);
            EngineHost.RunFor(1f);
            Assert.True(burn.enabled);
            var fire = crate.transform.Find("FX_BlockFire").gameObject;
            Assert.Equal(0, fire.GetComponent<PhotonView>().ViewID); // this client's own fire, not a networked copy
            Assert.InRange(crate.currentDurability, 78f, 81f);
            rb.position = crate.transform.position = new Vector3(30, 0, 0);
            EngineHost.RunFor(4f);
            var left = crate.currentDurability; Assert.InRange(left, 18f, 30f);
            Assert.Null(crate.transform.Find("FX_BlockFire")); Assert.False(fire.activeSelf); // put out, back in the pool
            EngineHost.RunFor(1f);
            Assert.Equal(left, crate.currentDurability);

            // a fixed block dipped in, pulled out and dipped again before it is put out burns on in the lava
            G8_Tests.Meta(VoxelType.blockBlue, false, u.VoxelDynamics.kinematic);
            var box = G8_SpecialBlockTests.Placed<VoxelData>(VoxelType.blockBlue, new Vector3(30, 0, 0), 2); var rb2 = box.gameObject.AddComponent<Rigidbody>(); rb2.isKinematic = true;
            foreach (var (x, t) in new[] { (2, 0.5f), (30, 1f), (2, 2.5f) }) { rb2.position = box.transform.position = new Vector3(x, 0, 0); EngineHost.RunFor(t); }
            Assert.Same(fire, box.transform.Find("FX_BlockFire").gameObject); Assert.True(fire.activeSelf); // the pooled fire reused

            // a player walking in catches fire (one hit a second), and burns out 3 s after leaving
            var pc = G8_SpecialBlockTests.Player(new Vector3(-2, 0, 0));
            var flames = G1_Tests.Path(pc.transform, "OnFireFX");
            EngineHost.RunFor(1.1f);
            Assert.True(flames.activeSelf);
            Assert.Equal(80, pc.hp);
            pc.rb.position = new Vector3(-30, 0, 0);
            EngineHost.RunFor(5f);
            Assert.False(flames.activeSelf);
            Assert.InRange(pc.hp, 20, 40);
        }
    }
}
