/*
 * Tests voxel blocks. It covers damage, breaking loose and dying, level balloons that respawn,
 * demo gizmo blocks, how voxel ids pack a header and an index, and special blocks that react to
 * bodies touching them and to game-mode changes. Meta registers fresh metadata for a type, and
 * Block makes a bare VoxelData with an id and a position. Each test sets the static game state,
 * game mode and voxel arrays before it creates blocks. It then steps the engine so the blocks
 * start up. Meta is also used by the travel tests to register their block types.
 */
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace Tests.Gameplay
{
    public class G8_Tests : EngineTest
    {
        internal static void Meta(VoxelType t, bool indestructible, u.VoxelDynamics dyn)
        {
            var m = ScriptableObject.CreateInstance<VoxelMetadata>();
            m.voxelType = t; m.isIndestructible = indestructible; m.durability = 100; m.dynamics = dyn;
            // The type's slot in VoxelMetadata.all is emptied before RegisterSelf, so each call
            // puts in metadata with durability 100 for that type.
            VoxelMetadata.all[(int)t] = null;
            m.RegisterSelf();
        }

        static VoxelData Block(VoxelType t, long id, Vector3 pos)
        {
            // The "(Clone)" suffix copies how Unity names instantiated prefabs.
            var vd = new GameObject(t + "(Clone)").AddComponent<VoxelData>();
            vd.voxelType = t; vd.SetId(id);
            vd.transform.position = pos;
            return vd;
        }

        [Fact]
        public void G8_BlocksTakeDamageBreakLooseAndDie()
        {
            // A construction manager with its PhotonView and a local player character are in place
            // before any block takes damage.
            var cm = new GameObject("cm"); cm.AddComponent<PhotonView>(); cm.AddComponent<ConstructionManager>();
            var me = new GameObject("me"); me.AddComponent<PhotonView>();
            PlayerCharacter.localInstance = me.AddComponent<PlayerCharacter>();
            Meta(VoxelType.blockRed, false, u.VoxelDynamics.mixed);
            Meta(VoxelType.blockBlue, true, u.VoxelDynamics.mixed);
            GameStateManager.gameState = GameState.destruction;
            ScoreManager.gameMode = GameMode.destruction;
            var red = Block(VoxelType.blockRed, 1, new Vector3(0, 1, 0));
            var blue = Block(VoxelType.blockBlue, 2, new Vector3(4, 1, 0));
            // The demo block's id carries the demo gizmo header with index 3. It is left out of
            // the level's voxel array.
            var demo = Block(VoxelType.blockRed, VoxelId.SetHeaderAndId(VoxelId.demoGizmoIdHeader, 3), new Vector3(8, 1, 0));
            Meta(VoxelType.balloonBlue, false, u.VoxelDynamics.mixed);
            var balloon = Block(VoxelType.balloonBlue, 3, new Vector3(6, 1, 0));
            // The array is indexed by level id: 1 is red, 2 is blue, 3 is the balloon, and slot 0
            // is empty.
            u.VoxelLevel.voxels = new[] { null, red, blue, balloon };
            u.VoxelStruct.level = new u.VoxelStruct[4];
            // The balloon's level struct stores (6,1,0), which is the spawn it is later put back
            // at.
            u.VoxelStruct.level[3].c = new u.int3s(6, 1, 0);
            // One frame lets the blocks start, which sets each one's durability from its metadata.
            EngineHost.Step(1);
            Assert.Equal(100, red.currentDurability);

            red.TakeDamage(60, WeaponFamily.bazooka, red.transform.position);
            // The first hit takes 60 from the starting 100, leaving 40.
            Assert.Equal(40, red.currentDurability);
            Assert.True(red.IsDynamic()); // a hit breaks it loose
            blue.TakeDamage(500, WeaponFamily.bazooka, blue.transform.position);
            Assert.Equal(100, blue.currentDurability); // indestructible
            Assert.True(blue.IsDynamic());

            // An attacker is recorded before the second hit. That hit of 60 against the remaining
            // 40 takes the block to zero or below, so it is destroyed and hidden.
            red.lastHitBy = 5;
            red.TakeDamage(60, WeaponFamily.bazooka, red.transform.position);
            Assert.True(red.hasDestroyBeenCalled);
            Assert.False(red.gameObject.activeSelf);

            // a level balloon comes back fixed at its spawn after 30 s
            balloon.TakeDamage(150, WeaponFamily.bazooka, balloon.transform.position);
            Assert.False(balloon.gameObject.activeSelf);
            // The balloon is moved away so the respawn can be seen putting it back at its spawn.
            balloon.transform.position = new Vector3(6, -5, 0);
            // After 29 seconds it is still gone. After a further 2 seconds, 31 in all, it is back
            // with full durability and fixed in place.
            EngineHost.RunFor(29f);
            Assert.False(balloon.gameObject.activeSelf);
            EngineHost.RunFor(2f);
            Assert.True(balloon.gameObject.activeSelf);
            Assert.Equal(100, balloon.currentDurability);
            Assert.Equal(new Vector3(6, 1, 0), balloon.transform.position);
            Assert.False(balloon.IsDynamic());

            demo.TakeDamage(500, WeaponFamily.bazooka, demo.transform.position);
            Assert.True(demo.isDying); // demo gizmo blocks never send the destroy
            Assert.True(demo.gameObject.activeSelf);
            // No voxel has id 9 in the array, so the lookup returns null.
            Assert.Null(DestructionGameStateManager.GetVoxelData(9)); // unknown id is logged
            PlayerCharacter.localInstance = null;
        }

        [Fact]
        public void G8_VoxelIdsPackHeaderAndIndex()
        {
            // With the level header, the packed id is just the index 7.
            long level = VoxelId.SetHeaderAndId(VoxelId.levelIdHeader, 7);
            long view = VoxelId.SetHeaderAndId(VoxelId.photonViewIdHeader, 1001);
            // uint.MaxValue comes back from GetId as -1, its bits read as a signed int. Header 12
            // counts as a gizmo voxel.
            long gizmo = VoxelId.SetHeaderAndId(12, uint.MaxValue);
            Assert.Equal(7, level);
            Assert.True(VoxelId.IsLevelVoxel(level) && !VoxelId.IsGizmoVoxel(level));
            // Ids packed with the photon view header are negative and still give back their index.
            Assert.True(view < 0 && VoxelId.IsPhotonView(view));
            Assert.Equal(1001, VoxelId.GetId(view));
            Assert.Equal(12u, VoxelId.GetHeader(gizmo));
            Assert.Equal(-1, VoxelId.GetId(gizmo));
            Assert.True(VoxelId.IsGizmoVoxel(gizmo));
            Assert.Null(VoxelId.Get(0));
        }

        [Fact]
        public void G8_SpecialBlocksReactToTouch()
        {
            var cm = new GameObject("cm"); cm.AddComponent<PhotonView>(); cm.AddComponent<ConstructionManager>();
            GameStateManager.gameState = GameState.destruction;
            ScoreManager.gameMode = GameMode.destruction;
            Grid.voxelOrigin = 0;
            PathUpdateManager.nodeLinks.Clear();
            // This one-slot array is where the level's blocks register while in destruction.
            u.VoxelLevel.voxels = new VoxelData[1]; // the level's blocks register here in destruction
            foreach (var t in new[] { VoxelType.blockRed, VoxelType.invisibleNote + 2, VoxelType.oneWayDoor, VoxelType.lavaFloorLarge }) Meta(t, true, u.VoxelDynamics.kinematic);
            // Placed builds each block inactive on layer 9 with a 2-unit box collider, then
            // activates it. The block's start-up therefore sees its type and collider.
            T Placed<T>(VoxelType t, Vector3 pos, params System.Type[] more) where T : VoxelData
            {
                var go = new GameObject(t + "(Clone)", more) { layer = 9 }; go.SetActive(false);
                var vd = go.AddComponent<T>(); vd.voxelType = t; go.AddComponent<BoxCollider>().size = Vector3.one * 2;
                go.transform.position = pos; go.SetActive(true);
                return vd;
            }
            // Body makes a crate with a unit box collider and no gravity, so it only moves when a
            // block pushes it.
            Rigidbody Body(Vector3 pos)
            {
                var go = new GameObject("crate"); go.transform.position = pos;
                go.AddComponent<BoxCollider>(); var rb = go.AddComponent<Rigidbody>(); rb.useGravity = false; return rb;
            }
            var note = Placed<NoteVoxel>(VoxelType.invisibleNote + 2, new Vector3(10, 1, 0), typeof(MeshRenderer));
            var door = Placed<OneWayDoorVoxel>(VoxelType.oneWayDoor, new Vector3(20, 1, 0));
            var blockedDoor = Placed<OneWayDoorVoxel>(VoxelType.oneWayDoor, new Vector3(30, 1, 0));
            Placed<VoxelData>(VoxelType.blockRed, new Vector3(30, 1, 2.5f)); // stands in its exit
            note.GetComponent<Renderer>().sharedMaterial = new Material((Shader)null); // as the prefab has it
            var lava = Placed<LavaFloorVoxel>(VoxelType.lavaFloorLarge, new Vector3(40, 0, 0));
            lava.gameObject.AddComponent<BoxCollider>().isTrigger = true;
            foreach (var v in new VoxelData[] { note, door, blockedDoor, lava }) v.ModeChanged(GameState.construction); // as the state manager does on entering destruction
            EngineHost.Step(1);
            Assert.False(door.isBlocked);
            Assert.True(blockedDoor.isBlocked);
            Assert.Single(PathUpdateManager.nodeLinks); // only the open door links the path
            // The first BoxCollider is the solid floor that Placed added; the trigger comes
            // second. In destruction the floor is 200 by 0.5 by 200, centred 2.4 below the block.
            // Back in construction its centre moves to 2 below.
            var floor = lava.GetComponents<BoxCollider>()[0];
            Assert.Equal(new Vector3(0, -2.4f, 0), floor.center);
            Assert.Equal(new Vector3(200, 0.5f, 200), floor.size);

            // a crate landing on a note lights it for an eighth of a second
            Body(new Vector3(10, 2.4f, 0));
            EngineHost.Step(1);
            var mat = note.GetComponent<Renderer>().material;
            Assert.Equal(new Color(4, 4, 4), mat.color);
            // Instancing is off on the lit material, and that material belongs to this renderer
            // alone.
            Assert.False(mat.enableInstancing);
            // After 0.2 seconds, more than an eighth of a second, the colour is back to white.
            EngineHost.RunFor(0.2f);
            Assert.Equal(Color.white, mat.color);

            // a body hitting a door's back comes out 2 units in front; a blocked door stops it
            var ball = Body(new Vector3(20, 1, -1.4f));
            // The crate behind the blocked door stays at z -1.4, because the red block at z 2.5
            // stands where it would come out.
            var stopped = Body(new Vector3(30, 1, -1.4f));
            EngineHost.Step(1);
            Assert.Equal(new Vector3(20, 1, 2), ball.transform.position);
            Assert.Equal(new Vector3(30, 1, -1.4f), stopped.transform.position);

            // a popup target rises within 30 s, stays up 30 s, then sinks and waits
            var popup = Placed<PopupVoxel>(VoxelType.blockRed, new Vector3(50, 1, 0));
            var shutter = new GameObject("target"); shutter.SetActive(false); shutter.transform.SetParent(popup.transform, false);
            // The seed is reset after sampling, so the popup's first draw gets the same value as
            // the delay computed here.
            Random.InitState(3); var delay = 30f * Random.value; Random.InitState(3); // the start delay is random
            popup.ModeChanged(GameState.construction);
            // The start delay plus 3 seconds is enough for the target to be up, resting close to
            // one unit above the popup.
            EngineHost.RunFor(delay + 3f);
            Assert.True(shutter.activeSelf);
            Assert.InRange(shutter.transform.localPosition.y, 0.99f, 1f);
            // After 33 more seconds, its 30 seconds up are over, and it has sunk and been hidden.
            EngineHost.RunFor(33f);
            Assert.False(shutter.activeSelf);

            // Going back to construction stops the popup cycle and returns the lava floor to its
            // construction offset.
            GameStateManager.gameState = GameState.construction;
            lava.ModeChanged(GameState.destruction);
            popup.ModeChanged(GameState.destruction);
            EngineHost.RunFor(40f);
            Assert.False(shutter.activeSelf); // stopped outside destruction
            Assert.Equal(new Vector3(0, -2, 0), floor.center);
            // nodeLinks is static, so the door's link is cleared here and does not carry into
            // other tests.
            PathUpdateManager.nodeLinks.Clear();
        }
    }
}
