using Daldatec.DataOld;
using Photon.Pun;
using UnityEngine;
using Xunit;
using G6 = Tests.Gameplay.G6_InputTests;

namespace Tests.Gameplay
{
    public class G7_LaunchTests : EngineTest
    {
        readonly Transform level = DestructionGameStateManager.levelTransform;
        public override void Dispose() { G6.Forget(); GameStateManager.gameState = GameState.earlyMenus; DestructionGameStateManager.levelTransform = level; base.Dispose(); }

        // The local player in a match, a level of catapult and red blocks.
        static void InPlay()
        {
            G6.Me();
            Tests.Meta.M6_Tests.ResetCatalog(); GameStateManager.gameState = GameState.destruction;
            var cm = new GameObject("cm"); cm.AddComponent<PhotonView>(); cm.AddComponent<ConstructionManager>();
            foreach (var t in new[] { VoxelType.catapult, VoxelType.blockRed }) G8_Tests.Meta(t, false, u.VoxelDynamics.mixed);
            u.VoxelLevel.voxels = new VoxelData[1];
        }

        // A buff picked up while holding the buff gun loads it: its barrel shows the buff's letter.
        [Fact]
        public void G7_BuffGunTakesTheBuffsPickedUp()
        {
            var pc = G6.Me(); Add<LightManager>();
            G1_Tests.Path(G6.Gun<BuffGun>(WeaponFamily.buffGun, null).transform, "barrel/BuffType", typeof(TMPro.TextMeshPro));
            pc.CmdSetWeapon(WeaponFamily.buffGun); EngineHost.RunFor(1f);
            var text = pc.CurrentWeapon.transform.Find("barrel/BuffType").GetComponent<TMPro.TextMeshPro>();
            string Take(BuffType t)
            {
                var go = new GameObject(t + "Buff", typeof(SphereCollider)) { layer = Layer.buff };
                go.AddComponent<Buff>().type = t; EngineHost.Step(2);
                Assert.True(go == null); // taken
                return text.text;
            }
            Assert.Equal("D", Take(BuffType.speed));
            Assert.Equal("D", Take(BuffType.extraLife)); // a life: nothing to load the gun with
            Assert.Equal("S", Take(BuffType.shield));
            Assert.Equal((BuffType.shield, true), (((BuffGun)pc.CurrentWeapon).buff, pc.hasShield));
        }

        // Blocks dropped on the catapult's loading helper snap into its nearest free slot.
        [Fact]
        public void G7_CatapultHelperSnapsBlocksIntoFreeSlots()
        {
            DestructionGameStateManager.levelTransform = new GameObject("level").transform;
            InPlay();
            var stand = G8_SpecialBlockTests.Placed<CatapultVoxel>(VoxelType.catapult, new Vector3(0, 0, 3), 1);
            var helper = G1_Tests.Path(stand.transform, "CatapultHelper", typeof(BoxCollider), typeof(CatapultHelper)).transform;
            helper.GetComponent<BoxCollider>().size = new Vector3(6, 0.25f, 2);
            stand.ModeChanged(GameState.construction); // as the state manager does on entering destruction
            Assert.Equal((DestructionGameStateManager.levelTransform, new Vector3(0, 0, 3)), (helper.parent, helper.position));
            stand.gameObject.SetActive(false); // the catapult taken up as a weapon (hidden): its helper stays
            var inSlot = G8_SpecialBlockTests.Placed<VoxelData>(VoxelType.blockRed, new Vector3(2, 1.125f, 3), 2); // the right slot taken (fixed)
            var block = G8_SpecialBlockTests.Placed<VoxelData>(VoxelType.blockRed, new Vector3(1.5f, 1f, 3.2f), 3);
            block.SetFree(false); block.rb.useGravity = false;
            EngineHost.Step(3);
            Assert.Equal(new Vector3(0, 1.125f, 3), block.transform.position); // the middle slot, the right one being taken
            Assert.True(block.rb.isKinematic);
        }

        // Another player behind the catapult wins over a nearer block; their own client is told to fly.
        [Fact]
        public void G7_CatapultLaunchesAPlayerBeforeABlock()
        {
            InPlay();
            G8_SpecialBlockTests.Placed<CatapultVoxel>(VoxelType.catapult, new Vector3(0, 0, 3), 1);
            var block = G8_SpecialBlockTests.Placed<VoxelData>(VoxelType.blockRed, new Vector3(1, 0, 1), 2); // 1 aside
            var friend = PhotonServer.AddPlayer("friend");
            var go = new GameObject("other", typeof(SphereCollider)) { layer = Layer.player }; go.SetActive(false); go.transform.position = new Vector3(-2, 0, 1); // 2 aside
            var other = go.AddComponent<PlayerCharacter>(); other.photonView = go.AddComponent<PhotonView>(); other.photonView.OwnerActorNr = friend.ActorNumber;
            other.rb = go.AddComponent<Rigidbody>(); other.rb.isKinematic = true; other.enabled = false; go.SetActive(true); // (only its body is used here)
            G1_Tests.Path(G6.Gun<Catapult>(WeaponFamily.catapult, null).transform, "CatapultA/CR_SPOON");
            var pc = PlayerCharacter.localInstance; pc.CmdSetWeapon(WeaponFamily.catapult, 1); EngineHost.RunFor(1f);
            var w = (Catapult)pc.CurrentWeapon;
            Input.SetMouseButton(0, true); EngineHost.Step(2);
            Assert.Equal(go, w.ammo);
            PhotonServer.Sent.Clear();
            Input.SetMouseButton(0, false); EngineHost.Step(2);
            var (to, _, args) = Assert.Single(PhotonServer.Sent, s => s.method == "RPCFiredByCatapult");
            Assert.Equal(friend, to);
            Assert.True(((Vector3)args[1]).z > 25f && other.rb.velocity.z > 25f); // flies ahead, shown here at once
            Assert.Null(block.rb); // left in place
        }
    }
}
