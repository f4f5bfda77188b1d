/*
 * Plays through a race challenge against a rival's ghost and against the player's own best, end to
 * end against an in-process game server. Each player's time is posted to the server and a ghost
 * archive is saved while that player is logged in. The login is switched between the two with As,
 * and Wait runs queued SyncContext work while it polls, so server answers reach the UI. The race
 * selector is then opened from a kiosk and its leaderboard rows are checked. A ghost is picked and
 * the race started, and the test checks that one ghost car is rebuilt. Finally the car is driven
 * off the track and the HUD puts it back at the last checkpoint.
 */
using System.Collections.Generic;
using System.Linq;
using MiniGame;
using UnityEngine;
using Xunit;
using M5 = Tests.Meta.M5_Tests;
using R = Tests.Gameplay.G5_RaceModeTests;

namespace Tests.Gameplay
{
    // Racing another player's ghost from the weekly board, or the player's own best; reverting to the last checkpoint.
    public class G5_RivalGhostTests : EngineTest
    {
        /// <summary>
        /// Two reflection hops: first the object's private "_components" holder, then the named
        /// member on it.
        /// </summary>
        static T Part<T>(object o, string name) => Get<T>(Get<object>(o, "_components"), name);
        /// <summary>
        /// SyncContext.Update runs before every poll, so callbacks queued by server replies can
        /// change what the condition reads.
        /// </summary>
        static bool Wait(System.Func<bool> c) => Tests.Network.N1_Tests.Wait(() => { SyncContext.Update(); return c(); });
        /// <summary>
        /// Issues a token for the player under the server state lock and sets the client's user
        /// ugid to match, so the calls that follow go out as that player.
        /// </summary>
        static void As(GameServer.Server srv, GameServer.PlayerRec p) { lock (srv.State) LoginManager.SetToken(srv.State.NewToken(p), true); LoginManager.user = new UserRecord { ugid = p.Ugid }; }

        [Fact]
        public void G5_RivalAndPersonalBestGhostsAndCheckpointRevert()
        {
            // The finally below runs R.Leave(srv) even when an assertion fails, so the server is
            // always torn down.
            var srv = GameServer.Server.Start();
            try
            {
                var me = M5.SignIn(srv, "Rae"); global::UI.Systems.Social.Profile.ProfileData.profileDatas.Clear();
                GameServer.PlayerRec rival;
                lock (srv.State)
                {
                    // The rival takes the signed-in player's appearance.
                    rival = srv.State.CreatePlayer("Vex"); rival.Appearance = me.Appearance;
                    // The level is owned by the signed-in player and tagged race_challenge_easy,
                    // the tag the map item below expects. Its title "Q Track" is the name that map
                    // item waits for and the title used in both ghost filenames.
                    int id = srv.State.NextId(); srv.State.Levels[id] = new GameServer.LevelRec { Id = id, Owner = me.Ugid, Title = "Q Track", Tags = { "race_challenge_easy" }, CreatedAt = GameServer.State.Now(), ActivatedAt = GameServer.State.Now() };
                }
                u.BellaRenFirebase.storage = Firebase.Storage.FirebaseStorage.DefaultInstance;
                // goals[0] is the checkpoint the car is later driven through and reverted to.
                var (pc, goals) = R.Scene(2); Photon.Pun.PhotonNetwork.NickName = "Rae"; // as the connect names this player
                // The blockRed slot in VoxelMetadata.all is emptied before RegisterSelf, so
                // registration starts from an empty slot.
                var meta = ScriptableObject.CreateInstance<VoxelMetadata>(); meta.voxelType = VoxelType.blockRed; meta.VoxelCategories = new List<VoxelCategories>(); VoxelMetadata.all[(int)VoxelType.blockRed] = null; meta.RegisterSelf();
                // The prefab table has one entry per VoxelMetadata.all slot and is indexed by
                // voxel type, so only the blockRed entry is filled.
                var prefabs = new GameObject[VoxelMetadata.all.Length];
                (prefabs[(int)VoxelType.blockRed] = EngineHost.CreatePrefab("block", typeof(VoxelData))).GetComponent<VoxelData>().voxelType = VoxelType.blockRed;
                SaveLoadManager.SetBlockPrefabs(prefabs);
                // A body holding exactly one blockRed voxel. The rebuilt ghost is later expected
                // to hold exactly one VoxelData for that reason.
                var body = new GameObject("body"); new GameObject("b", typeof(VoxelData)) { transform = { parent = body.transform } }.GetComponent<VoxelData>().voxelType = VoxelType.blockRed;
                var carBytes = GameArchive.SaveArchive(body, new u.UGWMeta()); Object.Destroy(body);
                // Each archive carries the given time, the one-block car bytes and a single sample
                // at (5, 0, 0).
                RacingGhostArchive Run(float t) => new RacingGhostArchive { RaceTime = t, Date = new System.DateTime(2026, 3, 4), SerializedGizmoBytes = carBytes, Samples = { new RacingGhostSample { Position = new Vector3(5, 0, 0), Rotation = Quaternion.identity } } };

                As(srv, rival); // the rival's run: its time on the weekly board and its ghost saved
                // The stat key pairs the track with "cr", the same suffix passed to GetFilename on
                // the next line.
                SingleWindow<OutpostMiniGamePostMatch>.instance.SyncWithServer("q_track_cr", "totalracetime", 42f);
                SaveLoadManager.instance.SaveRacingGhostArchive(rival.Ugid, RacingGhostArchive.GetFilename(rival.Ugid, "Q Track", "cr"), Run(42f));
                // Waits for the server's answer to the rival's time before the login switches to
                // the other player.
                Assert.True(Wait(() => Get<object>(Get<object>(SingleWindow<OutpostMiniGamePostMatch>.instance, "_data"), "minigameRewards") != null)); // the server has it
                As(srv, me); // and mine, slower
                SingleWindow<OutpostMiniGamePostMatch>.instance.SyncWithServer("q_track_cr", "totalracetime", 50f);
                SaveLoadManager.instance.SaveRacingGhostArchive(me.Ugid, RacingGhostArchive.GetFilename(me.Ugid, "Q Track", "cr"), Run(50f));

                // Clearing the instance lets M5.Ui build a fresh selector instead of reusing one.
                SingleWindow<RaceChallengeSelector>.instance = null;
                var maps = new[] { "race_challenge_easy" }.Select(t => M5.Ui<RaceChallengeSelectorMapItem>(m => Set(Get<object>(m, "_data"), "expectedTag", t))).ToList();
                var ghostPrefab = EngineHost.MakePrefab(M5.Ui<RaceChallengeSelectorGhostItem>().gameObject).GetComponent<RaceChallengeSelectorGhostItem>();
                // The selector is created inactive with the map items and ghost-row prefab wired
                // in; the kiosk trigger on the next line is what opens it.
                var sel = M5.Ui<RaceChallengeSelector>(s => { Set(Get<object>(s, "_components"), "raceChallengeSelectorMapItems", maps); Set(Get<object>(s, "_prefabs"), "raceChallengeSelectorGhostItem", ghostPrefab); }, active: false);
                R.Kiosk(VoxelType.raceChallengeKiosk).Triggered();
                // The map item gets its name once the level matching its tag has loaded.
                Assert.True(Wait(() => Get<string>(Get<object>(maps[0], "_data"), "name") == "Q Track"));
                maps[0].UE_Select();
                var rows = Part<List<RaceChallengeSelectorGhostItem>>(sel, "raceChallengeSelectorGhostItems");
                // Rows are ordered by time: 42 s sits above 50 s.
                Assert.True(Wait(() => rows.Count == 2 && Part<TMPro.TextMeshProUGUI>(rows[1], "nameLabel").text == "Rae" && Part<TMPro.TextMeshProUGUI>(rows[0], "nameLabel").text == "Vex")); // the board: the rival first, then me
                // A 42f race time is shown as "00:42:00".
                Assert.Equal(("1", "00:42:00"), (Part<TMPro.TextMeshProUGUI>(rows[0], "positionLabel").text, Part<TMPro.TextMeshProUGUI>(rows[0], "durationLabel").text));
                Assert.True(Wait(() => Part<GameObject>(sel, "personalBestChallengeContainer").activeSelf)); // and my own best
                Assert.Equal("00:50:00", Part<TMPro.TextMeshProUGUI>(sel, "personalBestRaceTimeLabel").text);

                sel.UE_SelectPersonalBest(); // my own ghost first, then the rival instead
                Assert.True(Part<GameObject>(sel, "personalBestSelection").activeSelf && !Part<GameObject>(sel, "personalBestButton").activeSelf);
                Assert.Equal(("Rae", "00:50:00"), (Part<TMPro.TextMeshProUGUI>(sel, "challengerNameLabel").text, Part<TMPro.TextMeshProUGUI>(sel, "challengerTimeLabel").text));
                // Picking a board row deselects the personal best, as the next assertion checks.
                rows[0].UE_Select();
                Assert.True(!Part<GameObject>(sel, "personalBestSelection").activeSelf && Part<GameObject>(sel, "personalBestButton").activeSelf);
                Assert.Equal(("Vex", "1"), (Part<TMPro.TextMeshProUGUI>(sel, "challengerNameLabel").text, Part<TMPro.TextMeshProUGUI>(sel, "challengerPlaceLabel").text));
                G1_Tests.Window<global::UI.Systems.Social.Chat.ChatManager>(); Add<CameraManager>(); G1_Tests.Place<SplashScreen>(null, new GameObject("SplashCanvas", typeof(Canvas)).transform);
                // UE_Race starts the exit-to-level routine. It is stopped at once, and the level,
                // game state and race start are set by hand in the lines below.
                sel.UE_Race();
                Get<EvviNex.TRoutines.TRoutine>(GameStateManager.instance, "exitToLevelTRoutine").Stop();

                SaveLoadManager.active = new LevelRef("Q Track", 0); GameStateManager.gameState = GameState.destruction;
                Add<ScoreManager>().DestructionStarted();
                ChallengeRace.instance.GameStart();
                RacingGhost ghost = null;
                // The lambda keeps the found ghost. Single requires exactly one RacingGhost on
                // every poll.
                Assert.True(Wait(() => (ghost = Object.FindObjectsOfType<RacingGhost>().Single()).GetComponentsInChildren<VoxelData>().Length == 1)); // a car rebuilt: the rival's run
                Assert.Equal(("ghost-" + rival.Ugid, 42f), (ghost.name, Get<RacingGhostArchive>(ghost, "_archive").RaceTime));
                ChallengeRace.instance.SetGhosts(new List<int> { rival.Ugid }); // the rival chosen again mid-game: still one ghost
                // `!ghost` uses Unity's destroyed-object equality: the first ghost is destroyed
                // and replaced, not added to.
                Assert.True(Wait(() => Object.FindObjectsOfType<RacingGhost>().Length == 1 && !ghost));
                // Seven seconds pass before the race is checked for being active.
                EngineHost.RunFor(7f);
                Assert.True(RaceComposable.HasActiveRace);

                var car = R.Car(pc, carBytes); car.gameObject.SetActive(true); u.Gizmo.localInstance = car; // the race: through the first checkpoint, then off the track
                R.Drive(pc, goals[0]);
                // Putting the car 30 units below the origin and moving it is what makes the HUD
                // offer a revert on refresh.
                car.transform.position = new Vector3(0, -30, 0); car.rb.velocity = Vector3.one;
                var hud = HUDBehaviour<HUDRace>.instance; hud.Refresh();
                Assert.True(Part<GameObject>(hud, "revertToLastCheckpointButton").activeSelf);
                hud.UE_RevertCheckpoint(); // back at the checkpoint passed, at rest
                Assert.Equal((goals[0].transform.position, Vector3.zero), (car.transform.position, car.rb.velocity));
                // Clears the seat and the global local gizmo so later tests do not see this car.
                pc.gizmoSeat = null; u.Gizmo.localInstance = null;
            }
            finally { R.Leave(srv); }
        }
    }
}
