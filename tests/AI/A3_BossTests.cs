using AI;
using AI.BehaviorTrees;
using AI.Core;
using Tests.Gameplay;
using UnityEngine;
using Xunit;

namespace Tests.AI
{
    public class A3_BossTests : EngineTest
    {
        // The boss on a floor of blocks in a match; the local player it will spot stands 12 ahead.
        static AgentController Arena(out PlayerCharacter me, System.Action<AgentController> prefab = null)
        {
            A3_AgentTests.JoinRoom();
            AIManager.allAis.Clear(); PlayerCharacter.allPlayers.Clear(); PlayerOrAi.all.Clear();
            HUDBehaviour<HUDBackyardBrawl>.instance = null;
            Tests.Meta.M5_Tests.Ui<HUDBackyardBrawl>(h => h.enabled = false); // the outpost HUD, told of the big baddie
            var ground = new GameObject("ground", typeof(BoxCollider)).transform; ground.localScale = new Vector3(100, 1, 100); ground.position = new Vector3(0, -1, 0);
            ground.gameObject.layer = 24;
            var boss = A3_AgentTests.AgentPrefab("PoopBotBoss_0", AIType.Boss, new BossBehaviorTree().Create()).GetComponent<AgentController>();
            boss.baseStats.scanRange = 30;
            prefab?.Invoke(boss);
            me = PlayerCharacter.localInstance;
            me.tr = me.transform; me.rb = me.gameObject.AddComponent<Rigidbody>(); me.hp = me.maxHp = 200; me.livesLeft = 1; me.team = 1;
            me.photonView.OwnerActorNr = Photon.Pun.PhotonNetwork.LocalPlayer.ActorNumber;
            me.tr.position = new Vector3(0, 0, 12);
            PlayerCharacter.allPlayers.Add(me); PlayerOrAi.all.Add(me);
            saved = (GameStateManager.gameState, GameStateManager.gameStarted);
            (GameStateManager.gameState, GameStateManager.gameStarted) = (GameState.destruction, true); // in a match
            Assert.True(AIManager.SpawnNoLimit("PoopBotBoss_0", new Vector3(0, 0.5f, 0)));
            return AIManager.allAis[0];
        }

        static (GameState, bool) saved;
        static void Leave()
        {
            PlayerCharacter.allPlayers.Clear(); PlayerOrAi.all.Clear(); AIManager.allAis.Clear();
            (GameStateManager.gameState, GameStateManager.gameStarted) = saved;
            A3_AgentTests.ClearPopups();
        }

        [Fact]
        public void A3_BossSpotsChargesAndSlamsThePlayer()
        {
            var b = Arena(out var me);
            var pal = new GameObject("pal"); pal.SetActive(false); // a second local player, beyond the boss's target
            var pc = pal.AddComponent<PlayerCharacter>(); pc.photonView = pal.AddComponent<Photon.Pun.PhotonView>(); pc.photonView.OwnerActorNr = me.photonView.OwnerActorNr;
            pc.tr = pal.transform; pc.rb = pal.AddComponent<Rigidbody>(); pc.hp = pc.maxHp = 200; pc.livesLeft = 1; pc.team = 1; pc.tr.position = new Vector3(0, 0, 28);
            PlayerOrAi.all.Add(pc);
            var them = new GameObject("them"); them.SetActive(false); // and a remote player beside it
            var rc = them.AddComponent<PlayerCharacter>(); rc.photonView = them.AddComponent<Photon.Pun.PhotonView>(); rc.photonView.OwnerActorNr = Photon.Pun.PhotonServer.AddPlayer("them").ActorNumber;
            rc.tr = them.transform; rc.hp = rc.maxHp = 200; rc.livesLeft = 1; rc.team = 1; rc.tr.position = new Vector3(2, 0, 28); PlayerOrAi.all.Add(rc);
            Assert.True(EngineHost.RunUntil(() => b.Context.ContainsKey("chargeAttackData"), 300)); // spotted the player: winds up its charge
            Assert.True(EngineHost.RunUntil(() => b.rb.isKinematic, 300)); // charging
            Assert.True(EngineHost.RunUntil(() => pc.hp < 200, 600)); // ran 20 past its target, then slammed
            Assert.True(b.tr.position.z > 25);
            Assert.Equal(150, pc.hp); // the slam hits within ten units...
            Assert.Equal(200, me.hp); // ...not the player it charged at, left behind
            Assert.Contains(Photon.Pun.PhotonServer.Sent, s => s.to == rc.photonView.Owner && s.method == "RpcBossSlamDamage"); // the remote one's client is told
            Assert.False(b.rb.isKinematic);
            Leave();
        }

        [Fact]
        public void A3_BossPinsWhomItRunsIntoAndFlashes()
        {
            GameObject Fx(string n) => EngineHost.CreatePrefab(n, typeof(ParticleSystem), typeof(u.MatExplosion));
            var b = Arena(out var me, p => { Set(p, "flashEffect", Fx("flash")); Set(p, "slamEffect", Fx("slam")); });
            var pc = G8_SpecialBlockTests.Player(new Vector3(0, 0.5f, 20)); // the local player, now in the game's world
            G1_Tests.Path(pc.tr, "Avatar_Mesh/Avatar_Animator/GR_SKULL/StunFX");
            pc.hp = pc.maxHp = 200; pc.team = 1;
            PlayerCharacter.allPlayers.Remove(me); PlayerOrAi.all.Remove(me); PlayerCharacter.allPlayers.Add(pc); PlayerOrAi.all.Add(pc);
            bool Shown(string n) => System.Array.Exists(Object.FindObjectsOfType<u.MatExplosion>(), x => x.name.StartsWith(n));
            Assert.True(EngineHost.RunUntil(() => b.rb.isKinematic, 600)); // wound up...
            Assert.True(Shown("flash")); // ...flashing just before it charged
            Assert.True(EngineHost.RunUntil(() => pc.tr.parent == b.tr, 300)); // ran into it: pinned to its front
            Assert.True(pc.rb.isKinematic && pc.isStunned);
            Assert.Equal(100, pc.hp);
            Assert.True(EngineHost.RunUntil(() => pc.tr.parent == null, 600)); // the push lets go...
            EngineHost.Step(3);
            Assert.True(!pc.rb.isKinematic && pc.rb.velocity.z < -20 && pc.rb.velocity.y > 5); // ...and flings it back
            Assert.True(EngineHost.RunUntil(() => Shown("slam"), 300)); // the slam lands, out of its reach now
            Assert.Equal(100, pc.hp);
            Leave();
        }

        [Fact]
        public void A3_BossChargeBattersTheGizmoItsTargetDrives()
        {
            var b = Arena(out var me);
            var cam = CameraManager.cameraC; CameraManager.cameraC = new Unity.Mathematics.float3(0, 0, -100); // watched from afar
            var car = new GameObject("car") { tag = u.Gizmo.goTag, layer = Layer.dynamicCube }; car.SetActive(false); // the player's gizmo, as deployed
            car.AddComponent<Photon.Pun.PhotonView>().OwnerActorNr = me.photonView.OwnerActorNr;
            var g = car.AddComponent<u.Gizmo>(); g.tr = car.transform; g.rb = car.AddComponent<Rigidbody>(); g.rb.useGravity = false; g.hp = g.maxHp = 300;
            car.AddComponent<BoxCollider>().size = new Vector3(3, 2, 3);
            var seat = new GameObject("seat"); seat.SetActive(false); seat.transform.SetParent(car.transform, false);
            me.gizmoSeat = seat.AddComponent<u.SteeringWheel>(); g.controller = me;
            car.transform.position = me.tr.position = new Vector3(0, 0.5f, 20); car.SetActive(true);
            Assert.True(EngineHost.RunUntil(() => g.hp < 300, 600)); // charged into the gizmo: rammed once
            Assert.Equal(200, g.hp);
            Assert.True(g.rb.velocity.magnitude > 20); // knocked away
            Assert.True(EngineHost.RunUntil(() => !b.Context.ContainsKey("chargeAttackData"), 600)); // the charge ran its course
            Assert.Equal(200, g.hp);
            CameraManager.cameraC = cam; me.gizmoSeat = null;
            Leave();
        }
    }
}
