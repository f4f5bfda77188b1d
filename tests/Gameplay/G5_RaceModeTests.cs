/*
 * Runs each race mode end to end against a local GameServer with a signed-in player. Scene clears
 * the singletons the race code looks up, connects and joins a room, builds the HUD, windows, race
 * games and goal blocks, and returns the local player with the goals. Car seats that player in a
 * Gizmo, Drive passes a goal, and Leave stops the server and resets the statics, always from a
 * finally block. The challenge test goes from the selector to the results and the player's saved
 * ghost. The quick match ranks against a peer's times, and the outpost trial runs from its kiosk
 * back to spawn.
 */
using System.Collections.Generic;
using System.Linq;
using MiniGame;
using Photon.Pun;
using UnityEngine;
using Xunit;
using M5 = Tests.Meta.M5_Tests;

namespace Tests.Gameplay
{
    public class G5_RaceModeTests : EngineTest
    {
        /// <summary>
        /// Polls c through the network tests' helper, so waits for server replies share its timing.
        /// </summary>
        static bool Wait(System.Func<bool> c) => Tests.Network.N1_Tests.Wait(c);
        /// <summary>
        /// Reads a field from one of a component's serialized groups: first the group object
        /// (_components unless another is named), then the named field inside it.
        /// </summary>
        static T Part<T>(object o, string name, string holder = "_components") => Get<T>(Get<object>(o, holder), name);

        // The scene a race plays in: the race games, goals, HUD and windows, and the local player at the start line.
        internal static (PlayerCharacter, RaceGoal[]) Scene(int goalCount)
        {
            // The windows come first. GameStateManager is then disabled, so only the test changes
            // the game state.
            M5.Windows(); SingleMonoBehaviour<GameStateManager>.instance.enabled = false;
            OutpostRace.instance = null; ChallengeRace.instance = null; QuickMatchRace.instance = null; BackyardBrawlMiniGame.instance = null;
            SingleMonoBehaviour<RaceGoalManager>.instance = null; SingleMonoBehaviour<SaveLoadManager>.instance = null; RaceDirectionalArrow.instance = null;
            HUDBehaviour<HUDRace>.instance = null; LeaderboardManager.instance = null; LeaderboardLegends.instance = null; SingleWindow<OutpostMiniGamePostMatch>.instance = null;
            HUDEdgeEffectManager.instance = null; DeluxeTonemapper.instance = null; SingleMonoBehaviour<UIManager>.instance = null; SingleMonoBehaviour<ScoreManager>.instance = null;
            LoginManager.settingsRecord.leaderboardRolloverTime = "Monday"; M5.Ui<LeaderboardLegends>();
            PhotonNetwork.ConnectUsingSettings(); EngineHost.Step(); PhotonNetwork.JoinOrCreateRoom("race", null, null); EngineHost.Step();
            // The HUD's countdown gets four stages: 3, 2, 1 and go.
            M5.Ui<HUDRace>(h => Set(Get<object>(h, "_components"), "countDownElements", new List<GameObject> { new("3"), new("2"), new("1"), new("go") }));
            M5.Ui<UIManager>(); M5.Ui<HUDEdgeEffectManager>(); Add<DeluxeTonemapper>(); M5.Ui<OutpostMiniGamePostMatch>(active: false);
            var goals = new VoxelData[goalCount];
            // Everything inside Build is created together as the level. That includes the four
            // race games, which stay disabled until the mode selects one.
            EngineHost.Build(() =>
            {
                var host = new GameObject("MiniGames"); host.AddComponent<PhotonView>();
                foreach (var t in new[] { typeof(QuickMatchRace), typeof(OutpostRace), typeof(ChallengeRace), typeof(BackyardBrawlMiniGame) }) ((Behaviour)host.AddComponent(t)).enabled = false;
                new GameObject("save").AddComponent<SaveLoadManager>(); new GameObject("socket").AddComponent<u.SocketManager>();
                new GameObject("goals").AddComponent<RaceGoalManager>(); var nvr = new GameObject("nvr").AddComponent<NewtonVR.NVRPlayer>(); nvr.RightHand = new GameObject("hand").AddComponent<NewtonVR.NVRHand>(); Set(new GameObject("arrow").AddComponent<RaceDirectionalArrow>(), "_scaleOverLifetime", AnimationCurve.Linear(0, 1, 1, 1));
                M5.Wire(new GameObject("board").AddComponent<LeaderboardManager>()).AwakenInstance();
                for (int i = 0; i < goalCount; i++) // the track's goal blocks
                {
                    // Goal i sits at x = 20 × (i + 1), so at 20, 40 and so on, inactive until a
                    // test activates it. As a voxel it has type raceGoal and id i + 1.
                    var g = M5.Wire(new GameObject("goal" + i).AddComponent<RaceGoal>()); g.gameObject.SetActive(false); g.transform.position = new Vector3(20 * (i + 1), 0, 0);
                    var c = g.gameObject.AddComponent<BoxCollider>(); c.isTrigger = true; c.size = Vector3.one * 2;
                    goals[i] = g.gameObject.AddComponent<VoxelData>(); goals[i].voxelType = VoxelType.raceGoal; goals[i].id = i + 1;
                }
            });
            // The goal blocks form the level's whole voxel list; the outpost test appends its
            // start block to it.
            u.VoxelLevel.voxels = goals;
            var me = new GameObject("me"); me.SetActive(false); me.layer = Layer.player; var pv = me.AddComponent<PhotonView>(); pv.OwnerActorNr = PhotonNetwork.LocalPlayer.ActorNumber;
            // The avatar mesh and buff effect children, and the Animator, exist before
            // PlayerCharacter is added.
            foreach (var n in new[] { "Avatar_Mesh/Avatar_Animator", "InvulnBuffFX" }) G1_Tests.Path(me.transform, n);
            me.transform.Find("Avatar_Mesh/Avatar_Animator").gameObject.AddComponent<Animator>();
            // The kinematic Rigidbody and collider let the player enter goal triggers without
            // physics moving it.
            var pc = me.AddComponent<PlayerCharacter>(); pc.photonView = pv; pc.rb = me.AddComponent<Rigidbody>(); pc.rb.isKinematic = true; me.AddComponent<BoxCollider>();
            // The player is activated only after everything is attached. The local Photon player
            // gets the signed-in ugid, which the race ranks are keyed by.
            me.SetActive(true); PlayerCharacter.localInstance = pc; PhotonNetwork.LocalPlayer.SetUGID(LoginManager.ugid);
            GameStateManager.gameState = GameState.destruction;
            return (pc, goals.Select(v => v.GetComponent<RaceGoal>()).ToArray());
        }

        /// <summary>
        /// An inactive kiosk block of the given type; tests call Triggered on it directly.
        /// </summary>
        internal static KioskBlock Kiosk(VoxelType t) { var k = new GameObject("kiosk"); k.SetActive(false); var b = k.AddComponent<KioskBlock>(); b.voxelType = t; return b; }

        // The player's car, as its build leaves it, with the player at the wheel.
        internal static u.Gizmo Car(PlayerCharacter pc, byte[] bytes)
        {
            // Tagged with the Gizmo tag, inactive, and at 100 of 100 hp. The seat child becomes
            // the player's gizmoSeat.
            var car = new GameObject("car") { tag = u.Gizmo.goTag }; car.SetActive(false);
            var gizmo = car.AddComponent<u.Gizmo>(); gizmo.cachedGizmoBytes = bytes; gizmo.hp = gizmo.maxHp = 100; gizmo.rb = car.AddComponent<Rigidbody>();
            var seat = new GameObject("seat"); seat.SetActive(false); seat.transform.SetParent(car.transform); pc.gizmoSeat = seat.AddComponent<u.GizmoSeat>();
            return gizmo;
        }

        /// <summary>
        /// Moves into the goal's trigger for two frames, then out for one, so every call is a fresh
        /// entry.
        /// </summary>
        internal static void Drive(PlayerCharacter pc, RaceGoal g) { pc.transform.position = g.transform.position; EngineHost.Step(2); pc.transform.position = Vector3.zero; EngineHost.Step(1); }

        /// <summary>
        /// Undoes a test's setup: closes the socket, stops the server, and clears the context
        /// handlers and in-flight requests. It then resets the player, level, admin flag, modes and
        /// active race statics.
        /// </summary>
        internal static void Leave(GameServer.Server srv)
        {
            u.SocketManager.Shutdown(); srv.Stop(); u.ContextServer.globalMessageHandlers.Clear(); u.ContextServer.inFlight.Clear(); Tests.Meta.M6_Tests.Clean();
            PlayerCharacter.localInstance = null; SaveLoadManager.active = null; u.VoxelLevel.voxels = null; LoginManager.isAdmin = false;
            NetworkManager.startMode = StartMode.overmap; ScoreManager.gameMode = GameMode.death_match; GameStateManager.gameState = GameState.earlyMenus; GameStateManager.isRestarting = false; RaceComposable.activeInstance = null;
        }

        // A race challenge: the selector lists the tagged tracks, the chosen track's board (empty: the mystery ghost), then the race
        // against that ghost; finishing three laps posts the time, saves the player's own ghost and shows the results.
        [Fact]
        public void G5_ChallengeRaceFromSelectorToRecord()
        {
            var srv = GameServer.Server.Start();
            try
            {
                var me = M5.SignIn(srv, "Rae");
                // Three tracks owned by the player: one tagged easy, one hard, and one with an
                // unrelated tag. The lock holds the server state while they are added.
                lock (srv.State) foreach (var (title, tag) in new[] { ("Q Track", "race_challenge_easy"), ("Loop", "other"), ("Crazy 8s", "race_challenge_hard") })
                    { int id = srv.State.NextId(); srv.State.Levels[id] = new GameServer.LevelRec { Id = id, Owner = me.Ugid, Title = title, Tags = { tag }, CreatedAt = GameServer.State.Now(), ActivatedAt = GameServer.State.Now() }; }
                u.BellaRenFirebase.storage = Firebase.Storage.FirebaseStorage.DefaultInstance;
                var (pc, goals) = Scene(2);
                // Saved under ugid 0 with a 61 s time, this is the run the board later lists for Q
                // Track.
                LoginManager.isAdmin = true; // an admin's recorded default ghost for the track
                // The red block needs metadata and a prefab before an archived car can be rebuilt.
                var meta = ScriptableObject.CreateInstance<VoxelMetadata>(); meta.voxelType = VoxelType.blockRed; meta.VoxelCategories = new List<VoxelCategories>(); VoxelMetadata.all[(int)VoxelType.blockRed] = null; meta.RegisterSelf();
                var prefabs = new GameObject[VoxelMetadata.all.Length];
                (prefabs[(int)VoxelType.blockRed] = EngineHost.CreatePrefab("block", typeof(VoxelData))).GetComponent<VoxelData>().voxelType = VoxelType.blockRed;
                SaveLoadManager.SetBlockPrefabs(prefabs);
                // A one-block body is archived as the car. The same bytes later seat the player
                // and are compared with the player's saved ghost.
                var body = new GameObject("body"); var block = new GameObject("b"); block.AddComponent<VoxelData>().voxelType = VoxelType.blockRed; block.transform.SetParent(body.transform);
                var carBytes = GameArchive.SaveArchive(body, new u.UGWMeta()); Object.Destroy(body);
                var mystery = new RacingGhostArchive { RaceTime = 61f, SerializedGizmoBytes = carBytes };
                SaveLoadManager.instance.SaveRacingGhostArchive(0, RacingGhostArchive.GetFilename(0, "Q Track", "cr"), mystery);
                LoginManager.isAdmin = false;

                SingleWindow<RaceChallengeSelector>.instance = null;
                // One map item per difficulty tag; no track carries the medium tag.
                var maps = new[] { "race_challenge_easy", "race_challenge_medium", "race_challenge_hard" }.Select(t => M5.Ui<RaceChallengeSelectorMapItem>(m => Set(Get<object>(m, "_data"), "expectedTag", t))).ToList();
                var ghostPrefab = EngineHost.MakePrefab(M5.Ui<RaceChallengeSelectorGhostItem>().gameObject).GetComponent<RaceChallengeSelectorGhostItem>();
                var sel = M5.Ui<RaceChallengeSelector>(s => { Set(Get<object>(s, "_components"), "raceChallengeSelectorMapItems", maps); Set(Get<object>(s, "_prefabs"), "raceChallengeSelectorGhostItem", ghostPrefab); }, active: false);
                Kiosk(VoxelType.raceChallengeKiosk).Triggered(); // the challenge kiosk opens the selector
                // Waits for the server's track list to fill the hard slot.
                Assert.True(Wait(() => Get<string>(Get<object>(maps[2], "_data"), "name") == "Crazy 8s"));
                Assert.Equal(("Q Track", null), (Get<string>(Get<object>(maps[0], "_data"), "name"), Get<string>(Get<object>(maps[1], "_data"), "name"))); // untagged tracks stay out
                // No track has been chosen yet, so the challenger tab is hidden.
                Assert.False(Part<GameObject>(sel, "challengerTab").activeSelf);

                maps[0].UE_Select();
                Assert.True(Part<GameObject>(sel, "challengerContent").activeSelf);
                var rows = Part<List<RaceChallengeSelectorGhostItem>>(sel, "raceChallengeSelectorGhostItems");
                // SyncContext.Update drains main-thread callbacks while polling; the 61 s run
                // shows as 01:01:00.
                Assert.True(Wait(() => { SyncContext.Update(); return rows.Count == 1 && Part<TMPro.TextMeshProUGUI>(rows[0], "durationLabel").text == "01:01:00"; }));
                Assert.Equal(RaceChallengeSelectorGhostItem.MysteryChallenger, Part<TMPro.TextMeshProUGUI>(rows[0], "nameLabel").text);
                Assert.False(Part<GameObject>(sel, "personalBestChallengeContainer").activeSelf); // no run of mine yet
                rows[0].UE_Select();
                Assert.True(Part<GameObject>(sel, "reviewContent").activeSelf);
                Assert.Equal("MYSTERY CHALLENGER", Part<TMPro.TextMeshProUGUI>(sel, "challengerNameLabel").text);
                G1_Tests.Window<global::UI.Systems.Social.Chat.ChatManager>(); Add<CameraManager>(); G1_Tests.Place<SplashScreen>(null, new GameObject("SplashCanvas", typeof(Canvas)).transform); // what leaving the commons tidies
                sel.UE_Race();
                Assert.Equal((GameMode.raceChallenge, StartMode.raceChallenge), (ScoreManager.gameMode, NetworkManager.startMode));
                Assert.True(GameStateManager.isRestarting); // off to the track
                // The exit routine is stopped so the test sets up the track itself.
                Get<EvviNex.TRoutines.TRoutine>(GameStateManager.instance, "exitToLevelTRoutine").Stop();

                // on the track: the intro starts the race game, the countdown the race
                SaveLoadManager.active = new LevelRef("Q Track", 0); GameStateManager.gameState = GameState.destruction;
                // Q Track, level 0, becomes the active level, and DestructionStarted turns on
                // ChallengeRace for the raceChallenge mode.
                Add<ScoreManager>().DestructionStarted();
                Assert.True(ChallengeRace.isActive);
                ChallengeRace.instance.GameStart(); // as GameStateManager's intro does for a race challenge
                // Draining main-thread work and stepping two frames lets the ghost file load and
                // spawn.
                SyncContext.Update(); EngineHost.Step(2);
                Assert.Single(Object.FindObjectsOfType<RacingGhost>()); // the mystery ghost
                Assert.False(RaceComposable.HasActiveRace);
                // The race begins only after the countdown, within 6.5 s.
                EngineHost.RunFor(6.5f);
                Assert.True(RaceComposable.HasActiveRace);
                // The player is seated in a car built from the same bytes as the mystery ghost's.
                Car(pc, carBytes);
                // Three laps of two goals with 0.6 s before each pass, so the race runs at least
                // 3.6 s.
                for (int lap = 0; lap < 3; lap++) foreach (var g in goals) { EngineHost.RunFor(0.6f); Drive(pc, g); }
                var race = RaceComposable.activeInstance;
                // Three laps, 3 × 2 = 6 checkpoints, first place.
                Assert.Equal((3, 6, 1f), (race.CompletedLapCount, race.CheckpointCount, race.Rank));
                Assert.False(RaceComposable.HasActiveRace);
                Assert.True(SingleWindow<OutpostMiniGamePostMatch>.instance.gameObject.activeSelf);
                Assert.StartsWith("NEW ALL TIME BEST", Part<TMPro.TextMeshProUGUI>(SingleWindow<OutpostMiniGamePostMatch>.instance, "allTimeBestLabel").text); // the first run is the best
                // The key is the lower-cased track title plus the cr suffix: Q Track becomes
                // q_track_cr.
                Assert.True(Wait(() => { lock (srv.State) return srv.State.ContextLog.Any(l => l.ugid == me.Ugid && l.kind == "leaderboard" && l.body.StartsWith("q_track_cr/totalracetime=")); }));
                RacingGhostArchive mine = null;
                // The player's own ghost is saved under their ugid with the same cr suffix.
                SaveLoadManager.instance.LoadRacingGhostArchive(RacingGhostArchive.GetFilename(me.Ugid, "Q Track", "cr"), a => mine = a);
                Assert.True(System.Threading.SpinWait.SpinUntil(() => mine != null, 5000));
                Assert.Equal(carBytes, mine.SerializedGizmoBytes);
                Assert.Equal(race.EndTime, mine.RaceTime);
                Assert.True(mine.Samples.Count >= 6); // a sample each half second
                pc.gizmoSeat = null;
                maps[0].UE_Select(); // the track again: the player's own best is offered now
                // Reading the board again now shows the player's personal best, formatted by the
                // leaderboard's HH:MM:SS formatter.
                Assert.True(Wait(() => { SyncContext.Update(); return Part<GameObject>(sel, "personalBestChallengeContainer").activeSelf; }));
                Assert.Equal(LeaderboardManager.scoreFormatterHHMMSS(race.EndTime), Part<TMPro.TextMeshProUGUI>(sel, "personalBestRaceTimeLabel").text);
            }
            finally { Leave(srv); }
        }

        // A quick match: the match's start counts down into the race, peers' checkpoint times rank the racers, and the last one
        // home after three laps ends the match for everyone.
        [Fact]
        public void G5_QuickMatchRaceCountsDownRanksAndEnds()
        {
            var srv = GameServer.Server.Start();
            try
            {
                var me = M5.SignIn(srv, "Quinn");
                NetworkManager.startMode = StartMode.race; ScoreManager.gameMode = GameMode.race;
                var (pc, goals) = Scene(2);
                // The level's title is also the key for the player's stats checked at the end.
                SaveLoadManager.active = new LevelRef("Gizmo Speedway!", 0); RaceCrossGoalManager.instance = null; M5.Ui<RaceCrossGoalManager>();
                foreach (var g in goals) g.gameObject.SetActive(true);
                EngineHost.Step(); // the level's goals register in order, hidden
                // A peer with ugid 7 joins the room; one step lets the join arrive.
                var other = PhotonServer.AddPlayer("Vic"); other.SetUGID(7); EngineHost.Step();
                Add<ScoreManager>().DestructionStarted();
                Assert.True(QuickMatchRace.isActive);
                MiniGame.MiniGame.StaticPlayerJoinedInProgress(other, 0); // as the NetworkManager hands on a peer joining the match
                var race = RaceComposable.activeInstance;
                Assert.Equal(2, race.PlayerCount);
                MiniGame.MiniGame.StaticPlayerLeft(other); Assert.Equal(1, race.PlayerCount); // a peer leaving drops out of the ranks
                // The peer rejoins so it is ranked when the race starts.
                MiniGame.MiniGame.StaticPlayerJoinedInProgress(other, 0);
                QuickMatchRace.instance.RaceStart(); // the match's own countdown has run
                // The countdown: still waiting at 3 s, racing by 6.5 s.
                EngineHost.RunFor(3f);
                Assert.False(race.IsRaceInProgress);
                EngineHost.RunFor(3.5f);
                Assert.True(race.IsRaceInProgress);
                Drive(pc, goals[1]); // not the current goal
                Assert.Equal(0, race.CheckpointCount);
                Drive(pc, goals[0]); Drive(pc, goals[1]);
                Assert.Equal((1, 1), (race.CompletedLapCount, race.GetRank(me.Ugid)));
                // From ugid 7: 6 checkpoints (3 laps of 2 goals) in 0.1 s, a finished race that
                // ranks above the local player's partial one.
                QuickMatchRace.instance.photonView.RPC("RPC_QuickMatchCheckpointRaceTime", RpcTarget.All, 7, 6, 0.1f); // the peer finishes first
                Assert.Equal((2, 1), (race.GetRank(me.Ugid), race.GetRank(7)));
                // The match stays open while the local racer is still on the track.
                Assert.False(ScoreManager.hasGameEnded);
                // Two more laps finish the local race.
                for (int lap = 0; lap < 2; lap++) foreach (var g in goals) Drive(pc, g);
                Assert.False(race.IsRaceInProgress);
                Assert.Equal(2f, race.Rank);
                Assert.True(ScoreManager.hasGameEnded); // the last racer home ends it
                // Stat names are a format string filled with the level title. The fastest time is
                // this race's end time, and the best rank is 2.
                Assert.Equal(race.EndTime, pc.stats.GetValue("QUickMatchRace.{0}.FastestTime", "Gizmo Speedway!"));
                Assert.Equal(2f, pc.stats.GetValue("QUickMatchRace.{0}.BestRank", "Gizmo Speedway!"));
            }
            finally { Leave(srv); ScoreManager.IsActiveMatch = false; ScoreManager.hasGameEnded = false; }
        }

        // The movement outpost's time trial from its kiosk: to the start line, count down, one lap; the time goes to the board
        // and the results show, then the player is back at the outpost's spawn.
        [Fact]
        public void G5_OutpostTimeTrialFromKioskToResults()
        {
            var srv = GameServer.Server.Start();
            try
            {
                var me = M5.SignIn(srv, "Otto");
                // commonsInstance is the movement outpost's enum value minus one.
                NetworkManager.startMode = StartMode.preLobby; NetworkManager.commonsInstance = (int)OvermapOutpostType.Movement - 1;
                var (pc, goals) = Scene(2);
                SaveLoadManager.active = new LevelRef("Gizmo Speedway!", 5);
                // The start block at (0, 0, -10) is appended to the level's voxels; the kiosk
                // moves the player there.
                var start = new GameObject("start").AddComponent<VoxelData>(); start.voxelType = VoxelType.raceMiniGameStart; start.transform.position = new Vector3(0, 0, -10);
                u.VoxelLevel.voxels = u.VoxelLevel.voxels.Append(start).ToArray();
                // A spawn point at z = 100 and no team markers, so after the results the player
                // returns to that spawn.
                new GameObject("spawn") { tag = "SpawnPoint" }.transform.position = new Vector3(0, 0, 100); Team.markerVoxels = new TeamMarkerVoxel[0];
                Add<ScoreManager>().DestructionStarted(); // arriving at the outpost
                // Arriving starts OutpostRace, but no session begins until the kiosk is used.
                Assert.True(OutpostRace.isActive && !OutpostRace.SessionIsActive);
                Car(pc, null); // already driving the loadout's car, so the kiosk deploys no other
                InventoryManager.GizmoRecordCache = new[] { new GizmoRecord() }; Tests.Meta.M6_Tests.SetStatic<InventoryManager>("currentGizmoLoadout", new GizmoRecord[3]);
                Kiosk(VoxelType.raceMiniGameKiosk).Triggered();
                Assert.True(OutpostRace.SessionIsActive);
                // The player lands 2 units above the start block: (0, 0, -10) + (0, 2, 0).
                Assert.Equal(new Vector3(0, 2, -10), pc.transform.position); // at the start line
                // The countdown has run by 6.5 s.
                EngineHost.RunFor(6.5f);
                var race = RaceComposable.activeInstance;
                Assert.True(race.IsRaceInProgress);
                pc.gizmoSeat = null;
                // One pass over both goals finishes the single lap.
                foreach (var g in goals) Drive(pc, g);
                Assert.False(race.IsRaceInProgress);
                Assert.True(OutpostRace.SessionIsActive); // the results wait half a second
                // After 0.6 s the half-second wait is over: the session ends, the results show,
                // and the player is back near z = 100.
                EngineHost.RunFor(0.6f);
                Assert.False(OutpostRace.SessionIsActive);
                Assert.True(SingleWindow<OutpostMiniGamePostMatch>.instance.gameObject.activeSelf);
                Assert.InRange(pc.transform.position.z, 90, 110); // back at the outpost's spawn
                // The key is the level title lower-cased, with the ! dropped and the space turned
                // into an underscore, plus the or suffix.
                Assert.True(Wait(() => { lock (srv.State) return srv.State.ContextLog.Any(l => l.ugid == me.Ugid && l.kind == "leaderboard" && l.body.StartsWith("gizmo_speedway_or/totalracetime=")); }));
            }
            finally { Leave(srv); NetworkManager.commonsInstance = -1; InventoryManager.GizmoRecordCache = null; Tests.Meta.M6_Tests.SetStatic<InventoryManager>("currentGizmoLoadout", new GizmoRecord[3]); }
        }
    }
}
