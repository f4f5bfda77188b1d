using AI;
using Photon.Pun;
using Tests.Gameplay;
using AI.Core;
using UnityEngine;
using Xunit;

namespace Tests.AI
{
    public class A7_BotLocomotionTests : EngineTest
    {
        [Fact]
        public void A7_BotFollowsSeekerPathOnFoot()
        {
            A3_AgentTests.JoinRoom();
            AIManager.allAis.Clear();
            var goal = new Vector3(0, 0, 15);
            new GameObject("ground", typeof(BoxCollider)).transform.localScale = new Vector3(100, 1, 100);
            A3_AgentTests.AgentPrefab("Walker", AIType.small, new ConditionNode("NoTarget?", c => !c.ContainsKey("go"),
                new ActionNode("Go", c => { c.Set("go", true); c.Agent.SetTarget(goal); })));
            Assert.True(AIManager.SpawnNoLimit("Walker", new Vector3(0, 1, 0)));
            var bot = AIManager.allAis[0].GetComponent<BotAI>();
            EngineHost.RunFor(3f);
            Assert.Equal(goal, bot.Target);
            Assert.True(bot.transform.position.z > 3f, bot.transform.position.ToString());
            AIManager.allAis.Clear();
        }

        // The blocks (as the PrefabLoader hands them over), the networked gizmo prefab, and the AI's gizmo as
        // shipped in StreamingAssets: a block under a steering wheel, on four wheels.
        static byte[] AiGizmo()
        {
            G9_Tests.GizmoData();
            var col = ScriptableObject.CreateInstance<VoxelMetadataCollection>(); Set(col, "voxelMetadataCollection", new VoxelMetadata[0]);
            Tests.Meta.M6_Tests.SetStatic<VoxelMetadataCollection>("m_instance", col); Tests.Meta.M6_Tests.SetStatic<VoxelMetadataCollection>("m_voxelDataDB", null);
            var prefabs = new GameObject[VoxelMetadata.all.Length];
            foreach (var (t, type) in new[] { (VoxelType.blockRed, typeof(VoxelData)), (VoxelType.gizmoSteeringWheelL1, typeof(u.SteeringWheel)), (VoxelType.gizmoWheelL1, typeof(WheelVoxel)) })
            {
                G11_Tests.MetaOf(t, 5);
                var p = prefabs[(int)t] = EngineHost.CreatePrefab(t.ToString(), type, typeof(BoxCollider));
                p.GetComponent<VoxelData>().voxelType = t; p.layer = 24;
            }
            SaveLoadManager.SetBlockPrefabs(prefabs);
            var gizmo = EngineHost.CreatePrefab(SaveLoadManager.gizmoPrefabName, typeof(PhotonView), typeof(Rigidbody), typeof(u.Gizmo));
            G11_Tests.Fill(gizmo.GetComponent<u.Gizmo>(), 0); gizmo.tag = u.Gizmo.goTag;
            PhotonNetwork.DefaultPool.ResourceCache[SaveLoadManager.gizmoPrefabName] = gizmo;
            var built = new GameObject("built");
            foreach (var (t, x, y, z) in new[] { (VoxelType.blockRed, 0, 1, 0), (VoxelType.gizmoSteeringWheelL1, 0, 3, 0), (VoxelType.gizmoWheelL1, -2, 0, -2),
                (VoxelType.gizmoWheelL1, 2, 0, -2), (VoxelType.gizmoWheelL1, -2, 0, 2), (VoxelType.gizmoWheelL1, 2, 0, 2) })
            {
                var b = Object.Instantiate(prefabs[(int)t]); b.transform.SetParent(built.transform); b.transform.localPosition = new Vector3(x, y, z);
            }
            var bytes = GameArchive.SaveArchive(built, null);
            Object.Destroy(built);
            SingleMonoBehaviour<CameraWeatherManager>.instance = null; Add<CameraWeatherManager>();
            return bytes;
        }

        static void Ground(float y) // a floor of blocks: feet and wheels find it
        {
            var ground = new GameObject("ground", typeof(BoxCollider)) { layer = 24 }.transform; ground.localScale = new Vector3(200, 1, 200); ground.position = new Vector3(0, y, 0);
        }

        [Fact]
        public void A7_BaddieDeploysAndDrivesAGizmo()
        {
            A6_AiWanderTests.Scene();
            Ground(0);
            var me = PlayerCharacter.localInstance; // the player it drives at
            me.tr = me.transform; me.team = 1; me.hp = 100; me.livesLeft = 1; me.tr.position = new Vector3(0, 1, 40);
            me.photonView.OwnerActorNr = PhotonNetwork.LocalPlayer.ActorNumber;
            PlayerCharacter.allPlayers.Add(me);
            System.IO.Directory.CreateDirectory(Application.streamingAssetsPath + "/gizmo");
            System.IO.File.WriteAllBytes(FileLocations.AiGizmoPath(3), AiGizmo());
            SaveLoadManager.cachedAiGizmo[3] = null; LoginManager.user = new UserRecord { ugid = 5 };
            Add<SaveLoadManager>();

            var a = AiWander.Spawn("Wander", new Vector3(0, 1, 0), Quaternion.identity, 2, 3).GetComponent<AiWander>();
            Assert.True(EngineHost.RunUntil(() => a.isDriving, 1200)); // it walked, its gizmo meter was full: it deploys its gizmo and takes the wheel
            var g = a.GetGizmo();
            Assert.Same(a, g.controller);
            Assert.IsType<u.SteeringWheel>(a.gizmoSeat);
            Assert.Equal(17.25f, g.topSpeed, 3); // an AI driver gets the tuned stats
            EngineHost.Step(13); // the AI's inputs reach the gizmo's physics step:
            Assert.Equal((4, false), (g.supportWheelContactCount, g.isFlying)); // it sits on its four wheels' shocks
            Assert.True(EngineHost.RunUntil(() => g.rb.velocity.magnitude > 2, 300)); // it works the throttle and wheel: the gizmo rolls...
            var goal = a.GetComponent<BotAI>().Target; var d0 = Vector3.Distance(g.transform.position, goal);
            EngineHost.RunFor(2f);
            Assert.True(Vector3.Distance(g.transform.position, goal) < d0 - 4, g.transform.position.ToString()); // ...along its path to the goal
            Assert.True(Mathf.Abs(g.rb.velocity.y) < 0.5f && g.transform.position.y > 1, g.rb.velocity.ToString()); // level, on its wheels
            Assert.True(Vector3.Distance(a.gizmoSeat.GetMountPoint(), a.transform.position) < 0.5f); // its driver rides along
            Cleanup();
        }

        [Fact]
        public void A7_GizmoFallsWithoutGroundRestsOnItsWheelsAndBrakes()
        {
            A3_AgentTests.JoinRoom();
            var g = PhotonNetwork.Instantiate(SaveLoadManager.gizmoPrefabName, new Vector3(3, 5, 0), Quaternion.identity, 0, new object[] { AiGizmo(), 5 << 10, -1 }).GetComponent<u.Gizmo>();
            EngineHost.Step(10);
            Assert.Equal((0, 0, true), (g.supportWheelContactCount, g.totalWheelContactCount, g.isFlying)); // no ground under its wheels: it falls straight down
            Assert.True(g.rb.velocity.y < -1 && g.rb.velocity.x == 0 && g.rb.velocity.z == 0, g.rb.velocity.ToString());
            Ground(g.transform.position.y - 2f);
            EngineHost.RunFor(2f);
            Assert.Equal((4, false), (g.supportWheelContactCount, g.isFlying)); // its shocks hold it up; no driver, no drift
            Assert.True(Mathf.Abs(g.rb.velocity.y) < 0.05f && new Vector2(g.transform.position.x - 3, g.transform.position.z).magnitude < 0.01f, g.transform.position.ToString());
            g.inputThrottle = 1; sbyte top = 0; // full throttle from rest: it climbs the gears, each shift coasting through the clutch
            for (var i = 0; i < 480; i++) { EngineHost.Step(1); Assert.True(g.gear >= top, $"{i}: gear {g.gear} after {top}"); top = g.gear; } // 8 s
            Assert.True(top >= 2 && Mathf.Abs(g.rb.velocity.magnitude / g.topSpeed - 1) < 0.15f, g.rb.velocity.magnitude + " of " + g.topSpeed);
            g.inputThrottle = 0; EngineHost.RunFor(4f); // released, it rolls to a stop
            Assert.True(g.rb.velocity.magnitude < 0.05f, g.rb.velocity.ToString());
            float Slowed(float throttle)
            {
                g.rb.velocity = g.transform.forward * 8; g.inputThrottle = throttle; g.gear = 3; // in top gear: no shift, no clutch
                EngineHost.Step(5);
                return 8 - Vector3.Dot(g.rb.velocity, g.transform.forward);
            }
            var (brake, coast, drive) = (Slowed(-1), Slowed(0), Slowed(1));
            Assert.True(brake > coast && coast > 0 && coast > drive); // throttle against motion brakes harder than rolling on; with it, it drives
            Cleanup();
        }

        static void Cleanup()
        {
            Tests.Meta.M6_Tests.SetStatic<VoxelMetadataCollection>("m_instance", null); Tests.Meta.M6_Tests.SetStatic<VoxelMetadataCollection>("m_voxelDataDB", null);
            LoginManager.user = default; PlayerCharacter.allPlayers.Clear(); AiWander.allAis.Clear(); SaveLoadManager.cachedAiGizmo[3] = null;
            SingleMonoBehaviour<SaveLoadManager>.instance = null; SingleMonoBehaviour<CameraWeatherManager>.instance = null;
        }
    }
}
