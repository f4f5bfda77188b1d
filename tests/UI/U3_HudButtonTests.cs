/*
 * Checks two outpost mini-game HUDs against a local GameServer. Each test signs in, builds a scene
 * with helpers from other test classes and undoes its statics in a finally. The race test arrives
 * at the Movement outpost, starts a three-checkpoint time trial from its kiosk, drives through a
 * checkpoint and reverts the car. The brawl test registers one outpost reward on the server and
 * starts Backyard Brawl streaks. It then follows the HUD's exit and end-streak buttons through the
 * confirmation dialog to the results window. HUD parts are read from each HUD's private
 * _components object.
 */
using MiniGame;
using UnityEngine;
using Xunit;
using G5 = Tests.Gameplay.G5_RaceModeTests;
using M5 = Tests.Meta.M5_Tests;

namespace Tests.UI
{
    public class U3_HudButtonTests : EngineTest
    {
        /// <summary>
        /// Part reads a named field of type T from the object's private _components field, both by
        /// reflection.
        /// </summary>
        static T Part<T>(object o, string name) => Get<T>(Get<object>(o, "_components"), name);

        // The outpost time trial's HUD: restart before the first checkpoint, then "revert" puts the car back on the last one, stopped.
        [Fact]
        public void U3_RaceHudRevertsToTheLastCheckpoint()
        {
            var srv = GameServer.Server.Start();
            try
            {
                M5.SignIn(srv, "Rita");
                NetworkManager.startMode = StartMode.preLobby; NetworkManager.commonsInstance = (int)OvermapOutpostType.Movement - 1;
                // G5.Scene(3) returns the player character and three goal objects, which the HUD
                // counts as '0/3' below.
                var (pc, goals) = G5.Scene(3);
                SaveLoadManager.active = new LevelRef("Gizmo Speedway!", 5);
                var start = new GameObject("start").AddComponent<VoxelData>(); start.voxelType = VoxelType.raceMiniGameStart; start.transform.position = new Vector3(0, 0, -10);
                // A race start voxel is appended to the level's voxels, placed 10 units behind the
                // origin.
                u.VoxelLevel.voxels = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Append(u.VoxelLevel.voxels, start));
                new GameObject("spawn") { tag = "SpawnPoint" }.transform.position = new Vector3(0, 0, 100); Team.markerVoxels = new TeamMarkerVoxel[0];
                Add<ScoreManager>().DestructionStarted(); // arriving at the outpost
                var car = u.Gizmo.localInstance = G5.Car(pc, null);
                InventoryManager.GizmoRecordCache = new[] { new GizmoRecord() }; Tests.Meta.M6_Tests.SetStatic<InventoryManager>("currentGizmoLoadout", new GizmoRecord[3]);
                G5.Kiosk(VoxelType.raceMiniGameKiosk).Triggered();
                // 6.5 s of engine time lets the race begin after the kiosk trigger. Before any
                // checkpoint, only the restart button shows.
                EngineHost.RunFor(6.5f);
                var hud = HUDBehaviour<HUDRace>.instance;
                Assert.True(Part<GameObject>(hud, "restartRaceButton").activeSelf && !Part<GameObject>(hud, "revertToLastCheckpointButton").activeSelf);
                // Clearing gizmoSeat and turning the player to 90° set the heading that the revert
                // later restores on the car.
                pc.gizmoSeat = null;
                pc.transform.rotation = Quaternion.Euler(0, 90, 0);
                G5.Drive(pc, goals[1]); // not the next goal: nothing changes
                Assert.Equal("0/3", Part<TMPro.TextMeshProUGUI>(hud, "checkpointLabel").text);
                G5.Drive(pc, goals[0]);
                Assert.Equal("1/3", Part<TMPro.TextMeshProUGUI>(hud, "checkpointLabel").text);
                Assert.True(!Part<GameObject>(hud, "restartRaceButton").activeSelf && Part<GameObject>(hud, "revertToLastCheckpointButton").activeSelf);

                car.transform.position = new Vector3(5, -30, 7); car.rb.velocity = Vector3.one * 9; // off the track, falling
                hud.UE_RevertCheckpoint();
                // The revert puts the car at the first goal's position, the last checkpoint
                // passed, with zero velocity.
                Assert.Equal((goals[0].transform.position, Vector3.zero), (car.transform.position, car.rb.velocity));
                Assert.True(Quaternion.Angle(Quaternion.Euler(0, 90, 0), car.transform.rotation) < 0.1f); // facing as the player did through it
                Assert.True(RaceComposable.activeInstance.IsRaceInProgress);
            }
            finally { G5.Leave(srv); u.Gizmo.localInstance = null; NetworkManager.commonsInstance = -1; InventoryManager.GizmoRecordCache = null; Tests.Meta.M6_Tests.SetStatic<InventoryManager>("currentGizmoLoadout", new GizmoRecord[3]); }
        }

        // Backyard Brawl's HUD: "exit" until the first point, then "end streak", which asks first; ending a scoring streak shows the results.
        [Fact]
        public void U3_BrawlHudExitsOrEndsTheStreak()
        {
            var srv = GameServer.Server.Start();
            try
            {
                M5.SignIn(srv, "Bram");
                // One reward tier for 'backyard' kills with goal 4 is added under the server's
                // state lock. The HUD's outpostRewards are awaited below before any streak starts.
                lock (srv.State) srv.OutpostRewards.Add(Newtonsoft.Json.Linq.JObject.FromObject(new { outpost = "backyard", metric = "kills", tier = 1, goal = 4, rewards = new int[0] }));
                NetworkManager.startMode = StartMode.preLobby; NetworkManager.commonsInstance = (int)OvermapOutpostType.PVP_0 - 1;
                HUDBehaviour<HUDBackyardBrawl>.instance = null; PersistantSingletonMonobehaviour<NUXManager>.instance = null; SingleModalContent<DialogBox>.instance = null;
                var (pc, _) = G5.Scene(0);
                SaveLoadManager.active = new LevelRef("Backyard", 0); pc.hp = pc.maxHp = 100;
                var hud = M5.Ui<HUDBackyardBrawl>(); Set(Get<object>(hud, "_components"), "outpostMiniGameKillFeedItems", new System.Collections.Generic.List<OutpostMiniGameKillFeedItem> { M5.Ui<OutpostMiniGameKillFeedItem>(active: false) });
                SingleWindow<ModalWindow>.instance = null; Tests.Gameplay.G1_Tests.Window<ModalWindow>(2); M5.Ui<GadgetLoadoutTray>(); M5.Ui<MatchQueue>(); var dialog = M5.Ui<DialogBox>(active: false); Set(Add<NUXManager>(), "nUXSequence", new System.Collections.Generic.List<NUXTarget>());
                CameraManager.uiCamera = Add<Camera>(); Add<CameraManager>().gameObject.AddComponent<NewtonVR.NVRHand>();
                var map = new GameObject("Minimap", typeof(RectTransform)); map.SetActive(false); map.AddComponent<MinimapController>().enabled = false; map.SetActive(true);
                var gun = ScriptableObject.CreateInstance<GadgetItemData>(); gun.WeaponFamilyId = WeaponFamily.bazooka; var gadget = new GadgetRecord { gadget = "g01001", stats = new GadgetStats() }; Set(gadget, "gadgetItemData", gun);
                // weaponPrefabs is sized by WeaponFamily.none, and a bazooka handheld weapon is
                // set up for the one gadget record.
                SaveLoadManager.weaponPrefabs = new GameObject[(int)WeaponFamily.none]; Tests.Gameplay.G6_InputTests.Gun<HandHeldWeapon>(WeaponFamily.bazooka, null);
                InventoryManager.GadgetRecordCache = new[] { gadget }; Tests.Meta.M6_Tests.SetStatic<InventoryManager>("currentGadgetLoadout", new GadgetRecord[3]);
                Add<ScoreManager>().DestructionStarted(); // arriving in the arena
                var brawl = BackyardBrawlMiniGame.instance;
                // The assert requires the HUD's private outpostRewards array to become non-null
                // before the streak starts.
                Assert.True(Tests.Network.N1_Tests.Wait(() => Get<OutpostReward[]>(Get<object>(hud, "_data"), "outpostRewards") != null));
                GameObject Part(string n) => Get<GameObject>(Get<object>(hud, "_components"), n);

                brawl.StartGame(); // out of the safe sphere: the streak runs
                EngineHost.Step();
                Assert.True(Part("exitButton").activeSelf && !Part("endStreakButton").activeSelf);
                hud.UE_Exit(); // no points yet: straight back, no results
                Assert.False(BackyardBrawlMiniGame.SessionIsActive);
                Assert.False(SingleWindow<OutpostMiniGamePostMatch>.instance.gameObject.activeSelf);

                // The second streak starts at full hp, and one Baddie kill gives it a score, which
                // swaps the exit button for end streak.
                pc.hp = 100; brawl.StartGame();
                brawl.RegisterKill(BackyardBrawlTarget.Baddie);
                EngineHost.Step();
                Assert.True(!Part("exitButton").activeSelf && Part("endStreakButton").activeSelf);
                hud.UE_EndStreak();
                Assert.True(dialog.isOpen && BackyardBrawlMiniGame.SessionIsActive); // asked first
                // Rejecting the dialog leaves the streak running, so end streak is pressed again
                // before accepting.
                dialog.ExecuteOnReject();
                Assert.True(BackyardBrawlMiniGame.SessionIsActive);
                hud.UE_EndStreak();
                // Accepting ends the session, and one step lets the post-match window open.
                dialog.ExecuteOnAccept(); EngineHost.Step();
                Assert.False(BackyardBrawlMiniGame.SessionIsActive);
                Assert.True(SingleWindow<OutpostMiniGamePostMatch>.instance.gameObject.activeSelf); // 2 points: the results
            }
            finally { G5.Leave(srv); NetworkManager.commonsInstance = -1; InventoryManager.GadgetRecordCache = null; BackyardBrawlMiniGame.instance = null; }
        }
    }
}
