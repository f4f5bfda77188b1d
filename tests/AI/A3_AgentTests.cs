/*
 * Holds shared helpers and two networked agent tests. JoinRoom builds a minimal scene, connects to
 * Photon and joins a room. AgentPrefab registers an agent prefab whose behavior tree is a given
 * root, so AIManager can spawn it by name. ClearPopups empties FloatingText's static pool after a
 * test. The tests spawn agents, step the engine and check spawning limits, invulnerability,
 * damage, hate, death, attacks, burrowing, loot and scoring.
 */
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
        /// <summary>
        /// Other test classes call this first; it must come before any AgentPrefab spawn, since
        /// spawning needs a joined room.
        /// </summary>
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
            ScoreManager.hasGameEnded = false; // a match under way
            // The engine is stepped after connecting and again after joining, so each network call
            // has a frame to take effect before the next one.
            PhotonNetwork.ConnectUsingSettings();
            EngineHost.Step();
            PhotonNetwork.JoinOrCreateRoom("ai", null, null);
            EngineHost.Step();
        }

        /// <summary>
        /// The private static field is read by reflection and cast to IList; renaming it or
        /// changing its type makes this throw.
        /// </summary>
        internal static void ClearPopups() => // damage popups pooled by FloatingText went with the scene
            ((System.Collections.IList)typeof(FloatingText).GetField("_pool", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Clear();

        /// <summary>
        /// Builds a prefab with a Photon view, physics, a path seeker, a motion component (BotAI
        /// unless one is given), an animator and an AgentController. It adds two skinned-mesh
        /// children named "mesh" and "InvulnBuffFX", fresh stats carrying the given AI type, and a
        /// tree with the given root.
        /// </summary>
        internal static GameObject AgentPrefab(string name, AIType type, Node root, System.Type motion = null)
        {
            var go = EngineHost.CreatePrefab(name, typeof(PhotonView), typeof(Rigidbody), typeof(CapsuleCollider), typeof(Pathfinding.Seeker), motion ?? typeof(BotAI), typeof(Animator), typeof(AgentController));
            foreach (var n in new[] { "mesh", "InvulnBuffFX" }) new GameObject(n, typeof(SkinnedMeshRenderer)).transform.SetParent(go.transform, false);
            var stats = ScriptableObject.CreateInstance<AIStatsData>();
            stats.aiType = type;
            var ac = go.GetComponent<AgentController>();
            ac.baseStats = stats;
            ac.behaviorTree = new BehaviorTree(name, null) { Root = root };
            // Registering under the name lets Photon instantiate the prefab by that name; a later
            // call with the same name replaces the earlier prefab.
            PhotonNetwork.DefaultPool.ResourceCache[name] = go;
            return go;
        }

        [Fact]
        public void A3_NetworkedAgentSpawnsThinksAndDies()
        {
            // Runs before JoinRoom, with no prefab registered under the name, so the spawn fails.
            Assert.False(AIManager.SpawnNoLimit("NoBaddie", Vector3.zero)); // nothing instantiated: no agent
            JoinRoom();
            AIManager.allAis.Clear();
            // With the cap at 1, the second Spawn is refused while SpawnNoLimit ignores the cap,
            // so CountByType sees 2.
            AIManager.maxAis = 1;
            int ticks = 0;
            AgentPrefab("Baddie", AIType.small, new ActionNode("Tick", c => ticks++));
            Assert.True(AIManager.Spawn("Baddie", new Vector3(1, 0, 1)));
            Assert.False(AIManager.Spawn("Baddie", Vector3.zero)); // cap reached
            Assert.True(AIManager.SpawnNoLimit("Baddie", Vector3.zero));
            Assert.Equal(2, AIManager.CountByType(AIType.small));
            var a = AIManager.allAis[0];
            // Spawned agents are expected to carry ids at or below -101.
            Assert.True(a.id <= -101);
            EngineHost.Step(10);
            // The tree root runs at least once per step, so ten steps give ten or more ticks.
            Assert.True(ticks >= 10);
            var view = a.GetComponent<PhotonView>();
            // 30 damage from source id 7; the hate list is keyed by that id (see below).
            view.RPC("RPCAITakeDamage", RpcTarget.All, 30f, 7, 0, 0f, 0f);
            Assert.Equal(100f, a.hp); // still invulnerable just after spawn
            // 1.1 s of game time is past the spawn invulnerability, so the next hit lands.
            EngineHost.RunFor(1.1f);
            view.RPC("RPCAITakeDamage", RpcTarget.All, 30f, 7, 0, 0f, 0f);
            // 100 - 30 = 70, and the 30 damage is recorded as hate for id 7.
            Assert.Equal(70f, a.hp);
            Assert.Equal(30f, a.Context.HateList.GetHate(7));
            // 80 more damage exceeds the 70 left. Two steps later the destroyed agent compares
            // equal to null through Unity's overloaded ==, and only the second agent remains in
            // allAis.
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
            // The camera fields are saved so they can be restored at the end. The camera is placed
            // at the origin looking along +z, so agents at negative z are behind it.
            var (camC, camZ) = (CameraManager.cameraC, CameraManager.cameraZ);
            CameraManager.cameraC = default; CameraManager.cameraZ = new Unity.Mathematics.float3(0, 0, 1);
            // Static lists are cleared so agents and players left by earlier tests are neither
            // targeted nor counted.
            AIManager.allAis.Clear(); AIManager.maxAis = 20; PlayerCharacter.allPlayers.Clear(); PlayerOrAi.all.Clear();
            // Bare prefabs are registered under the names the shooter and the topper instantiate,
            // so their projectiles can be counted by name below.
            foreach (var n in new[] { "BowlingBallAI", "WhirlerExplodingTop" }) PhotonNetwork.DefaultPool.ResourceCache[n] = EngineHost.CreatePrefab(n, typeof(PhotonView));
            var victims = new List<AgentController>();
            float t0 = Time.time;
            // Wraps an attack in a sequence whose first step targets the first living victim
            // within 10 units (squared distance under 100). The `v &&` check skips destroyed
            // victims. For example, the meleer at (3,1,-20) and its victim at (0,1,-20) are 3
            // apart (squared distance 9).
            Node Attack(Node n) => new SequenceNode("Attack", new ActionNode("Target", c => c.Set<PlayerOrAi>("targetPlayer",
                victims.Find(v => v && (v.tr.position - c.Source.tr.position).sqrMagnitude < 100))), n);
            // Relies on SpawnNoLimit appending the new agent to the end of allAis.
            AgentController Spawn(string name, Vector3 at) { Assert.True(AIManager.SpawnNoLimit(name, at)); AIManager.allAis[^1].rb.useGravity = false; return AIManager.allAis[^1]; } // no floor here
            AgentPrefab("Victim", AIType.small, new ActionNode("Idle", c => { }));
            // A reach of 4 covers the victim 3 units away.
            AgentPrefab("Meleer", AIType.small, Attack(new MeleeAttack("Melee"))).GetComponent<AgentController>().baseStats.maxAttackRange = 4;
            AgentPrefab("Shooter", AIType.small, Attack(new ProjectileAttack("Shoot")));
            // The private sporeEffect field is set by reflection; its clone is later found as a
            // child named "spores(Clone)".
            Set(AgentPrefab("Sporer", AIType.small, Attack(new SporeAttack("Spore"))).GetComponent<AgentController>(), "sporeEffect", EngineHost.CreatePrefab("spores", typeof(ParticleSystem), typeof(u.PooledEffect)));
            AgentPrefab("Whirler", AIType.small, Attack(new WhirlAttack("Whirl")));
            AgentPrefab("Topper", AIType.Whirler, Attack(new WhirlProjectileAttack("Top")));
            AgentPrefab("Charger", AIType.medium, Attack(new ChargeAttack("Charge")));
            var coin = new GameObject("coin"); coin.SetActive(false);
            // For the first 2 s the condition holds and the digger burrows; after that the
            // selector falls through to Unburrow. When it dies, its loot table drops the inactive
            // coin object.
            AgentPrefab("Digger", AIType.small, new SelectorNode("Dig", new ConditionNode("Early?", c => Time.time < t0 + 2, new Burrow("Burrow")), new Unburrow("Unburrow"))).AddComponent<LootTable>().drops[coin] = 1;
            var melee = Spawn("Meleer", new Vector3(3, 1, -20)); // behind the camera: no hit effects
            var shooter = Spawn("Shooter", new Vector3(40, 1, 8));
            var sporer = Spawn("Sporer", new Vector3(80, 1, 3));
            var whirler = Spawn("Whirler", new Vector3(120, 1, 5));
            var digger = Spawn("Digger", new Vector3(0, 1, 60));
            var charger = Spawn("Charger", new Vector3(200, 1, -8));
            Spawn("Topper", new Vector3(160, 1, 8));
            // Victims stand 40 apart along x, each within 10 units of one attacker and far from
            // the others. The first stands at z -20 beside the meleer.
            foreach (var x in new[] { 0, 40, 80, 120, 160, 200 }) victims.Add(Spawn("Victim", new Vector3(x, 1, x == 0 ? -20 : 0)));
            victims.ForEach(v => v.rb.isKinematic = true); melee.rb.isKinematic = true; // they stand still
            var me = PlayerCharacter.localInstance; // a player in the whirl's reach
            // At (120,1,-3) the player is 8 units from the whirler at (120,1,5), so a positive z
            // velocity means it is being pulled toward it.
            me.tr = me.transform; me.rb = me.gameObject.AddComponent<Rigidbody>(); me.hp = 100; me.livesLeft = 1;
            me.tr.position = new Vector3(120, 1, -3);
            PlayerCharacter.allPlayers.Add(me);
            whirler.hp = 50;
            EngineHost.RunFor(1.5f);
            Assert.Equal(100, victims[0].hp); // the first blast came while it was still invulnerable
            Assert.Single(Object.FindObjectsOfType<PhotonView>(), v => v.name.StartsWith("BowlingBallAI")); // one shot, then its cooldown
            Assert.Single(Object.FindObjectsOfType<PhotonView>(), v => v.name.StartsWith("WhirlerExplodingTop")); // one top thrown, then its cooldown
            Assert.True(sporer.IsSporeAttackActive);
            var spores = sporer.tr.Find("spores(Clone)"); // its spore cloud, on it
            Assert.True(spores.gameObject.activeSelf);
            Assert.True(Get<bool>(whirler, "whirlAttackInProgress")); // whirling...
            Assert.True(whirler.hp > 50 && me.rb.velocity.z > 0); // ...drains and pulls the player in
            digger.GetComponent<PhotonView>().RPC("RPCAITakeDamage", RpcTarget.All, 30f, 7, 0, 0f, 0f);
            // 100 hp and a kinematic body show the burrow is still on at about 1.5 s.
            Assert.True(digger.hp == 100 && digger.rb.isKinematic); // burrowed: no damage
            EngineHost.RunFor(1.5f);
            Assert.True(charger.rb.isKinematic && charger.tr.position.z > 5); // wound up, now charging through its target
            Assert.Equal(95, victims[0].hp); // the second blast, at a quarter for a low force factor
            digger.GetComponent<PhotonView>().RPC("RPCAITakeDamage", RpcTarget.All, 30f, 7, 0, 0f, 0f);
            // After the 2 s window the digger has unburrowed, so the same 30 damage takes it to
            // 70.
            Assert.True(digger.hp == 70 && !digger.rb.isKinematic);
            // Eight more seconds let the charge and the whirl run their course.
            EngineHost.RunFor(8f);
            Assert.False(charger.rb.isKinematic); // pushed, slammed, back to physics
            Assert.False(Get<bool>(whirler, "whirlAttackInProgress")); // the whirl is over
            Assert.True(sporer.tr.Find("spores(Clone)") == spores && spores.gameObject.activeSelf); // the cloud ended after 5 s; a new attack took it back from the pool

            // the local player finishes the digger: its loot drops and the kill scores
            var player = LoginManager.player;
            // The login player and score are swapped for test values and restored afterwards.
            LoginManager.player = new ServerPlayer { matches = 3 }; ScoreManager.pointsScored = 0;
            // 80 damage credited to the local actor exceeds the digger's remaining 70 hp.
            digger.GetComponent<PhotonView>().RPC("RPCAITakeDamage", RpcTarget.All, 80f, PhotonNetwork.LocalPlayer.ActorNumber, 0, 0f, 0f);
            EngineHost.Step(2);
            Assert.True(digger == null);
            Assert.Contains(Object.FindObjectsOfType<Transform>(), t => t.name.StartsWith("coin") && t.gameObject.activeSelf);
            // The kill by the local player scores exactly one point.
            Assert.Equal(1, ScoreManager.pointsScored);
            LoginManager.player = player; ScoreManager.pointsScored = 0; PlayerCharacter.allPlayers.Clear();
            // Restores the camera and clears the shared lists and the popup pool, so later tests
            // start clean.
            AIManager.allAis.Clear(); PlayerOrAi.all.Clear(); (CameraManager.cameraC, CameraManager.cameraZ) = (camC, camZ); ClearPopups();
        }
    }
}
