using System.Collections.Generic;
using AI;
using AI.Actions;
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
            [Fact]
        public void A3_AttacksRunAsTheTreesRunThem()
        {
            JoinRoom();
            AIManager.allAis.Clear(); AIManager.maxAis = 20; PlayerCharacter.allPlayers.Clear();
            new GameObject("ground", typeof(BoxCollider)).transform.localScale = new Vector3(400, 1, 400);
            PhotonNetwork.DefaultPool.ResourceCache["BowlingBallAI"] = EngineHost.CreatePrefab("BowlingBallAI", typeof(PhotonView));
            var victims = new List<AgentController>();
            float t0 = Time.time;
            Node Attack(Node n) => new SequenceNode("Attack", new ActionNode("Target", c => c.Set<PlayerOrAi>("targetPlayer",
                victims.Find(v => v && (v.tr.position - c.Source.tr.position).sqrMagnitude < 100))), n);
            AgentController Spawn(string name, Vector3 at) { Assert.True(AIManager.SpawnNoLimit(name, at)); return AIManager.allAis[^1]; }
            AgentPrefab("Victim", AIType.small, new ActionNode("Idle", c => { }));
            AgentPrefab("Meleer", AIType.small, Attack(new MeleeAttack("Melee"))).GetComponent<AgentController>().baseStats.maxAttackRange = 4;
            AgentPrefab("Shooter", AIType.small, Attack(new ProjectileAttack("Shoot")));
            Set(AgentPrefab("Sporer", AIType.small, Attack(new SporeAttack("Spore"))).GetComponent<AgentController>(), "sporeEffect", EngineHost.CreatePrefab("spores"));
            AgentPrefab("Whirler", AIType.small, Attack(new WhirlAttack("Whirl")));
            AgentPrefab("Digger", AIType.small, new SelectorNode("Dig", new ConditionNode("Early?", c => Time.time < t0 + 2, new Burrow("Burrow")), new Unburrow("Unburrow")));
            var melee = Spawn("Meleer", new Vector3(3, 1, 0));
            var shooter = Spawn("Shooter", new Vector3(40, 1, 8));
            var sporer = Spawn("Sporer", new Vector3(80, 1, 3));
            var whirler = Spawn("Whirler", new Vector3(120, 1, 5));
            var digger = Spawn("Digger", new Vector3(0, 1, 60));
            foreach (var x in new[] { 0, 40, 80, 120 }) victims.Add(Spawn("Victim", new Vector3(x, 1, 0)));
            var me = PlayerCharacter.localInstance; // a player in the whirl's reach
            me.tr = me.transform; me.rb = me.gameObject.AddComponent<Rigidbody>(); me.hp = 100;
            me.tr.position = new Vector3(120, 1, -3);
            PlayerCharacter.allPlayers.Add(me);
            whirler.hp = 50;
            EngineHost.RunFor(1.5f);
            Assert.Equal(100, victims[0].hp); // the first blast came while it was still invulnerable
            Assert.Single(Object.FindObjectsOfType<PhotonView>(), v => v.name.StartsWith("BowlingBallAI")); // one shot, then its cooldown
            Assert.True(sporer.IsSporeAttackActive);
            Assert.True(Get<bool>(whirler, "whirlAttackInProgress")); // whirling...
            System.Console.WriteLine($"DBG {whirler.hp} {me.rb.velocity} {me.hasAuthority} {me.isGhostOrDead} {whirler.tr.position}");
            Assert.True(whirler.hp > 50 && me.rb.velocity.z > 0); // ...drains and pulls the player in
            digger.GetComponent<PhotonView>().RPC("RPCAITakeDamage", RpcTarget.All, 30f, 7, 0, 0f, 0f);
            Assert.True(digger.hp == 100 && digger.rb.isKinematic); // burrowed: no damage
            EngineHost.RunFor(1.5f);
            Assert.Equal(95, victims[0].hp); // the second blast, at a quarter for a low force factor
            digger.GetComponent<PhotonView>().RPC("RPCAITakeDamage", RpcTarget.All, 30f, 7, 0, 0f, 0f);
            Assert.True(digger.hp == 70 && !digger.rb.isKinematic);
            EngineHost.RunFor(8f);
            Assert.False(Get<bool>(whirler, "whirlAttackInProgress")); // the whirl is over
            PlayerCharacter.allPlayers.Clear();
        }
    }
}
