using Photon.Pun;
using UnityEngine;
using Xunit;

namespace Tests.Gameplay
{
    public class G8_Tests : EngineTest
    {
        static void Meta(VoxelType t, bool indestructible, u.VoxelDynamics dyn)
        {
            var m = ScriptableObject.CreateInstance<VoxelMetadata>();
            m.voxelType = t; m.isIndestructible = indestructible; m.durability = 100; m.dynamics = dyn;
            VoxelMetadata.all[(int)t] = null;
            m.RegisterSelf();
        }

        static VoxelData Block(VoxelType t, long id, Vector3 pos)
        {
            var vd = new GameObject(t + "(Clone)").AddComponent<VoxelData>();
            vd.voxelType = t; vd.SetId(id);
            vd.transform.position = pos;
            return vd;
        }

        [Fact]
        public void G8_BlocksTakeDamageBreakLooseAndDie()
        {
            var cm = new GameObject("cm"); cm.AddComponent<PhotonView>(); cm.AddComponent<ConstructionManager>();
            var me = new GameObject("me"); me.AddComponent<PhotonView>();
            PlayerCharacter.localInstance = me.AddComponent<PlayerCharacter>();
            Meta(VoxelType.blockRed, false, u.VoxelDynamics.mixed);
            Meta(VoxelType.blockBlue, true, u.VoxelDynamics.mixed);
            GameStateManager.gameState = GameState.destruction;
            ScoreManager.gameMode = GameMode.destruction;
            var red = Block(VoxelType.blockRed, 1, new Vector3(0, 1, 0));
            var blue = Block(VoxelType.blockBlue, 2, new Vector3(4, 1, 0));
            var demo = Block(VoxelType.blockRed, VoxelId.SetHeaderAndId(VoxelId.demoGizmoIdHeader, 3), new Vector3(8, 1, 0));
            Meta(VoxelType.balloonBlue, false, u.VoxelDynamics.mixed);
            var balloon = Block(VoxelType.balloonBlue, 3, new Vector3(6, 1, 0));
            u.VoxelLevel.voxels = new[] { null, red, blue, balloon };
            u.VoxelStruct.level = new u.VoxelStruct[4];
            u.VoxelStruct.level[3].c = new u.int3s(6, 1, 0);
            EngineHost.Step(1);
            Assert.Equal(100, red.currentDurability);

            red.TakeDamage(60, WeaponFamily.bazooka, red.transform.position);
            Assert.Equal(40, red.currentDurability);
            Assert.True(red.IsDynamic()); // a hit breaks it loose
            blue.TakeDamage(500, WeaponFamily.bazooka, blue.transform.position);
            Assert.Equal(100, blue.currentDurability); // indestructible
            Assert.True(blue.IsDynamic());

            red.lastHitBy = 5;
            red.TakeDamage(60, WeaponFamily.bazooka, red.transform.position);
            Assert.True(red.hasDestroyBeenCalled);
            Assert.False(red.gameObject.activeSelf);

            // a level balloon comes back fixed at its spawn after 30 s
            balloon.TakeDamage(150, WeaponFamily.bazooka, balloon.transform.position);
            Assert.False(balloon.gameObject.activeSelf);
            balloon.transform.position = new Vector3(6, -5, 0);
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
            Assert.Null(DestructionGameStateManager.GetVoxelData(9)); // unknown id is logged
            PlayerCharacter.localInstance = null;
        }

        [Fact]
        public void G8_VoxelIdsPackHeaderAndIndex()
        {
            long level = VoxelId.SetHeaderAndId(VoxelId.levelIdHeader, 7);
            long view = VoxelId.SetHeaderAndId(VoxelId.photonViewIdHeader, 1001);
            long gizmo = VoxelId.SetHeaderAndId(12, uint.MaxValue);
            Assert.Equal(7, level);
            Assert.True(VoxelId.IsLevelVoxel(level) && !VoxelId.IsGizmoVoxel(level));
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
            foreach (var t in new[] { VoxelType.poisonH3x3, VoxelType.invisibleNote + 2, VoxelType.oneWayDoor, VoxelType.lavaFloorLarge }) Meta(t, true, u.VoxelDynamics.mixed);
            T Placed<T>(VoxelType t, Vector3 pos) where T : VoxelData
            {
                var go = new GameObject(t + "(Clone)"); go.SetActive(false);
                var vd = go.AddComponent<T>(); vd.voxelType = t; go.AddComponent<BoxCollider>().size = Vector3.one * 2;
                go.transform.position = pos; go.SetActive(true);
                vd.ModeChanged(GameState.construction); // as GameStateManager tells every block on entering destruction
                return vd;
            }
            Rigidbody Body(string n, int layer, Vector3 pos)
            {
                var go = new GameObject(n) { layer = layer }; go.transform.position = pos;
                go.AddComponent<BoxCollider>(); return go.AddComponent<Rigidbody>();
            }

            // a player walking onto poison dies
            var me = new GameObject("me"); me.SetActive(false); me.AddComponent<PhotonView>();
            var pc = me.AddComponent<PlayerCharacter>(); me.layer = Layer.player; me.AddComponent<BoxCollider>(); me.AddComponent<Rigidbody>();
            me.transform.position = new Vector3(0, 50, 0); me.SetActive(true);
            PlayerCharacter.localInstance = pc;
            Placed<PoisonVoxel>(VoxelType.poisonH3x3, new Vector3(0, 1, 0));
            var note = Placed<NoteVoxel>(VoxelType.invisibleNote + 2, new Vector3(10, 1, 0));
            note.gameObject.AddComponent<MeshRenderer>();
            var door = Placed<OneWayDoorVoxel>(VoxelType.oneWayDoor, new Vector3(20, 1, 0));
            var blockedDoor = Placed<OneWayDoorVoxel>(VoxelType.oneWayDoor, new Vector3(30, 1, 0)); // a block stands in its exit
            var lava = Placed<LavaFloorVoxel>(VoxelType.lavaFloorLarge, new Vector3(40, 0, 0));
            EngineHost.Step(2);
            pc.hp = 100;
            me.transform.position = new Vector3(0, 2, 0);
            EngineHost.Step(2);
            Assert.True(pc.hp <= 0);
            PlayerCharacter.localInstance = null;
        }
    }
}
