/*
 * Plays one Backyard Brawl streak end to end against an in-process game server, including the
 * setup, scoring, boss drop, the player's death, the post-match window and the respawn. Most of
 * the first half builds the scene: singletons are cleared, HUD and manager objects are placed, and
 * a local player is created. After that, all assertions are read through the HUD's score and goal
 * and through AIManager's agent list. The finally block stops the server and restores the statics
 * the test changed, so later tests see the menus and empty lists.
 */
using System.Linq;
using global::AI.Core;
using MiniGame;
using Newtonsoft.Json.Linq;
using Photon.Pun;
using UnityEngine;
using Xunit;
using M5 = Tests.Meta.M5_Tests;

namespace Tests.Gameplay
{
    public class G4_BrawlTests : EngineTest
    {
        // Backyard Brawl in a PvP outpost: leaving the safe sphere starts the streak, baddie kills and assists score through
        // the HUD's reward tiers, every fifth kill drops a boss (tier by player level), and the player's death ends it.
        [Fact]
        public void G4_BackyardBrawlScoresKillsDropsBossesAndEnds()
        {
            // Everything after the server starts sits in try, so the finally block always shuts
            // the server and socket down.
            var srv = GameServer.Server.Start();
            try
            {
                // GameStateManager is disabled, so its own update loop does not drive the state
                // this test sets by hand.
                M5.SignIn(srv, "Bo"); M5.Windows(); SingleMonoBehaviour<GameStateManager>.instance.enabled = false;
                // Two kill tiers for the backyard outpost, with goals 4 and 6, are added under the
                // server's state lock. The HUD later fetches them as its reward tiers.
                lock (srv.State) foreach (var (tier, goal) in new[] { (1, 4), (2, 6) })
                    srv.OutpostRewards.Add(JObject.FromObject(new { outpost = "backyard", metric = "kills", tier, goal, rewards = new int[0] }));
                NetworkManager.startMode = StartMode.preLobby; NetworkManager.commonsInstance = (int)OvermapOutpostType.PVP_0 - 1;
                // Cached singleton instances are nulled, so the objects built below register as
                // the live ones instead of leftovers from other tests.
                BackyardBrawlMiniGame.instance = null; HUDBehaviour<HUDBackyardBrawl>.instance = null; LeaderboardManager.instance = null; LeaderboardLegends.instance = null;
                SingleMonoBehaviour<SaveLoadManager>.instance = null; SingleMonoBehaviour<BossSpawnMarker>.instance = null; SingleMonoBehaviour<OneWaySphere>.instance = null;
                SingleWindow<OutpostMiniGamePostMatch>.instance = null; PersistantSingletonMonobehaviour<NUXManager>.instance = null;
                SingleMonoBehaviour<ScoreManager>.instance = null; OutpostRace.instance = null; ChallengeRace.instance = null; QuickMatchRace.instance = null;
                SaveLoadManager.active = new LevelRef("Backyard", 0);
                LoginManager.settingsRecord.leaderboardRolloverTime = "Monday"; M5.Ui<LeaderboardLegends>(l => Set(Get<object>(l, "_components"), "replacement", M5.Ui<LeaderboardLegendElement>()));
                PhotonNetwork.ConnectUsingSettings(); EngineHost.Step(); PhotonNetwork.JoinOrCreateRoom("byb", null, null); EngineHost.Step();
                AIManager.allAis.Clear(); PlayerOrAi.all.Clear(); PlayerCharacter.allPlayers.Clear();
                var hud = M5.Ui<HUDBackyardBrawl>(); Set(Get<object>(hud, "_components"), "outpostMiniGameKillFeedItems", Enumerable.Range(0, 3).Select(i => M5.Ui<OutpostMiniGameKillFeedItem>(active: false)).ToList()); M5.Ui<GadgetLoadoutTray>(); M5.Ui<OutpostMiniGamePostMatch>(active: false); M5.Ui<DialogBox>(active: false);
                M5.Ui<LeaderboardManager>().AwakenInstance();
                Set(Add<NUXManager>(), "nUXSequence", new System.Collections.Generic.List<NUXTarget>());
                CameraManager.uiCamera = Add<Camera>(); CameraManager.camera = Add<Camera>(); Add<CameraManager>().gameObject.AddComponent<NewtonVR.NVRHand>(); Add<LightManager>();
                Add<BossSpawnMarker>().transform.position = new Vector3(30, 0, 30);
                // The OneWaySphere is added while its GameObject is inactive. Its Awake therefore
                // runs only once the trigger collider of radius 10 is already in place.
                var sphere = new GameObject("safe"); sphere.SetActive(false); var sc = sphere.AddComponent<SphereCollider>(); sc.isTrigger = true; sc.radius = 10; sphere.AddComponent<OneWaySphere>(); sphere.SetActive(true);
                SingleMonoBehaviour<GameStateManager>.instance.floatingTextPrefab = EngineHost.CreatePrefab("ft", typeof(TMPro.TextMeshPro), typeof(FloatingText));
                EngineHost.Build(() => { new GameObject("astar").AddComponent<Pathfinding.AstarPath>(); new GameObject("save").AddComponent<SaveLoadManager>(); new GameObject("socket").AddComponent<u.SocketManager>();
                    var nvr = new GameObject("nvr").AddComponent<NewtonVR.NVRPlayer>(); nvr.RightHand = new GameObject("hand").AddComponent<NewtonVR.NVRHand>(); });
                M5.Ui<MatchQueue>(); M5.Ui<UIManager>(); HUDEdgeEffectManager.instance = null; M5.Ui<HUDEdgeEffectManager>(); DeluxeTonemapper.instance = null; Add<DeluxeTonemapper>();
                var map = new GameObject("Minimap", typeof(RectTransform)); map.SetActive(false); map.AddComponent<MinimapController>().enabled = false; map.SetActive(true); // the HUD's map, hidden
                var gun = ScriptableObject.CreateInstance<GadgetItemData>(); gun.WeaponFamilyId = WeaponFamily.bazooka; var gadget = new GadgetRecord { gadget = "g01001", stats = new GadgetStats() }; Set(gadget, "gadgetItemData", gun); // as the catalog resolves it
                // The prefab table has one slot per WeaponFamily below none. Only the bazooka slot
                // gets a gun, which fires Rocket projectiles.
                SaveLoadManager.weaponPrefabs = new GameObject[(int)WeaponFamily.none]; G6_InputTests.Gun<HandHeldWeapon>(WeaponFamily.bazooka, G6_InputTests.Projectile<Rocket>("Rocket", 5));
                // The cache holds just the one bazooka gadget, and the current loadout is three
                // empty slots.
                InventoryManager.GadgetRecordCache = new[] { gadget }; Tests.Meta.M6_Tests.SetStatic<InventoryManager>("currentGadgetLoadout", new GadgetRecord[3]);

                // the local player, standing in the safe zone
                var go = new GameObject("pc"); go.SetActive(false);
                var pc = go.AddComponent<PlayerCharacter>(); pc.photonView = go.AddComponent<PhotonView>();
                pc.photonView.OwnerActorNr = PhotonNetwork.LocalPlayer.ActorNumber;
                // The kinematic rigidbody and the collider let the player register trigger enter
                // and exit with the safe sphere when the test moves the transform by hand.
                pc.rb = go.AddComponent<Rigidbody>(); pc.rb.isKinematic = true; go.AddComponent<SphereCollider>();
                var bar = new GameObject("bar"); bar.SetActive(false); pc.healthbar = bar.AddComponent<HealthbarBillboard>();
                foreach (var n in new[] { "Avatar_Mesh/Avatar_Animator", "InvulnBuffFX" }) G1_Tests.Path(go.transform, n);
                go.transform.Find("Avatar_Mesh/Avatar_Animator").gameObject.AddComponent<Animator>();
                Set(pc, "atlasedMesh", G1_Tests.Path(go.transform, "Avatar_Mesh/Body", typeof(SkinnedMeshRenderer)).GetComponent<SkinnedMeshRenderer>());
                // The player is activated only after its child paths and mesh exist. It then
                // becomes the local instance with 100 hp and 3 lives.
                go.SetActive(true); PlayerCharacter.localInstance = pc; pc.hp = pc.maxHp = 100; pc.livesLeft = 3;

                // Eight mini-game components share one PhotonView on a host that stays inactive
                // until all are added. Each one starts disabled.
                var host = new GameObject("MiniGames"); host.SetActive(false); host.AddComponent<PhotonView>();
                foreach (var t in new[] { typeof(BackyardBrawlMiniGame), typeof(OutpostRace), typeof(ChallengeRace), typeof(QuickMatchRace), typeof(Tag), typeof(Infection), typeof(KeepAway), typeof(Rampage) }) ((MonoBehaviour)host.AddComponent(t)).enabled = false;
                host.SetActive(true); // the scene holds every mode's game, off until its place starts it
                GameStateManager.gameState = GameState.destruction; GameStateManager.gameStarted = true; // the arrival's countdown done
                Add<ScoreManager>().DestructionStarted(); // arriving in the arena
                var brawl = BackyardBrawlMiniGame.instance;
                // DestructionStarted enables the brawl, but the session stays inactive while the
                // player is still inside the sphere.
                Assert.True(brawl.enabled);
                Assert.False(BackyardBrawlMiniGame.SessionIsActive);
                EngineHost.Step(); Assert.Equal(Team.arena, PhotonProps.GetTeam(PhotonNetwork.LocalPlayer));
                // The HUD's reward tiers arrive from the server asynchronously, so the test waits
                // for them before scoring.
                Assert.True(Tests.Network.N1_Tests.Wait(() => Get<OutpostReward[]>(Get<object>(hud, "_data"), "outpostRewards") != null));
                brawl.RegisterKill(BackyardBrawlTarget.Baddie); // nothing counts before the streak starts
                Assert.Equal(0, hud.GetScore());

                // x=20 puts the player past the sphere's radius of 10. Two steps let the trigger
                // exit register and the streak start.
                EngineHost.Step(); go.transform.position = new Vector3(20, 0, 0); EngineHost.Step(2); // out of the sphere
                Assert.True(BackyardBrawlMiniGame.SessionIsActive);

                Tests.AI.A3_AgentTests.AgentPrefab("Baddie", AIType.small, new ActionNode("Idle", c => { }));
                Tests.AI.A3_AgentTests.AgentPrefab("PoopBotBoss_0", AIType.Boss, new ActionNode("Idle", c => { }));
                // Six baddies spawn in a row at z=40, x from 0 to 15. With gravity off they stay
                // where they were placed.
                for (int i = 0; i < 6; i++) Assert.True(AIManager.SpawnNoLimit("Baddie", new Vector3(i * 3, 0, 40)));
                foreach (var a in AIManager.allAis) a.rb.useGravity = false;
                EngineHost.RunFor(1.1f); // past the spawn shield
                var baddies = AIManager.allAis.ToArray();
                // Five baddies take 200 damage each, credited to the local player. The sixth stays
                // alive.
                foreach (var a in baddies.Take(5)) a.GetComponent<PhotonView>().RPC("RPCAITakeDamage", RpcTarget.All, 200f, pc.playerId, 0, 0f, 0f);
                EngineHost.Step(2);
                // Five kills at 2 points each make 10, which equals the tier goals of 4 plus 6.
                Assert.Equal(10, hud.GetScore()); // 2 a baddie
                Assert.Equal(2, hud.GetGoal()); // tiers of 4 and 6 reached
                Assert.Equal(1, AIManager.CountByType(AIType.Boss)); // the fifth kill drops a boss of the player's tier
                var boss = AIManager.allAis.Single(a => a.baseStats.aiType == AIType.Boss);
                // The boss appears at the BossSpawnMarker's x and z of 30.
                Assert.Equal((30f, 30f), (boss.transform.position.x, boss.transform.position.z));
                EngineHost.RunFor(1.1f);
                // The extra 1.1 seconds again clears the spawn shield before the boss takes 500
                // damage.
                boss.GetComponent<PhotonView>().RPC("RPCAITakeDamage", RpcTarget.All, 500f, pc.playerId, 0, 0f, 0f);
                EngineHost.Step(2);
                Assert.Equal(18, hud.GetScore()); // a boss is worth 8, and does not count towards the next one
                // A turret assist adds 1, taking the score from 18 to 19.
                brawl.RegisterAssist(BackyardBrawlTarget.Turret);
                Assert.Equal(19, hud.GetScore());
                Assert.Equal((3, 5), (hud.GetGoal(), Get<int>(Get<object>(hud, "_data"), "goalScore"))); // the boss's 8 filled the tier of 4 and carried 4 on

                // 500 damage from attacker id -1 takes the player's 100 hp to zero, which ends the
                // session.
                pc.TakeDamage(500, -1, WeaponFamily.none, false);
                EngineHost.Step(2);
                Assert.False(BackyardBrawlMiniGame.SessionIsActive);
                Assert.True(SingleWindow<OutpostMiniGamePostMatch>.instance.gameObject.activeSelf);
                var post = SingleWindow<OutpostMiniGamePostMatch>.instance;
                // The first Continue opens the earned chests, and the second returns the player to
                // the arena.
                post.UE_Continue(); EngineHost.RunFor(1.1f); // the chests earned open
                post.UE_Continue(); // back to the arena: respawned in the safe zone, the HUD ready for a new streak
                Assert.Equal((0, 100f), (hud.GetScore(), pc.hp));
                // A distance under 8 from the origin is inside the safe sphere's radius of 10.
                Assert.True(pc.transform.position.magnitude < 8);

                // the arena's tier follows the player's level
                Assert.Equal(0, pc.GetBackyardBrawlOutpostTier());
                // Without a progression response the tier is 0. Level 7 gives tier 1 and level 30
                // gives tier 2.
                ProgressionDataManager.playerForceFactorResponse = new PlayerForceFactorResponse { player = new PlayerForceFactorResponse.Player { level = 7 } };
                Assert.Equal(1, pc.GetBackyardBrawlOutpostTier());
                ProgressionDataManager.playerForceFactorResponse.player.level = 30;
                Assert.Equal(2, pc.GetBackyardBrawlOutpostTier());
                // The Movement outpost type maps to no PvP tier, so the result is -1.
                Assert.Equal(-1, OvermapOutpostType.Movement.PvPOutpostTypeToTier());
            }
            finally
            {
                // Cleanup stops the socket and the server, clears the global message handlers and
                // in-flight requests, and resets the statics this test set.
                u.SocketManager.Shutdown(); srv.Stop(); u.ContextServer.globalMessageHandlers.Clear(); u.ContextServer.inFlight.Clear(); Tests.Meta.M6_Tests.Clean();
                ProgressionDataManager.playerForceFactorResponse = null; PlayerCharacter.localInstance = null; SaveLoadManager.active = null; AIManager.allAis.Clear(); InventoryManager.GadgetRecordCache = null;
                NetworkManager.commonsInstance = -1; NetworkManager.startMode = StartMode.overmap; GameStateManager.gameState = GameState.earlyMenus; GameStateManager.gameStarted = false; PlayerOrAi.all.Clear(); PlayerCharacter.allPlayers.Clear();
            }
        }
    }
}
