/*
 * Engine-level tests for the special voxel blocks: hazards, paired portals and moving platforms,
 * loot chests, pickups, magnets, balloons, regrowing hedges, setting and team blocks, spawners,
 * capsule flowers, kiosks, and the outpost, commons and quick-play portals. Each test calls World
 * first to reset the static registries and enter destruction mode, then builds blocks with Placed
 * and players with Player, and steps the engine to see what the block does. Placed also registers
 * a block in u.VoxelLevel.voxels under its id, which is where other code looks blocks up. Dispose
 * puts back the static state these tests change, so later tests start clean.
 */
using System.Linq;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace Tests.Gameplay
{
    /// <summary>
    /// Player and Placed are internal static so the lava and play-start tests can build their
    /// players and blocks the same way.
    /// </summary>
    public class G8_SpecialBlockTests : EngineTest
    {
        // A player as the avatar prefab has it, owned by this client.
        internal static PlayerCharacter Player(Vector3 pos)
        {
            // The object stays inactive while its parts are added, so the components' Awake and
            // OnEnable only run at activation, once every field below is filled in.
            var go = new GameObject("pc") { layer = Layer.player }; go.SetActive(false);
            var pc = go.AddComponent<PlayerCharacter>(); pc.photonView = go.AddComponent<PhotonView>();
            // Giving the view the local player's actor number makes this client its owner, so the
            // character runs its local-player logic.
            pc.photonView.OwnerActorNr = PhotonNetwork.LocalPlayer.ActorNumber;
            // Gravity is off so the player stays where it is put until a test moves pc.rb or a
            // block pushes it.
            pc.rb = go.AddComponent<Rigidbody>(); pc.rb.useGravity = false; go.AddComponent<SphereCollider>();
            var bar = new GameObject("bar"); bar.SetActive(false); pc.healthbar = bar.AddComponent<HealthbarBillboard>();
            // Path builds these child chains; the next line finds the animator object through one
            // of them, which only works because Path created it.
            foreach (var n in new[] { "Avatar_Mesh/Avatar_Animator", "InvulnBuffFX" }) G1_Tests.Path(go.transform, n);
            go.transform.Find("Avatar_Mesh/Avatar_Animator").gameObject.AddComponent<Animator>();
            // The body's SkinnedMeshRenderer is stored in the non-public atlasedMesh field through
            // Set.
            Set(pc, "atlasedMesh", G1_Tests.Path(go.transform, "Avatar_Mesh/Body", typeof(SkinnedMeshRenderer)).GetComponent<SkinnedMeshRenderer>());
            go.transform.position = pos; go.SetActive(true);
            // Three lives let the tests count one death as livesLeft going from 3 to 2.
            pc.hp = pc.maxHp = 100; pc.livesLeft = 3;
            return pc;
        }

        /// <summary>
        /// Builds an active voxel of component type T with a 2-unit box collider. With id 0 the
        /// block is not registered; with id &gt; 0 the voxel table grows to at least id + 1 entries
        /// and the block is stored at index id. Example: a table of length 1 and id 4 gives 5
        /// entries with the block at 4; a later id 2 leaves the length at 5.
        /// </summary>
        internal static T Placed<T>(VoxelType t, Vector3 pos, long id = 0) where T : VoxelData
        {
            // The "(Clone)" suffix gives the object the name an instantiated block prefab would
            // have.
            var go = new GameObject(t + "(Clone)") { layer = Layer.dynamicCube }; go.SetActive(false);
            // Type and id are set before activation, so the block's setup code sees them when it
            // runs.
            var vd = go.AddComponent<T>(); vd.voxelType = t; vd.SetId(id); go.AddComponent<BoxCollider>().size = Vector3.one * 2;
            go.transform.position = pos; go.SetActive(true);
            if (id > 0) { UGen.Resize(ref u.VoxelLevel.voxels, (int)System.Math.Max(id + 1, u.VoxelLevel.voxels.Length)); u.VoxelLevel.voxels[id] = vd; } // as the level loader registers it
            return vd;
        }

        /// <summary>
        /// Common setup: a joined room, a ConstructionManager with its PhotonView, play already
        /// under way in death-match mode, the managers and camera the blocks use, and block
        /// metadata for every type these tests place.
        /// </summary>
        static void World()
        {
            Tests.AI.A3_AgentTests.JoinRoom();
            var cm = new GameObject("cm"); cm.AddComponent<PhotonView>(); cm.AddComponent<ConstructionManager>();
            GameStateManager.gameState = GameState.destruction; GameStateManager.gameStarted = true;
            ScoreManager.gameMode = GameMode.death_match;
            u.VoxelLevel.voxels = new VoxelData[1];
            // Team markers are read from these statics, so they are emptied and flagged dirty to
            // be built again.
            Team.markerVoxels = new TeamMarkerVoxel[0]; Team.teamMarkersDirty = true; // no team flags from an earlier level
            Add<DynamiteDestructionQueue>(); Add<LightManager>(); new GameObject("cam", typeof(Camera), typeof(CameraManager)); // the scene's
            foreach (var t in new[] { VoxelType.poisonH3x3, VoxelType.shocker, VoxelType.dynamite, VoxelType.blockRed, VoxelType.portal, VoxelType.movingPlatform, VoxelType.loot, VoxelType.jetpack,
                VoxelType.magnet, VoxelType.floater, VoxelType.respawning, VoxelType.disableMelee, VoxelType.settingSingleJump, VoxelType.teamMarker, VoxelType.spawn, VoxelType.capsuleFlower, VoxelType.ffNPCBee, VoxelType.tinkeringKiosk })
                G8_Tests.Meta(t, false, u.VoxelDynamics.kinematic);
            // The setting counters and the per-type instance lists are static and would otherwise
            // keep blocks from an earlier test.
            System.Array.Clear(SettingBlock.settings); CapsuleFlowerBlock.instances = new CapsuleFlowerBlock[0]; OutpostPortalBlock.instances = new OutpostPortalBlock[0]; CommonsPortalBlock.instances = new CommonsPortalBlock[0];
            Grid.voxelOrigin = 0; PathUpdateManager.nodeLinks.Clear(); PickupVoxel.all.Clear();
            // Pairing is done through these statics; a leftover portal or platform would be paired
            // with the first one a test places.
            ConstructionManager.firstPlacedPortal = null; ConstructionManager.firstPlacedMovingPlatform = null; ConstructionManager.placeholderBlock = null;
        }

        /// <summary>
        /// Puts back the static state the tests in this class change; base.Dispose runs last.
        /// </summary>
        public override void Dispose()
        {
            System.Array.Clear(SettingBlock.settings); Team.markerVoxels = new TeamMarkerVoxel[0]; Team.teamMarkersDirty = true; PathUpdateManager.nodeLinks.Clear(); PickupVoxel.all.Clear();
            ScoreManager.gameMode = GameMode.destruction; GameStateManager.gameStarted = false; Tests.AI.A3_AgentTests.ClearPopups(); NetworkManager.commonsInstance = -1;
            LoginManager.player = null; ProgressionDataManager.playerForceFactorResponse = null; SingleMonoBehaviour<SaveLoadManager>.instance = null; PersistantSingletonMonobehaviour<NUXManager>.instance = null;
            WindowManager.stack.Clear(); SingleModalContent<DialogBox>.instance = null; ConstructionManager.firstPlacedMovingPlatform = null;
            base.Dispose();
        }

        /// <summary>
        /// Creates an object of the type of a non-public instance field; passing true lets
        /// Activator use a non-public parameterless constructor. Used to fill
        /// MaterialAnimator._data and QuickPlayPortalBlock._components.
        /// </summary>
        static object New(System.Type owner, string field) => System.Activator.CreateInstance(owner.GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).FieldType, true);

        [Fact]
        public void G8_HazardBlocksHurtWhatTouchesThem()
        {
            World();
            var poison = Placed<PoisonVoxel>(VoxelType.poisonH3x3, new Vector3(0, 0, 0), 1);
            var pc = Player(new Vector3(0, 1.3f, 0)); // standing on it
            // Two physics frames let the contact between the player and the poison register.
            EngineHost.Step(2);
            Assert.Equal(2, pc.livesLeft); // touching poison kills outright

            // a shocker's sparks kill and throw every player within 9 units, and leave a bolt to each
            var shocker = Placed<ShockerVoxelData>(VoxelType.shocker, new Vector3(40, 0, 0), 2);
            Set(shocker, "lightningPrefab", EngineHost.CreatePrefab("bolt", typeof(LineRenderer), typeof(LightningBolt)));
            Set(shocker, "deltaVelocity", 10f);
            var near = Player(new Vector3(44, 0, 0)); var far = Player(new Vector3(60, 0, 0));
            EngineHost.Step(1);
            shocker.lastHitBy = 7;
            // 500 damage breaks the shocker, which sets off its sparks.
            shocker.TakeDamage(500, WeaponFamily.bazooka, shocker.transform.position);
            EngineHost.Step(1);
            // The shocker breaks; the player 4 units away loses a life (3 to 2), and the one 20
            // units away keeps all 3.
            Assert.Equal((false, 2, 3), (shocker.gameObject.activeSelf, near.livesLeft, far.livesLeft));
            // The near player is on the +x side, so being thrown away from the shocker and upward
            // gives positive x and y velocity.
            Assert.True(near.rb.velocity.x > 0 && near.rb.velocity.y > 0);
            Assert.NotNull(Object.FindObjectOfType<LightningBolt>().target);

            // dynamite queues its blast, which breaks blocks around it a frame or two later (behind the camera: no effect drawn)
            var dyn = Placed<DynamiteVoxelData>(VoxelType.dynamite, new Vector3(80, 0, -40), 3);
            var crate = Placed<VoxelData>(VoxelType.blockRed, new Vector3(83, 0, -40), 4);
            EngineHost.Step(1);
            dyn.TakeDamage(500, WeaponFamily.bazooka, dyn.transform.position);
            // The blast is only queued here; nothing around it is hurt yet.
            Assert.Single(SingleMonoBehaviour<DynamiteDestructionQueue>.instance.explosionQueue);
            EngineHost.Step(3);
            Assert.Empty(SingleMonoBehaviour<DynamiteDestructionQueue>.instance.explosionQueue);
            Assert.False(dyn.gameObject.activeSelf);
            // The crate 3 units away is left at 50 durability.
            Assert.Equal(50, crate.currentDurability);
        }

        [Fact]
        public void G8_PairedPortalsAndPlatformsLinkOnPlacement()
        {
            World();
            // Blocks are placed in construction mode, where OnPlaced pairs portals and platforms.
            GameStateManager.gameState = GameState.construction;
            var root = new GameObject("level").transform;
            T Built<T>(VoxelType t, Vector3 pos, long id) where T : VoxelData
            {
                var vd = Placed<T>(t, pos, id); vd.transform.SetParent(root, true);
                // The renderer with its own material lets OnPlaced colour the block, as the colour
                // asserts below read.
                vd.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null); vd.OnPlaced(); return vd; // as ConstructionManager places it
            }
            var a = Built<PortalVoxelData>(VoxelType.portal, new Vector3(0, 1, 0), 1);
            // A lone portal is kept in firstPlacedPortal until a second one is placed.
            Assert.Same(a, ConstructionManager.firstPlacedPortal); // waits for its other end
            var b = Built<PortalVoxelData>(VoxelType.portal, new Vector3(30, 1, 0), 2);
            // The second portal links both ways and clears the waiting slot.
            Assert.True(a._otherPortal == b && b._otherPortal == a && ConstructionManager.firstPlacedPortal == null);
            Assert.Equal(PortalVoxelData.colorSecondPortal, b.GetComponent<Renderer>().material.color);
            var p1 = Built<MovingPlatformVoxel>(VoxelType.movingPlatform, new Vector3(0, 5, 10), 3);
            var p2 = Built<MovingPlatformVoxel>(VoxelType.movingPlatform, new Vector3(8, 5, 10), 4);
            // With the first pair complete, a third platform starts a new pair and waits in
            // firstPlacedMovingPlatform.
            var lone = Built<MovingPlatformVoxel>(VoxelType.movingPlatform, new Vector3(0, 5, 40), 5); // no partner yet
            Assert.Equal(MovingPlatformVoxel.colorFirstPlatform, p1.GetComponent<Renderer>().material.color); // the first placed drives
            Assert.Equal(MovingPlatformVoxel.colorSecondPlatform, p2.GetComponent<Renderer>().material.color);
            Assert.Same(lone, ConstructionManager.firstPlacedMovingPlatform);

            // ModeChanged is given the mode being left, while GameStateManager.gameState already
            // holds the new one; every test here switches mode this way.
            GameStateManager.gameState = GameState.destruction;
            foreach (var v in new VoxelData[] { a, b, p1, p2, lone }) v.ModeChanged(GameState.construction);
            // The portals' boxes are made triggers so the falling body below passes into portal a.
            foreach (var c in new[] { a, b }) c.GetComponent<BoxCollider>().isTrigger = true;
            // One pair of portals gives one path link; the platforms add none.
            Assert.Single(PathUpdateManager.nodeLinks); // one path link per pair
            Assert.False(p2.gameObject.activeSelf || lone.gameObject.activeSelf); // partners and loose platforms hide in play
            Assert.True(p1.rb.isKinematic);

            // the driver slides to its partner and back (2 units/s, on the server clock)
            var xs = new System.Collections.Generic.List<float>();
            // Twenty samples 0.5 s apart cover 10 s; at 2 units/s the 8-unit trip takes 4 s, so
            // the samples catch both the far end near x 8 and the start near x 0.
            for (int i = 0; i < 20; i++) { EngineHost.RunFor(0.5f); xs.Add(p1.transform.position.x); }
            Assert.InRange(xs.Max(), 7.5f, 8.01f); Assert.InRange(xs.Min(), -0.01f, 0.5f);

            // a body falling into a portal comes out at the other end, and not straight back
            var go = new GameObject("crate"); go.transform.position = new Vector3(0, 3, 0); go.AddComponent<BoxCollider>();
            // The crate starts 2 units above portal a and falls at 10 units/s, so it enters it
            // within the ten frames.
            var rb = go.AddComponent<Rigidbody>(); rb.velocity = new Vector3(0, -10, 0);
            EngineHost.Step(10);
            // It ends near x 30, at portal b, and not back at portal a.
            Assert.InRange(rb.position.x, 29f, 31f);
        }

        [Fact]
        public void G8_LootPickupMagnetAndFloaterBlocks()
        {
            World();
            // The loot code needs this manager in the scene.
            Add<RandomLootGroupManager>();
            // a chest as its prefab has it: an animated lid and an open effect
            var chestGo = new GameObject("loot(Clone)") { layer = Layer.dynamicCube }; chestGo.SetActive(false);
            new GameObject("lid", typeof(Animator)).transform.SetParent(chestGo.transform, false);
            new GameObject("OpenFX", typeof(ParticleSystem)).transform.SetParent(chestGo.transform, false);
            var chest = chestGo.AddComponent<LootVoxelData>(); chest.voxelType = VoxelType.loot; chest.SetId(1);
            chestGo.AddComponent<BoxCollider>().isTrigger = true;
            // The same loot list is used in time-trial mode, so either path drops a coin.
            chest.loot = new[] { EngineHost.CreatePrefab("coin", typeof(Rigidbody), typeof(SphereCollider)) }; chest.lootForTimeTrial = chest.loot;
            chestGo.SetActive(true);
            // The chest is registered at index 1, matching its id.
            u.VoxelLevel.voxels = new VoxelData[] { null, chest };
            int Coins() => Object.FindObjectsOfType<Rigidbody>().Count(r => r.name.StartsWith("coin"));
            // The player is placed 0.8 units into the chest's trigger, which opens it.
            var pc = Player(new Vector3(0, 0, 0.8f)); // walks into the chest
            EngineHost.Step(2);
            Assert.Equal(1, Coins());
            Assert.True(GameObject.Find("OpenFX").activeSelf); // the effect stays in the world
            // A hit straight after opening drops nothing; the chest stays closed for 30 s.
            chest.TakeDamage(10, WeaponFamily.bazooka, chest.transform.position, true);
            Assert.Equal(1, Coins()); // closed for 30 s
            // After 31 s it is open again and the next hit drops a second coin.
            EngineHost.RunFor(31f);
            chest.TakeDamage(10, WeaponFamily.bazooka, chest.transform.position, true);
            Assert.Equal(2, Coins());

            // a pickup swaps its solid box for a friendlier 1.5-unit trigger in play; a jetpack is put on at a touch
            var jet = Placed<PickupVoxel>(VoxelType.jetpack, new Vector3(20, 0, 0), 2);
            jet.gameObject.layer = Layer.pickup; u.VoxelLevel.voxels = new VoxelData[] { null, chest, jet };
            // Half scale: the trigger radius of 3 checked below is 1.5 units in the world.
            jet.transform.localScale = Vector3.one * 0.5f;
            jet.ModeChanged(GameState.construction);
            // The weapon prefab table is swapped for a 256-entry table holding only the jetpack,
            // and put back after the assert.
            var prefabs = SaveLoadManager.weaponPrefabs; SaveLoadManager.weaponPrefabs = new GameObject[256];
            SaveLoadManager.weaponPrefabs[((WeaponId)WeaponFamily.jetpack).data] = EngineHost.CreatePrefab("jetpack", typeof(Jetpack));
            G1_Tests.Path(pc.transform, "Avatar_Mesh/Avatar_Animator/GR_CHEST/Jetpack_Offset"); // where the avatar carries it
            EngineHost.Step(1);
            Assert.Equal(3f, jet.GetComponent<SphereCollider>().radius);
            Assert.Null(jet.GetComponent<BoxCollider>());
            Assert.Contains(jet, PickupVoxel.all);
            // The player is moved 1.2 units from the jetpack, inside its 1.5-unit trigger.
            pc.rb.position = new Vector3(21.2f, 0, 0);
            EngineHost.Step(2);
            Assert.True(pc.hasJetpack); SaveLoadManager.weaponPrefabs = prefabs;
            Assert.False(jet.gameObject.activeSelf);
            // A picked-up jetpack hides and leaves the static pickup list.
            Assert.DoesNotContain(jet, PickupVoxel.all);

            // a magnet pulls only in play
            var magnet = Placed<MagnetVoxelData>(VoxelType.magnet, new Vector3(40, 0, 0), 3);
            var field = magnet.gameObject.AddComponent<SphereCollider>(); field.isTrigger = true;
            // Entering play: both the magnet's field and its solid box are on.
            magnet.ModeChanged(GameState.construction);
            Assert.True(field.enabled && magnet.GetComponent<BoxCollider>().enabled);
            GameStateManager.gameState = GameState.construction;
            // Back in construction the field is switched off, so it does not pull while building.
            magnet.ModeChanged(GameState.destruction);
            Assert.False(field.enabled);
            GameStateManager.gameState = GameState.destruction;

            // a balloon rises at 4 units/s and pops on a block above it
            var balloon = Placed<FloaterVoxelData>(VoxelType.floater, new Vector3(60, 0, 0), 4);
            var roof = Placed<VoxelData>(VoxelType.blockRed, new Vector3(60, 20, 0), 5);
            // Each block in this test is registered under its own id so the table matches their
            // ids.
            u.VoxelLevel.voxels = new VoxelData[] { null, chest, jet, magnet, balloon, roof };
            Assert.Equal(Layer.dynamicCube, balloon.gameObject.layer);
            // Entering play, the balloon keeps no rigidbody.
            balloon.ModeChanged(GameState.construction); EngineHost.Step(1);
            Assert.Null(balloon.rb); // held in place until knocked or grabbed
            // One point of damage, with no weapon, is enough to release it.
            balloon.TakeDamage(1, WeaponFamily.none, balloon.transform.position);
            EngineHost.RunFor(3f);
            Assert.InRange(balloon.rb.velocity.y, 3.6f, 4.01f); // nears 4 whatever its mass
            // Within the next 4 s, 7 s in all, it rises to the block 20 units above and pops.
            EngineHost.RunFor(4f);
            Assert.False(balloon.gameObject.activeSelf);

            // a hedge broken in play regrows in two stages, then is whole and solid again
            var hedge = Placed<VoxelData>(VoxelType.respawning, new Vector3(80, 0, -30), 6); hedge.gameObject.AddComponent<MeshRenderer>();
            // The regrowth effect and the two stage meshes start hidden, as in the hedge prefab.
            foreach (var n in new[] { "RespawnFX", "MeshS1", "MeshS2" }) G1_Tests.Path(hedge.transform, n).gameObject.SetActive(false);
            EngineHost.Step(1);
            hedge.TakeDamage(500, WeaponFamily.bazooka, hedge.transform.position);
            // A broken hedge stays active but has no visible mesh and no collider, so it can
            // regrow in place.
            Assert.True(hedge.gameObject.activeSelf && !hedge.GetComponent<MeshRenderer>().enabled && !hedge.GetComponent<Collider>().enabled);
            // After 12.5 s the first stage mesh shows.
            EngineHost.RunFor(12.5f);
            Assert.True(hedge.transform.Find("MeshS1").gameObject.activeSelf);
            EngineHost.RunFor(20f);
            // After 32.5 s in all the full mesh and collider are back and the second stage mesh is
            // hidden again.
            Assert.True(hedge.GetComponent<MeshRenderer>().enabled && hedge.GetComponent<Collider>().enabled && !hedge.transform.Find("MeshS2").gameObject.activeSelf);
            Assert.Equal(100, hedge.currentDurability);
        }

        [Fact]
        public void G8_SettingTeamSpawnFlowerAndKioskBlocks()
        {
            World();
            // setting blocks count while they live; one set to hide does so in play
            var melee = new[] { Placed<SettingBlock>(VoxelType.disableMelee, new Vector3(0, 0, 0)), Placed<SettingBlock>(VoxelType.disableMelee, new Vector3(3, 0, 0)) };
            var go = new GameObject("singleJump"); go.SetActive(false); go.AddComponent<MeshRenderer>(); go.AddComponent<BoxCollider>();
            // hideOnPlay is set before activation, so the block hides when it is enabled in play
            // mode.
            var jump = go.AddComponent<SettingBlock>(); jump.voxelType = VoxelType.settingSingleJump; Set(jump, "hideOnPlay", true); go.SetActive(true);
            Assert.Equal(2, SettingBlock.Setting.disableMelee.Get());
            Assert.True(SettingBlock.Setting.singleJump.IsSet() && SettingBlock.Setting.disableDash.IsNotSet());
            // The state is already destruction, so this block hid its mesh and collider as it was
            // enabled.
            Assert.False(go.GetComponent<MeshRenderer>().enabled || go.GetComponent<BoxCollider>().enabled);
            melee[0].gameObject.SetActive(false);
            // Deactivating one block lowers the count to 1.
            Assert.Equal(1, SettingBlock.Setting.disableMelee.Get());

            // team markers list themselves and take their team's colour; the beacon shows in play
            var colors = ScriptableObject.CreateInstance<TeamColorData>();
            // Team 1 is blue and teams 2 to 4 red, so a flag's colour tells which team it took.
            colors.team1 = new TeamColor { primary = Color.blue }; colors.team2 = colors.team3 = colors.team4 = new TeamColor { primary = Color.red };
            // The colour data is registered at the resource path, and ColorManager's cached
            // teamColorData is cleared so it is read from there again.
            EngineHost.RegisterResource("Data/Templates/TeamColors", colors); typeof(ColorManager).GetField("teamColorData", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).SetValue(null, null);
            TeamMarkerVoxel Marker(float x)
            {
                var m = new GameObject("teamMarker"); m.SetActive(false); m.transform.position = new Vector3(x, 0, 20);
                // The flag and the beacon glow are built at the child paths the marker looks for.
                G1_Tests.Path(m.transform, "Spin/TeamColor/Flag", typeof(MeshRenderer)).GetComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null); G1_Tests.Path(m.transform, "Spin/TeamColor/FX_Beacon/glow", typeof(MeshRenderer));
                m.AddComponent<BoxCollider>(); var v = m.AddComponent<TeamMarkerVoxel>(); v.voxelType = VoxelType.teamMarker; m.SetActive(true); return v;
            }
            var red = Marker(0); var blue = Marker(10);
            EngineHost.Step(1);
            // Markers are listed in the order they were enabled.
            Assert.Equal(new[] { red, blue }, Team.GetMarkerVoxels());
            Color Flag(TeamMarkerVoxel m) => m.transform.Find("Spin/TeamColor/Flag").GetComponent<MeshRenderer>().material.color;
            // The first listed marker takes team 1's blue, the second team 2's red.
            Assert.Equal((Color.blue, Color.red), (Flag(red), Flag(blue)));
            blue.ModeChanged(GameState.construction);
            Assert.True(blue.transform.Find("Spin/TeamColor/FX_Beacon").gameObject.activeSelf);
            red.gameObject.SetActive(false);
            // With the first marker inactive, recolouring moves the remaining marker to team 1.
            TeamMarkerVoxel.UpdateAllTeamMarkerColors();
            Assert.Equal(Color.blue, Flag(blue)); // the one left is now the first team's

            // a baddie spawner hides and, on the master client, sends out a baddie every 6 to 11 s
            Tests.AI.A3_AgentTests.AgentPrefab("Baddie_1", global::AI.Core.AIType.small, new global::AI.Core.ActionNode("Idle", c => { }));
            // A cap of 8 leaves room for every baddie this test can spawn.
            global::AI.Core.AIManager.maxAis = 8;
            var sp = new GameObject("spawn") { tag = "BaddieSpawner" }; sp.SetActive(false); sp.AddComponent<BoxCollider>();
            new GameObject("mesh").transform.SetParent(sp.transform, false);
            var spawner = sp.AddComponent<SpawnVoxel>(); spawner.voxelType = VoxelType.spawn; spawner.prefabs = new[] { EngineHost.CreatePrefab("Baddie_1") }; sp.SetActive(true);
            spawner.ModeChanged(GameState.construction);
            // In play the spawner hides its mesh child and turns off its collider.
            Assert.False(sp.transform.GetChild(0).gameObject.activeSelf || sp.GetComponent<Collider>().enabled);
            // 5.5 s is under the 6 s shortest wait, so no baddie yet.
            EngineHost.RunFor(5.5f);
            Assert.Empty(global::AI.Core.AIManager.allAis);
            EngineHost.RunFor(17f);
            // By 22.5 s, with 6 to 11 s between spawns, two or three have come.
            Assert.InRange(global::AI.Core.AIManager.allAis.Count, 2, 3);

            // capsule flowers hide in play until bloomed; a touch picks one, once
            var fl = new GameObject("capsuleFlower"); fl.SetActive(false);
            new GameObject("IdleFX", typeof(ParticleSystem)).transform.SetParent(fl.transform, false);
            fl.transform.position = new Vector3(0, 0, -20); // behind the camera: no burst drawn
            fl.AddComponent<BoxCollider>(); var flower = fl.AddComponent<CapsuleFlowerBlock>(); flower.voxelType = VoxelType.capsuleFlower; fl.SetActive(true);
            // In play the flower lists itself and hides.
            flower.ModeChanged(GameState.construction);
            Assert.Equal(new[] { flower }, CapsuleFlowerBlock.instances);
            Assert.False(fl.activeSelf);
            // Activating it again stands in for the flower blooming.
            fl.SetActive(true); // bloomed
            // The touch claims it and it hides again.
            flower.TryToClaimTreasureHuntKey();
            Assert.False(fl.activeSelf);

            // a kiosk asks before leaving the quick-play queue
            var dialog = Tests.Network.N4_Tests.Dialog();
            var kiosk = Placed<KioskBlock>(VoxelType.ffNPCBee, new Vector3(0, 0, -30));
            // With a matchmaking pool set, the kiosk takes the player to be queued.
            NetworkManager.matchMakingPool = 'q';
            // Grabbing returns nothing and opens the confirmation dialog instead.
            Assert.Null(kiosk.Grabbed());
            Assert.Contains("Quick Play queue", Tests.Network.N4_Tests.Text(dialog));
            // Accepting leaves the queue.
            dialog.ExecuteOnAccept();
            Assert.False(NetworkManager.isMatchmaking);
            var tinker = Placed<KioskBlock>(VoxelType.tinkeringKiosk, new Vector3(0, 0, -40));
            // The tinkering kiosk deactivates itself as soon as it is enabled.
            Assert.False(tinker.gameObject.activeSelf); // this terminal is retired
        }

        [Fact]
        public void G8_OutpostAndCommonsPortalsShowWhereTheyLead()
        {
            World();
            // Sets a static field, public or not, by name.
            void Static(System.Type t, string f, object v) => t.GetField(f, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).SetValue(null, v);
            var outposts = ScriptableObject.CreateInstance<OutpostDataCollection>();
            // Builds an outpost entry with its non-public type and name set through Set.
            OutpostData D(OvermapOutpostType t, string n) { var d = ScriptableObject.CreateInstance<OutpostData>(); Set(d, "type", t); Set(d, "name", n); return d; }
            Set(outposts, "collection", new[] { D(OvermapOutpostType.PVP_1, "Backyard"), D(OvermapOutpostType.Commons, "Commons"), D(OvermapOutpostType.Discovery, "Finders"), D(OvermapOutpostType.Movement, "Speedway") });
            // The cached commons names are cleared so they are read from the new collection.
            Static(typeof(u.BellaRenChat), "commonsDataNames", null);
            SingleMonoBehaviour<DataCollectionManager>.instance = null; Set(Add<DataCollectionManager>(), "outpostDataCollection", outposts);
            var thumbs = new[] { new Texture2D(2, 2), new Texture2D(2, 2), new Texture2D(2, 2), new Texture2D(2, 2) };
            // SaveLoadManager is added on an inactive object, so its own setup code does not run;
            // only its thumbnails are used.
            var slm = new GameObject("slm"); slm.SetActive(false); SingleMonoBehaviour<SaveLoadManager>.instance = slm.AddComponent<SaveLoadManager>(); SingleMonoBehaviour<SaveLoadManager>.instance.commonsThumbnails = thumbs;
            var locked = Tests.Meta.M5_Tests.Ui<OutpostPortalLocked>(active: false);
            NetworkManager.commonsInstance = UGen.LobbyId(OvermapOutpostType.Commons); // standing in the commons
            // No matches played and no force-factor response: the player counts as level 1.
            LoginManager.player = new ServerPlayer { matches = 0 }; ProgressionDataManager.playerForceFactorResponse = null; // level 1, no match yet
            T Portal<T>(float x, params string[] parts) where T : VoxelData
            {
                var go = new GameObject(typeof(T).Name); go.SetActive(false); go.transform.position = new Vector3(x, 0, 30);
                // Each named child is a TextMeshPro label, except ThumbBG, which gets a
                // MeshRenderer for the thumbnail.
                foreach (var n in parts) G1_Tests.Path(go.transform, n, n == "ThumbBG" ? typeof(MeshRenderer) : typeof(TMPro.TextMeshPro));
                go.AddComponent<BoxCollider>(); var v = go.AddComponent<T>(); v.voxelType = VoxelType.blockRed; go.SetActive(true); return v;
            }
            var ops = Enumerable.Range(0, 3).Select(i => Portal<OutpostPortalBlock>(i * 5, "Label")).ToArray();
            // Each portal gets a child given as its unlockedParentTransform, whose active state
            // the asserts read, and its label as its only text.
            var gates = ops.Select(o => { var g = new GameObject("locked"); g.transform.SetParent(o.transform, false); Set(o, "unlockedParentTransform", g.transform); Set(o, "outpostPortalTexts", new[] { o.transform.Find("Label").GetComponent<TMPro.TextMeshPro>() }); return g; }).ToArray();
            foreach (var o in ops) o.ModeChanged(GameState.construction);
            EngineHost.Step(2);
            // The three portals take the names of the non-commons outposts in order.
            Assert.Equal(new[] { "Backyard", "Finders", "Speedway" }, ops.Select(o => o.transform.Find("Label").GetComponent<TMPro.TextMeshPro>().text)); // lobby 1 is skipped
            Assert.All(gates, g => Assert.True(g.activeSelf)); // all locked at level 1
            // GetByType finds the portal showing the Movement outpost.
            Assert.Same(ops[2], OutpostPortalBlock.GetByType(OvermapOutpostType.Movement));
            // Grabbing a locked portal returns nothing and fills the locked panel's unlock text.
            Assert.Null(ops[2].Grabbed());
            Assert.Equal("TO UNLOCK \nGIZMO SPEEDWAY", Get<TMPro.TextMeshProUGUI>(Get<object>(locked, "_components"), "unlockText").text);
            // A force-factor response puts the player at level 4.
            ProgressionDataManager.playerForceFactorResponse = new PlayerForceFactorResponse { player = new PlayerForceFactorResponse.Player { level = 4 } };
            OutpostPortalBlock.RefreshAllLockStatus();
            // After a refresh the first two portals' children are still active and the third's is
            // not.
            Assert.Equal(new[] { true, true, false }, gates.Select(g => g.activeSelf)); // the speedway opens at level 3

            // the commons portal stays hidden until the first match is played, then names its instance
            var cp = Portal<CommonsPortalBlock>(30, "Label", "ThumbBG");
            cp.ModeChanged(GameState.construction);
            // With no match played, the commons portal hides itself.
            Assert.False(cp.gameObject.activeSelf);
            LoginManager.player.matches = 1;
            // ModeChanged is run again after the first match so the portal checks once more.
            cp.ModeChanged(GameState.construction);
            Assert.True(cp.gameObject.activeSelf);
            Assert.Equal("Backyard", cp.transform.Find("Label").GetComponent<TMPro.TextMeshPro>().text);
            // It shows the name Backyard and the first thumbnail.
            Assert.Same(thumbs[0], cp.transform.Find("ThumbBG").GetComponent<MeshRenderer>().material.mainTexture);
        }

        [Fact]
        public void G8_QuickPlayPortalWaitsForTheTestDrive()
        {
            World();
            // The start mode is saved here and put back at the end of the test.
            var mode = NetworkManager.startMode; NetworkManager.startMode = StartMode.preLobby;
            NetworkManager.commonsInstance = UGen.LobbyId(OvermapOutpostType.Toybox); // in the first outpost a new player sees
            PersistantSingletonMonobehaviour<NUXManager>.instance = null;
            var nux = Add<NUXManager>(); // the tutorial, at its first step
            // The tutorial has two steps, starting at the test-drive one.
            Set(nux, "nUXSequence", new System.Collections.Generic.List<NUXTarget> { NUXTarget.GizmoTestDriveAssociation, NUXTarget.PlayAssociation });
            Set(nux, "startingTarget", NUXTarget.GizmoTestDriveAssociation);
            // The animator's non-public _data object is made with New so the tutorial can use it.
            var anim = Add<MaterialAnimator>(); Set(anim, "_data", New(typeof(MaterialAnimator), "_data"));
            Set(nux, "_testDriveMaterialAnimator", anim);
            nux.Enter();
            var locked = Tests.Meta.M5_Tests.Ui<PlayTerminalLocked>(active: false);
            var me = PlayerCharacter.localInstance; me.gameObject.SetActive(true);
            var go = new GameObject("quickPlay"); go.SetActive(false); go.transform.position = new Vector3(0, 0, 50);
            // The portal's trigger starts off; it stays off while play is locked.
            go.AddComponent<SphereCollider>().isTrigger = true; go.GetComponent<SphereCollider>().enabled = false;
            var portal = go.AddComponent<QuickPlayPortalBlock>(); portal.voxelType = VoxelType.blockRed;
            Set(portal, "_animator", go.AddComponent<Animator>());
            var parts = New(typeof(QuickPlayPortalBlock), "_components");
            Set(parts, "titleLabel", new GameObject("title").AddComponent<TMPro.TextMeshPro>());
            foreach (var n in new[] { "battleIconContainer", "aiBattleIconContainer", "raceIconContainer" }) Set(parts, n, new GameObject(n));
            // The portal's label and icon containers are given as its _components before
            // activation, so its setup code fills them.
            Set(portal, "_components", parts);
            go.SetActive(true);
            Assert.Equal("BATTLE", Get<TMPro.TextMeshPro>(parts, "titleLabel").text);
            // The portal shows the AI-battle icon, not the player-battle one.
            Assert.True(Get<GameObject>(parts, "aiBattleIconContainer").activeSelf && !Get<GameObject>(parts, "battleIconContainer").activeSelf);
            Assert.False(go.GetComponent<SphereCollider>().enabled); // play is locked
            Assert.False(go.GetComponent<Animator>().GetBool("unlocked"));
            // After four frames the local player has been moved to (12, 0, 30).
            EngineHost.Step(4);
            Assert.Equal(new Vector3(12, 0, 30), me.transform.position); // placed beside it, facing the test drive
            // Grabbing the locked portal returns nothing and fills the locked panel's task header.
            Assert.Null(portal.Grabbed());
            Assert.Equal("To Unlock Play", Get<TMPro.TextMeshProUGUI>(Get<object>(locked, "_components"), "taskHeaderText").text);
            NetworkManager.startMode = mode;
        }
    }
}
