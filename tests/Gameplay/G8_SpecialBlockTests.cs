using System.Linq;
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

        [Fact]
        public void G8_PairedPortalsAndPlatformsLinkOnPlacement()
        {
            World();
            Grid.voxelOrigin = 0; PathUpdateManager.nodeLinks.Clear();
            ConstructionManager.firstPlacedPortal = null; ConstructionManager.firstPlacedMovingPlatform = null; ConstructionManager.placeholderBlock = null;
            GameStateManager.gameState = GameState.construction;
            foreach (var t in new[] { VoxelType.portal, VoxelType.movingPlatform }) G8_Tests.Meta(t, true, u.VoxelDynamics.kinematic);
            var root = new GameObject("level").transform;
            T Built<T>(VoxelType t, Vector3 pos, long id) where T : VoxelData
            {
                var vd = Placed<T>(t, pos, id); vd.transform.SetParent(root, true);
                vd.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null); vd.OnPlaced(); return vd; // as ConstructionManager places it
            }
            var a = Built<PortalVoxelData>(VoxelType.portal, new Vector3(0, 1, 0), 1);
            Assert.Same(a, ConstructionManager.firstPlacedPortal); // waits for its other end
            var b = Built<PortalVoxelData>(VoxelType.portal, new Vector3(30, 1, 0), 2);
            Assert.True(a._otherPortal == b && b._otherPortal == a && ConstructionManager.firstPlacedPortal == null);
            Assert.Equal(PortalVoxelData.colorSecondPortal, b.GetComponent<Renderer>().material.color);
            var p1 = Built<MovingPlatformVoxel>(VoxelType.movingPlatform, new Vector3(0, 5, 10), 3);
            var p2 = Built<MovingPlatformVoxel>(VoxelType.movingPlatform, new Vector3(8, 5, 10), 4);
            var lone = Built<MovingPlatformVoxel>(VoxelType.movingPlatform, new Vector3(0, 5, 40), 5); // no partner yet
            Assert.Equal(MovingPlatformVoxel.colorFirstPlatform, p1.GetComponent<Renderer>().material.color); // the first placed drives
            Assert.Equal(MovingPlatformVoxel.colorSecondPlatform, p2.GetComponent<Renderer>().material.color);
            Assert.Same(lone, ConstructionManager.firstPlacedMovingPlatform);

            GameStateManager.gameState = GameState.destruction;
            foreach (var v in new VoxelData[] { a, b, p1, p2, lone }) v.ModeChanged(GameState.construction);
            foreach (var c in new[] { a, b }) c.GetComponent<BoxCollider>().isTrigger = true;
            Assert.Single(PathUpdateManager.nodeLinks); // one path link per pair
            Assert.False(p2.gameObject.activeSelf || lone.gameObject.activeSelf); // partners and loose platforms hide in play
            Assert.True(p1.rb.isKinematic);

            // the driver slides to its partner and back (2 units/s, on the server clock)
            var xs = new System.Collections.Generic.List<float>();
            for (int i = 0; i < 20; i++) { EngineHost.RunFor(0.5f); xs.Add(p1.transform.position.x); }
            Assert.InRange(xs.Max(), 7.5f, 8.01f); Assert.InRange(xs.Min(), -0.01f, 0.5f);

            // a body falling into a portal comes out at the other end, and not straight back
            var go = new GameObject("crate"); go.transform.position = new Vector3(0, 3, 0); go.AddComponent<BoxCollider>();
            var rb = go.AddComponent<Rigidbody>(); rb.velocity = new Vector3(0, -10, 0);
            EngineHost.Step(10);
            Assert.InRange(rb.position.x, 29f, 31f);
            PathUpdateManager.nodeLinks.Clear(); ConstructionManager.firstPlacedMovingPlatform = null;
            ScoreManager.gameMode = GameMode.destruction; GameStateManager.gameStarted = false;
        }

        [Fact]
        public void G8_LootPickupMagnetAndFloaterBlocks()
        {
            World();
            Add<RandomLootGroupManager>();
            foreach (var t in new[] { VoxelType.loot, VoxelType.jetpack, VoxelType.magnet, VoxelType.blockRed }) G8_Tests.Meta(t, false, u.VoxelDynamics.kinematic);
            G8_Tests.Meta(VoxelType.floater, false, u.VoxelDynamics.kinematic);
            // a chest as its prefab has it: an animated lid and an open effect
            var chestGo = new GameObject("loot(Clone)") { layer = Layer.dynamicCube }; chestGo.SetActive(false);
            new GameObject("lid", typeof(Animator)).transform.SetParent(chestGo.transform, false);
            new GameObject("OpenFX", typeof(ParticleSystem)).transform.SetParent(chestGo.transform, false);
            var chest = chestGo.AddComponent<LootVoxelData>(); chest.voxelType = VoxelType.loot; chest.SetId(1);
            chestGo.AddComponent<BoxCollider>().isTrigger = true;
            chest.loot = new[] { EngineHost.CreatePrefab("coin", typeof(Rigidbody), typeof(SphereCollider)) }; chest.lootForTimeTrial = chest.loot;
            chestGo.SetActive(true);
            u.VoxelLevel.voxels = new VoxelData[] { null, chest };
            int Coins() => Object.FindObjectsOfType<Rigidbody>().Count(r => r.name.StartsWith("coin"));
            var pc = Player(new Vector3(0, 0, 0.8f)); // walks into the chest
            EngineHost.Step(2);
            Assert.Equal(1, Coins());
            Assert.True(GameObject.Find("OpenFX").activeSelf); // the effect stays in the world
            chest.TakeDamage(10, WeaponFamily.bazooka, chest.transform.position, true);
            Assert.Equal(1, Coins()); // closed for 30 s
            EngineHost.RunFor(31f);
            chest.TakeDamage(10, WeaponFamily.bazooka, chest.transform.position, true);
            Assert.Equal(2, Coins());

            // a pickup swaps its solid box for a friendlier 1.5-unit trigger in play; a jetpack is put on at a touch
            var jet = Placed<PickupVoxel>(VoxelType.jetpack, new Vector3(20, 0, 0), 2);
            jet.gameObject.layer = Layer.pickup; u.VoxelLevel.voxels = new VoxelData[] { null, chest, jet };
            jet.transform.localScale = Vector3.one * 0.5f;
            jet.ModeChanged(GameState.construction);
            var prefabs = SaveLoadManager.weaponPrefabs; SaveLoadManager.weaponPrefabs = new GameObject[256];
            SaveLoadManager.weaponPrefabs[((WeaponId)WeaponFamily.jetpack).data] = EngineHost.CreatePrefab("jetpack", typeof(Jetpack));
            G1_Tests.Path(pc.transform, "Avatar_Mesh/Avatar_Animator/GR_CHEST/Jetpack_Offset"); // where the avatar carries it
            EngineHost.Step(1);
            Assert.Equal(3f, jet.GetComponent<SphereCollider>().radius);
            Assert.Null(jet.GetComponent<BoxCollider>());
            Assert.Contains(jet, PickupVoxel.all);
            pc.rb.position = new Vector3(21.2f, 0, 0);
            EngineHost.Step(2);
            Assert.True(pc.hasJetpack); SaveLoadManager.weaponPrefabs = prefabs;
            Assert.False(jet.gameObject.activeSelf);
            Assert.DoesNotContain(jet, PickupVoxel.all);

            // a magnet pulls only in play
            var magnet = Placed<MagnetVoxelData>(VoxelType.magnet, new Vector3(40, 0, 0), 3);
            var field = magnet.gameObject.AddComponent<SphereCollider>(); field.isTrigger = true;
            magnet.ModeChanged(GameState.construction);
            Assert.True(field.enabled && magnet.GetComponent<BoxCollider>().enabled);
            GameStateManager.gameState = GameState.construction;
            magnet.ModeChanged(GameState.destruction);
            Assert.False(field.enabled);
            GameStateManager.gameState = GameState.destruction;

            // a balloon rises at 4 units/s and pops on a block above it
            var balloon = Placed<FloaterVoxelData>(VoxelType.floater, new Vector3(60, 0, 0), 4);
            var roof = Placed<VoxelData>(VoxelType.blockRed, new Vector3(60, 20, 0), 5);
            u.VoxelLevel.voxels = new VoxelData[] { null, chest, jet, magnet, balloon, roof };
            Assert.Equal(Layer.dynamicCube, balloon.gameObject.layer);
            balloon.ModeChanged(GameState.construction); EngineHost.Step(1);
            Assert.Null(balloon.rb); // held in place until knocked or grabbed
            balloon.TakeDamage(1, WeaponFamily.none, balloon.transform.position);
            EngineHost.RunFor(3f);
            Assert.InRange(balloon.rb.velocity.y, 3.6f, 4.01f); // nears 4 whatever its mass
            EngineHost.RunFor(4f);
            Assert.False(balloon.gameObject.activeSelf);
            ScoreManager.gameMode = GameMode.destruction; GameStateManager.gameStarted = false; PickupVoxel.all.Clear();
        }
    }
}
