/*
 * Tests turrets spawned through AIManager. A prefab helper builds a turret whose tree is a given
 * root. The first test checks the spawn cap, growth delay, aim and death. The second checks the
 * arena's kill and assist scores, which feed its HUD and kill feed, and restores every static it
 * changes in a finally block.
 */
using AI.Components;
using AI.Core;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace Tests.AI
{
    public class A5_TurretTests : EngineTest
    {
        /// <summary>
        /// Builds a prefab with a Photon view, a kinematic body, SuperArtillery and a
        /// TurretController. The artillery's private pitchTransform is set to a child "barrel".
        /// Growth time is 1 s, and the prefab is registered as "Turret", replacing any earlier one.
        /// </summary>
        static void TurretPrefab(Node root)
        {
            var prefab = EngineHost.CreatePrefab("Turret", typeof(PhotonView), typeof(Rigidbody), typeof(SuperArtillery), typeof(TurretController));
            var barrel = new GameObject("barrel", typeof(MeshRenderer)).transform;
            barrel.SetParent(prefab.transform, false);
            Set(prefab.GetComponent<SuperArtillery>(), "pitchTransform", barrel);
            prefab.GetComponent<Rigidbody>().isKinematic = true;
            var tc = prefab.GetComponent<TurretController>();
            tc.baseStats = ScriptableObject.CreateInstance<AIStatsData>();
            tc.growthTime = 1f;
            tc.behaviorTree = new BehaviorTree("t", null) { Root = root };
            PhotonNetwork.DefaultPool.ResourceCache["Turret"] = prefab;
        }

        [Fact]
        public void A5_PoisonTurretGrowsAimsAndDies()
        {
            A3_AgentTests.JoinRoom();
            AIManager.allAis.Clear();
            // Clears turrets left by earlier tests so the cap count starts from zero.
            TurretController.allTurrets.Clear();
            int shots = 0;
            TurretPrefab(new ActionNode("Shoot", _ => shots++));
            PhotonNetwork.DefaultPool.ResourceCache["Rock"] = EngineHost.CreatePrefab("Rock", typeof(PhotonView));

            // "Rock" has only a Photon view, so SpawnTurret refuses it.
            Assert.False(AIManager.SpawnTurret("Rock", Vector3.zero, Quaternion.identity)); // not a turret
            Assert.True(AIManager.SpawnTurret("Turret", Vector3.zero, Quaternion.identity));
            Assert.True(AIManager.SpawnTurret("Turret", new Vector3(10, 0, 0), Quaternion.identity));
            Assert.True(TurretController.CanSpawnTurret());
            Assert.True(AIManager.SpawnTurret("Turret", new Vector3(0, 0, -10), Quaternion.identity));
            Assert.False(TurretController.CanSpawnTurret()); // at most 3
            var (t0, t1) = (TurretController.allTurrets[0], TurretController.allTurrets[1]);
            // Turrets get ids at or below -101, like agents.
            Assert.True(t0.id <= -101);
            // The cast makes the generic Set store t1 as a PlayerOrAi; t1 stands 10 units along +x
            // from t0.
            t0.Context.Set("targetPlayer", (PlayerOrAi)t1);
            EngineHost.RunFor(0.5f);
            // At 0.5 s the 1 s growth has not finished, so the tree has not yet run its action.
            Assert.Equal(0, shots); // still growing
            EngineHost.RunFor(2f);
            Assert.True(shots > 0);
            // A forward vector within about 25 degrees of +x shows t0 turned to face t1.
            Assert.True(Vector3.Dot(t0.transform.forward, Vector3.right) > 0.9f); // aimed at its target
            t1.GetComponent<PhotonView>().RPC("RPCAITakeDamage", RpcTarget.All, 1000f, 7, 0, 0f, 0f);
            EngineHost.Step(2);
            // After 1000 damage and two steps, the dead turret is gone from the list, which frees
            // a slot under the cap.
            Assert.Equal(2, TurretController.allTurrets.Count);
            Assert.True(TurretController.CanSpawnTurret());
        }

        [Fact]
        public void A5_TurretKillsAndAssistsScoreInBackyardBrawl()
        {
            A3_AgentTests.JoinRoom();
            AIManager.allAis.Clear(); TurretController.allTurrets.Clear(); PlayerOrAi.all.Clear(); PlayerCharacter.allPlayers.Clear();
            // The login player gets an empty Meta; both startMode and commonsInstance are restored
            // in the finally block.
            var player = LoginManager.player; LoginManager.player = new ServerPlayer { meta = new ServerPlayer.Meta() };
            (NetworkManager.startMode, NetworkManager.commonsInstance) = (StartMode.preLobby, (int)OvermapOutpostType.PVP_0 - 1); // in the arena outpost
            GameStateManager.gameState = GameState.destruction;
            // The finally block restores every static even when an assert fails.
            try
            {
                // Components are added while the object is inactive, and the minigame component is
                // disabled before activation so it does not update during the test.
                var host = new GameObject("MiniGames"); host.SetActive(false); host.AddComponent<PhotonView>(); host.AddComponent<BackyardBrawlMiniGame>().enabled = false; host.SetActive(true);
                Tests.Meta.M6_Tests.SetStatic<BackyardBrawlMiniGame>("sessionIsActive", true); // a streak under way
                HUDBehaviour<HUDBackyardBrawl>.instance = null;
                var hud = Tests.Meta.M5_Tests.Ui<HUDBackyardBrawl>(h => h.enabled = false);
                var feed = Tests.Meta.M5_Tests.Ui<OutpostMiniGameKillFeedItem>(active: false);
                // The HUD's private kill-feed list and reward tiers are set by reflection, since
                // the HUD is not set up by the scene.
                Set(Get<object>(hud, "_components"), "outpostMiniGameKillFeedItems", new System.Collections.Generic.List<OutpostMiniGameKillFeedItem> { feed });
                Set(Get<object>(hud, "_data"), "outpostRewards", new[] { new OutpostReward { goal = 10 } }); // the arena's reward tier, from the server
                var me = PlayerCharacter.localInstance; me.photonView.OwnerActorNr = PhotonNetwork.LocalPlayer.ActorNumber; me.tr = me.transform;
                PlayerOrAi.all.Add(me); PlayerCharacter.allPlayers.Add(me);
                TurretPrefab(new ActionNode("Idle", _ => { }));
                for (int i = 0; i < 2; i++) Assert.True(AIManager.SpawnTurret("Turret", new Vector3(10 * i, 0, 0), Quaternion.identity));
                var (t0, t1) = (TurretController.allTurrets[0], TurretController.allTurrets[1]);
                EngineHost.RunFor(1.1f); // past the spawn shield
                // A kill credited to the local player's id is expected to score 2.
                t0.GetComponent<PhotonView>().RPC("RPCAITakeDamage", RpcTarget.All, 1000f, me.playerId, 0, 0f, 0f); // the player's kill
                EngineHost.Step(2);
                Assert.Equal(2, hud.GetScore());
                Assert.True(feed.gameObject.activeSelf); // shown in the arena's kill feed
                t1.GetComponent<PhotonView>().RPC("RPCAITakeDamage", RpcTarget.All, 10f, me.playerId, 0, 0f, 0f); // a hit by the player...
                t1.GetComponent<PhotonView>().RPC("RPCAITakeDamage", RpcTarget.All, 1000f, 7, 0, 0f, 0f); // ...then someone else's kill
                EngineHost.Step(2);
                // A hit followed by someone else's kill scores the local player an assist: 2 + 1 =
                // 3.
                Assert.Equal(3, hud.GetScore()); // an assist
            }
            finally
            {
                // Puts back the login player, the session flag, the minigame instance, the start
                // mode and the game state.
                LoginManager.player = player; Tests.Meta.M6_Tests.SetStatic<BackyardBrawlMiniGame>("sessionIsActive", false); BackyardBrawlMiniGame.instance = null;
                (NetworkManager.startMode, NetworkManager.commonsInstance) = (StartMode.overmap, -1); GameStateManager.gameState = GameState.earlyMenus;
                AIManager.allAis.Clear(); TurretController.allTurrets.Clear(); PlayerOrAi.all.Clear(); PlayerCharacter.allPlayers.Clear(); A3_AgentTests.ClearPopups();
            }
        }
    }
}
