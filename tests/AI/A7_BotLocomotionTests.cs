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

        [Fact]
        public void A7_BaddieDeploysAndDrivesAGizmo()
        {
            A6_AiWanderTests.Scene();
            var ground = new GameObject("ground", typeof(BoxCollider)).transform; ground.localScale = new Vector3(200, 1, 200);
            ground.gameObject.layer = 24; // a floor of blocks: the bot's feet find it
            var me = PlayerCharacter.localInstance; // the player it drives at
            me.tr = me.transform; me.team = 1; me.hp = 100; me.livesLeft = 1; me.tr.position = new Vector3(0, 1, 40);
            me.photonView.OwnerActorNr = PhotonNetwork.LocalPlayer.ActorNumber;
            PlayerCharacter.allPlayers.Add(me);
            G9_Tests.GizmoData();
            var col = ScriptableObject.CreateInstance<VoxelMetadataCollection>(); Set(col, "voxelMetadataCollection", new VoxelMetadata[0]);
            Tests.Meta.M6_Tests.SetStatic<VoxelMetadataCollection>("m_instance", col); Tests.Meta.M6_Tests.SetStatic<VoxelMetadataCollection>("m_voxelDataDB", null);
            G11_Tests.MetaOf(VoxelType.blockRed, 5); G11_Tests.MetaOf(VoxelType.gizmoSteeringWheelL1, 5);
            var prefabs = new GameObject[VoxelMetadata.all.Length]; // the blocks, as the PrefabLoader hands them over
            foreach (var t in new[] { VoxelType.blockRed, VoxelType.gizmoSteeringWheelL1 })
            {
                var p = prefabs[(int)t] = EngineHost.CreatePrefab(t.ToString(), t == VoxelType.blockRed ? typeof(VoxelData) : typeof(u.SteeringWheel), typeof(BoxCollider));
                p.GetComponent<VoxelData>().voxelType = t; p.layer = 24;
            }
            SaveLoadManager.SetBlockPrefabs(prefabs);
            var gizmo = EngineHost.CreatePrefab(SaveLoadManager.gizmoPrefabName, typeof(PhotonView), typeof(Rigidbody), typeof(u.Gizmo));
            G11_Tests.Fill(gizmo.GetComponent<u.Gizmo>(), 0); gizmo.tag = u.Gizmo.goTag;
            PhotonNetwork.DefaultPool.ResourceCache[SaveLoadManager.gizmoPrefabName] = gizmo;
            var built = new GameObject("built"); // the AI's gizmo, as shipped in StreamingAssets: a block under a steering wheel
            foreach (var (t, y) in new[] { (VoxelType.blockRed, 1), (VoxelType.gizmoSteeringWheelL1, 3) })
            {
                var b = Object.Instantiate(prefabs[(int)t]); b.transform.SetParent(built.transform); b.transform.localPosition = new Vector3(0, y, 0);
            }
            System.IO.Directory.CreateDirectory(Application.streamingAssetsPath + "/gizmo");
            System.IO.File.WriteAllBytes(FileLocations.AiGizmoPath(3), GameArchive.SaveArchive(built, null));
            Object.Destroy(built);
            SaveLoadManager.cachedAiGizmo[3] = null; LoginManager.user = new UserRecord { ugid = 5 };
            SingleMonoBehaviour<CameraWeatherManager>.instance = null; Add<SaveLoadManager>(); Add<CameraWeatherManager>();

            var a = AiWander.Spawn("Wander", new Vector3(0, 1, 0), Quaternion.identity, 2, 3).GetComponent<AiWander>();
            Assert.True(EngineHost.RunUntil(() => a.isDriving, 1200)); // it walked, its gizmo meter was full: it deploys its gizmo and takes the wheel
            var g = a.GetGizmo();
            Assert.Same(a, g.controller);
            Assert.IsType<u.SteeringWheel>(a.gizmoSeat);
            Assert.Equal(17.25f, g.topSpeed, 3); // an AI driver gets the tuned stats
            EngineHost.Step(3);
            var v = a.rb.velocity;
            EngineHost.Step(10);
            Assert.Equal(v, a.rb.velocity); // its legs are idle now...
            Assert.True(g.inputThrottle != 0 && Mathf.Abs(g.inputThrottle) <= 1 && Mathf.Abs(g.inputTurn) <= 1); // ...it works the gizmo's throttle and wheel
            Tests.Meta.M6_Tests.SetStatic<VoxelMetadataCollection>("m_instance", null); Tests.Meta.M6_Tests.SetStatic<VoxelMetadataCollection>("m_voxelDataDB", null);
            LoginManager.user = default; PlayerCharacter.allPlayers.Clear(); AiWander.allAis.Clear(); SaveLoadManager.cachedAiGizmo[3] = null;
            SingleMonoBehaviour<SaveLoadManager>.instance = null; SingleMonoBehaviour<CameraWeatherManager>.instance = null;
        }
    }
}