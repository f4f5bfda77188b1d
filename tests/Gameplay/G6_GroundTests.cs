using UnityEngine;
using Xunit;

namespace Tests.Gameplay
{
    public class G6_GroundTests : EngineTest
    {
        public override void Dispose() { G6_InputTests.Forget(); base.Dispose(); }

        // A 2-unit level block (no voxel data) whose top is at y = 0 under the given spot.
        internal static GameObject Block(float x)
        {
            var b = new GameObject("block", typeof(BoxCollider)) { layer = Layer.dynamicCube };
            b.GetComponent<BoxCollider>().size = Vector3.one * 2; b.transform.position = new Vector3(x, -1, 0);
            return b;
        }

        [Fact]
        public void G6_StandsFliesWithTheJetpackAndLands()
        {
            var pc = G6_InputTests.Me(); pc.rb.useGravity = true;
            var block = Block(0);
            SaveLoadManager.weaponPrefabs[(int)WeaponFamily.jetpack] = EngineHost.CreatePrefab("Jetpack", typeof(Jetpack));
            pc.CmdSetJetpack(true);
            EngineHost.RunFor(1f);
            Assert.True(pc.onGround && pc.hasJetpack); // held up on the block against gravity
            Assert.Equal(0f, pc.rb.position.y, 1);
            Assert.Equal((block, "footstepGrass"), (Get<GameObject>(pc, "lastStandingOn"), Get<string>(pc, "footstepSound"))); // no voxel: grass

            G6_InputTests.Press(KeyCode.Space); // on the ground: a jump, no jetpack
            Assert.False(pc.currentJetpack.isOn);
            EngineHost.RunFor(0.3f);
            Assert.True(pc.inFlight && pc.rb.position.y > 1f);
            Assert.Equal(1, pc.inAirJumpCount); // one jump left in the air

            Input.SetKey(KeyCode.Space, true); EngineHost.Step(1); // in the air: the jetpack
            Assert.True(pc.currentJetpack.isOn);
            Input.SetKey(KeyCode.Space, false); EngineHost.Step(1);
            Assert.False(pc.currentJetpack.isOn);

            pc.rb.position = pc.transform.position = new Vector3(3, 2, 0); pc.rb.velocity = Vector3.zero; // drifted over the edge: nothing below
            EngineHost.RunFor(0.2f);
            Assert.True(pc.inFlight && pc.rb.velocity.y < 0);
            Block(3); // a block to come down on
            Assert.True(EngineHost.RunUntil(() => pc.onGround, 200));
            EngineHost.RunFor(0.5f);
            Assert.Equal(0f, pc.rb.position.y, 1); // landed on it
        }

        [Fact]
        public void G6_OnIceTheStickSetsTheStride()
        {
            var pc = G6_InputTests.Me(); pc.rb.useGravity = true;
            G8_Tests.Meta(VoxelType.ice, true, u.VoxelDynamics.kinematic);
            var ice = Block(0); ice.SetActive(false); ice.AddComponent<VoxelData>().voxelType = VoxelType.ice; ice.SetActive(true);
            var anim = pc.transform.Find("Avatar_Mesh/Avatar_Animator").GetComponent<Animator>();
            UnityStandardAssets.CrossPlatformInput.CrossPlatformInputManager.SetAxis("Horizontal", 0.5f); // the joystick pushed right
            EngineHost.RunFor(0.5f);
            Assert.Same(ice, Get<GameObject>(pc, "lastStandingOn"));
            Assert.Equal((4f, 4f), (anim.GetFloat("MoveX"), anim.GetFloat("Speed"))); // stick times the 8 units/s walking speed
            UnityStandardAssets.CrossPlatformInput.CrossPlatformInputManager.SetAxis("Horizontal", 0f);
            EngineHost.Step(2);
            Assert.Equal(0f, anim.GetFloat("MoveX"), 2); // stick released: the body's own (still) velocity
        }
    }
}
