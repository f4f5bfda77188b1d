using AI;
using AI.BehaviorTrees;
using AI.Core;
using UnityEngine;
using Xunit;

namespace Tests.AI
{
    public class A3_BossTests : EngineTest
    {
        [Fact]
        public void A3_BossSpotsChargesAndSlamsThePlayer()
        {
            A3_AgentTests.JoinRoom();
            AIManager.allAis.Clear(); PlayerCharacter.allPlayers.Clear(); PlayerOrAi.all.Clear();
            HUDBehaviour<HUDBackyardBrawl>.instance = null;
            Tests.Meta.M5_Tests.Ui<HUDBackyardBrawl>(h => h.enabled = false); // the outpost HUD, told of the big baddie
            var ground = new GameObject("ground", typeof(BoxCollider)).transform; ground.localScale = new Vector3(100, 1, 100); ground.position = new Vector3(0, -1, 0);
            ground.gameObject.layer = 24; // a floor of blocks
            var boss = A3_AgentTests.AgentPrefab("PoopBotBoss_0", AIType.Boss, new BossBehaviorTree().Create()).GetComponent<AgentController>();
            boss.baseStats.scanRange = 30;
            var me = PlayerCharacter.localInstance;
            me.tr = me.transform; me.rb = me.gameObject.AddComponent<Rigidbody>(); me.hp = me.maxHp = 200; me.livesLeft = 1; me.team = 1;
            me.photonView.OwnerActorNr = Photon.Pun.PhotonNetwork.LocalPlayer.ActorNumber;
            me.tr.position = new Vector3(0, 0, 12);
            PlayerCharacter.allPlayers.Add(me); PlayerOrAi.all.Add(me);
            var pal = new GameObject("pal"); pal.SetActive(false); // a second local player, beyond the boss's target
            var pc = pal.AddComponent<PlayerCharacter>(); pc.photonView = pal.AddComponent<Photon.Pun.PhotonView>(); pc.photonView.OwnerActorNr = me.photonView.OwnerActorNr;
            pc.tr = pal.transform; pc.rb = pal.AddComponent<Rigidbody>(); pc.hp = pc.maxHp = 200; pc.livesLeft = 1; pc.team = 1; pc.tr.position = new Vector3(0, 0, 28);
            PlayerOrAi.all.Add(pc);
            var (state, started) = (GameStateManager.gameState, GameStateManager.gameStarted);
            (GameStateManager.gameState, GameStateManager.gameStarted) = (GameState.destruction, true); // in a match
            Assert.True(AIManager.SpawnNoLimit("PoopBotBoss_0", new Vector3(0, 0.5f, 0)));
            var b = AIManager.allAis[0];
            Assert.True(EngineHost.RunUntil(() => b.Context.ContainsKey("chargeAttackData"), 300)); // spotted the player: winds up its charge
            Assert.True(EngineHost.RunUntil(() => b.rb.isKinematic, 300)); // charging
            Assert.True(EngineHost.RunUntil(() => pc.hp < 200, 600)); // ran 20 past its target, then slammed
            Assert.True(b.tr.position.z > 25);
            Assert.Equal(150, pc.hp); // the slam hits within ten units...
            Assert.Equal(200, me.hp); // ...not the player it charged at, left behind
            Assert.False(b.rb.isKinematic);
            PlayerCharacter.allPlayers.Clear(); PlayerOrAi.all.Clear(); AIManager.allAis.Clear(); HUDBehaviour<HUDBackyardBrawl>.instance = null; (GameStateManager.gameState, GameStateManager.gameStarted) = (state, started);
            A3_AgentTests.ClearPopups();
        }
    }
}
