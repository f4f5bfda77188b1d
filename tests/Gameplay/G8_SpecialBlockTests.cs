using Photon.Pun;
using UnityEngine;
using Xunit;

namespace Tests.Gameplay
{
    public class G8_SpecialBlockTests : EngineTest
    {
        // A player as the avatar prefab has it, owned by this client.
        internal static PlayerCharacter Player(Vector3 pos)
        {
            var go = new GameObject("pc") { layer = Layer.player }; go.SetActive(false);
            var pc = go.AddComponent<PlayerCharacter>(); pc.photonView = go.AddComponent<PhotonView>();
            pc.photonView.OwnerActorNr = PhotonNetwork.LocalPlayer.ActorNumber;
            pc.rb = go.AddComponent<Rigidbody>(); pc.rb.useGravity = false; go.AddComponent<SphereCollider>();
            var bar = new GameObject("bar"); bar.SetActive(false); pc.healthbar = bar.AddComponent<HealthbarBillboard>();
            foreach (var n in new[] { "Avatar_Mesh/Avatar_Animator", "InvulnBuffFX" }) G1_Tests.Path(go.transform, n);
            go.transform.Find("Avatar_Mesh/Avatar_Animator").gameObject.AddComponent<Animator>();
            Set(pc, "atlasedMesh", G1_Tests.Path(go.transform, "Avatar_Mesh/Body", typeof(SkinnedMeshRenderer)).GetComponent<SkinnedMeshRenderer>());
            go.transform.position = pos; go.SetActive(true);
            pc.hp = pc.maxHp = 100; pc.livesLeft = 3;
            return pc;
        }

        internal static T Placed<T>(VoxelType t, Vector3 pos, long id = 0) where T : VoxelData
        {
            var go = new GameObject(t + "(Clone)") { layer = Layer.dynamicCube }; go.SetActive(false);
            var vd = go.AddComponent<T>(); vd.voxelType = t; vd.SetId(id); go.AddComponent<BoxCollider>().size = Vector3.one * 2;
            go.transform.position = pos; go.SetActive(true);
            if (id > 0) { UGen.Resize(ref u.VoxelLevel.voxels, (int)System.Math.Max(id + 1, u.VoxelLevel.voxels.Length)); u.VoxelLevel.voxels[id] = vd; } // as the level loader registers it
            return vd;
        }

        static void World()
        {
            Tests.AI.A3_AgentTests.JoinRoom();
            var cm = new GameObject("cm"); cm.AddComponent<PhotonView>(); cm.AddComponent<ConstructionManager>();
            GameStateManager.gameState = GameState.destruction; GameStateManager.gameStarted = true;
            ScoreManager.gameMode = GameMode.death_match;
            u.VoxelLevel.voxels = new VoxelData[1];
            Add<DynamiteDestructionQueue>(); Add<LightManager>(); new GameObject("cam", typeof(Camera), typeof(CameraManager)); // the scene's
        }

        [Fact]
        public void G8_HazardBlocksHurtWhatTouchesThem()
        {
            World();
            foreach (var t in new[] { VoxelType.poisonH3x3, VoxelType.shocker, VoxelType.dynamite, VoxelType.blockRed }) G8_Tests.Meta(t, false, u.VoxelDynamics.kinematic);
            var poison = Placed<PoisonVoxel>(VoxelType.poisonH3x3, new Vector3(0, 0, 0), 1);
            var pc = Player(new Vector3(0, 1.3f, 0)); // standing on it
            EngineHost.Step(2);
            Assert.Equal(2, pc.livesLeft); // touching poison kills outright

            // a shocker's sparks kill and throw every player within 9 units, and leave a bolt to each
            var shocker = Placed<ShockerVoxelData>(VoxelType.shocker, new Vector3(40, 0, 0), 2);
            Set(shocker, "lightningPrefab", EngineHost.CreatePrefab("bolt", typeof(LineRenderer), typeof(LightningBolt)));
            Set(shocker, "deltaVelocity", 10f);
            var near = Player(new Vector3(44, 0, 0)); var far = Player(new Vector3(60, 0, 0));
            EngineHost.Step(1);
            shocker.lastHitBy = 7;
            shocker.TakeDamage(500, WeaponFamily.bazooka, shocker.transform.position);
            EngineHost.Step(1);
            Assert.Equal((false, 2, 3), (shocker.gameObject.activeSelf, near.livesLeft, far.livesLeft));
            Assert.True(near.rb.velocity.x > 0 && near.rb.velocity.y > 0);
            Assert.NotNull(Object.FindObjectOfType<LightningBolt>().target);

            // dynamite queues its blast, which breaks blocks around it a frame or two later (behind the camera: no effect drawn)
            var dyn = Placed<DynamiteVoxelData>(VoxelType.dynamite, new Vector3(80, 0, -40), 3);
            var crate = Placed<VoxelData>(VoxelType.blockRed, new Vector3(83, 0, -40), 4);
            EngineHost.Step(1);
            dyn.TakeDamage(500, WeaponFamily.bazooka, dyn.transform.position);
            Assert.Single(SingleMonoBehaviour<DynamiteDestructionQueue>.instance.explosionQueue);
            EngineHost.Step(3);
            Assert.Empty(SingleMonoBehaviour<DynamiteDestructionQueue>.instance.explosionQueue);
            Assert.False(dyn.gameObject.activeSelf);
            Assert.Equal(50, crate.currentDurability);
            ScoreManager.gameMode = GameMode.destruction; GameStateManager.gameStarted = false; Tests.AI.A3_AgentTests.ClearPopups();
        }
    }
}
