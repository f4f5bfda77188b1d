using System.Collections.Generic;
using AI;
using AI.Core;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace Tests.AI
{
    public class A3_AgentTests : EngineTest
    {
        internal static void JoinRoom()
        {
            EngineHost.Build(() =>
            {
                new GameObject("astar").AddComponent<Pathfinding.AstarPath>();
                var nvr = new GameObject("nvr").AddComponent<NewtonVR.NVRPlayer>();
                nvr.RightHand = new GameObject("hand").AddComponent<NewtonVR.NVRHand>();
                CameraManager.camera = new GameObject("cam").AddComponent<Camera>();
                var me = new GameObject("me"); // the local player, left inactive: only its id is read
                me.SetActive(false);
                PlayerCharacter.localInstance = me.AddComponent<PlayerCharacter>();
                PlayerCharacter.localInstance.photonView = me.AddComponent<PhotonView>();
                var gsm = new GameObject("gsm").AddComponent<GameStateManager>();
                gsm.enabled = false; // only its floating-text prefab is used here
                gsm.floatingTextPrefab = EngineHost.CreatePrefab("ft", typeof(TMPro.TextMeshPro), typeof(FloatingText));
            });
            PhotonNetwork.ConnectUsingSettings();
            EngineHost.Step();
            PhotonNetwork.JoinOrCreateRoom("ai", null, null);
            EngineHost.Step();
        }

        internal static GameObject AgentPrefab(string name, AIType type, Node root, System.Type motion = null)
        {
            var go = EngineHost.CreatePrefab(name, typeof(PhotonView), typeof(Rigidbody), typeof(CapsuleCollider), typeof(Pathfinding.Seeker), motion ?? typeof(BotAI), typeof(Animator), typeof(AgentController));
            foreach (var n in new[] { "mesh", "InvulnBuffFX" }) new GameObject(n, typeof(SkinnedMeshRenderer)).transform.SetParent(go.transform, false);
            var stats = ScriptableObject.CreateInstance<AIStatsData>();
            stats.aiType = type;
            var ac = go.GetComponent<AgentController>();
            ac.baseStats = stats;
            ac.behaviorTree = new BehaviorTree(name, null) { Root = root };
            PhotonNetwork.DefaultPool.ResourceCache[name] = go;
            return go;
        }

        [Fact]
        public void A3_NetworkedAgentSpawnsThinksAndDies()
        {
            JoinRoom();
            AIManager.allAis.Clear();
            AIManager.maxAis = 1;
            int ticks = 0;
            AgentPrefab("Baddie", AIType.small, new ActionNode("Tick", c => ticks++));
            Assert.True(AIManager.Spawn("Baddie", new Vector3(1, 0, 1)));
            Assert.False(AIManager.Spawn("Baddie", Vector3.zero)); // cap reached
            Assert.True(AIManager.SpawnNoLimit("Baddie", Vector3.zero));
            Assert.Equal(2, AIManager.CountByType(AIType.small));
            var a = AIManager.allAis[0];
            Assert.True(a.id <= -101);
            EngineHost.Step(10);
            Assert.True(ticks >= 10);
            var view = a.GetComponent<PhotonView>();
            view.RPC("RPCAITakeDamage", RpcTarget.All, 30f, 7, 0, 0f, 0f);
            Assert.Equal(100f, a.hp); // still invulnerable just after spawn
            EngineHost.RunFor(1.1f);
            view.RPC("RPCAITakeDamage", RpcTarget.All, 30f, 7, 0, 0f, 0f);
            Assert.Equal(70f, a.hp);
            Assert.Equal(30f, a.Context.HateList.GetHate(7));
            view.RPC("RPCAITakeDamage", RpcTarget.All, 80f, 7, 0, 0f, 0f);
            EngineHost.Step(2);
            Assert.True(a == null);
            Assert.Single(AIManager.allAis);
            AIManager.DespawnAll();
            EngineHost.Step();
            Assert.Empty(AIManager.allAis);
        }
    }
}
