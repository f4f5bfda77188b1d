using System;
using System.IO;
using System.Linq;
using Firebase.Analytics;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace Tests.Network
{
    public class N5_Tests : EngineTest
    {
        readonly GameServer.Server srv = GameServer.Server.Start();
        readonly GameServer.PlayerRec me;

        public N5_Tests()
        {
            // Server state is shared with the server's thread, so every access locks it.
            lock (srv.State) { me = srv.State.CreatePlayer("Ada"); LoginManager.SetToken(srv.State.NewToken(me), true); }
            LoginManager.user = new UserRecord { ugid = me.Ugid, meta = new UserRecord.Meta(), created_at = me.CreatedAt };
            // The player has three matches already; the summary test expects this to rise to four.
            LoginManager.player = new ServerPlayer { ugid = me.Ugid, name = "Ada", meta = new ServerPlayer.Meta(), states = new int[0], matches = 3 };
            StatisticsManager.isQuitting = StatisticsManager.tokenIsClosed = StatisticsManager.allowQuitting = false;
            N3_Tests.Forget();
            PhotonNetwork.Disconnect(); NetworkManager.soloPlay = false; GameStateManager.gameState = GameState.earlyMenus; UGen.firebaseDisabled = false; SyncContext.Install(); lock (FirebaseAnalytics.Events) FirebaseAnalytics.Events.Clear();   // as SceneLoader starts up
            // Singletons from an earlier test would otherwise be found before the ones each test
            // adds.
            SingleMonoBehaviour<StatisticsManager>.instance = null; SingleMonoBehaviour<ScoreManager>.instance = null; SingleMonoBehaviour<SaveLoadManager>.instance = null;
            SingleMonoBehaviour<SplashScreen>.instance = null; SingleMonoBehaviour<GameStateManager>.instance = null;
        }

        public override void Dispose()
        {
            PhotonNetwork.Disconnect(); NetworkManager.SetStartMode(StartMode.overmap); GameStateManager.gameState = GameState.earlyMenus;
            // The local player is cleared because each test sets its own inactive character.
            StatisticsManager.isQuitting = StatisticsManager.allowQuitting = false; PlayerCharacter.localInstance = null; srv.Stop(); base.Dispose(); N3_Tests.Forget();
            SingleMonoBehaviour<StatisticsManager>.instance = null; SingleMonoBehaviour<ScoreManager>.instance = null;
        }

        /// <summary>
        /// Locked because events may be logged from the network callback thread.
        /// </summary>
        static bool Logged(string name) { lock (FirebaseAnalytics.Events) return FirebaseAnalytics.Events.Any(e => e.name == name); }

        [Fact]
        public void N5_MatchIdSubmitAndSessionEnd()
        {
            int level;
            // A ranked arena owned by the player, so the match created for it is ranked.
            lock (srv.State) { level = srv.State.NextId(); srv.State.Levels[level] = new GameServer.LevelRec { Id = level, Owner = me.Ugid, Title = "Arena", Kind = "arena", Tags = { "ranked" }, CreatedAt = GameServer.State.Now() }; }
            // The client's cached record carries the same ranked tag.
            SaveLoadManager.levelRecordCache = new[] { new LevelRecord { id = level, title = "Arena", tags = new[] { "ranked" } } };
            SaveLoadManager.active = new LevelRef("Arena", level, "q7");
            Add<u.Server>(); Add<SaveLoadManager>(); Add<ScoreManager>(); Add<LoginManager>().enabled = false; N3_Tests.Ui(typeof(NUXManager));
            ScoreManager.gameMode = GameMode.death_match;
            Add<GameStateManager>().enabled = false;
            N4_Tests.At<SplashScreen>(new GameObject("SplashCanvas", typeof(Canvas)).transform, "Splash").enabled = false;
            var stats = Add<StatisticsManager>();
            var pc = new GameObject("me"); pc.SetActive(false); PlayerCharacter.localInstance = pc.AddComponent<PlayerCharacter>();   // only read
            PhotonNetwork.ConnectUsingSettings(); EngineHost.Step();
            // The room's custom property "u" holds the level id, linking the match to the arena.
            PhotonNetwork.JoinOrCreateRoom("q7", new Photon.Realtime.RoomOptions { CustomRoomProperties = new ExitGames.Client.Photon.Hashtable { ["u"] = level } }, null); EngineHost.Step();
            // Time-trial start mode, with the master server already reached once, so the host path
            // asks for a match id.
            NetworkManager.SetStartMode(StartMode.timeTrial); NetworkManager.hasConnectedToMasterAtLeastOnce = true;

            UserMetricsManager.DestructionStart();                     // the host asks for a match id
            // The id arrives on the room's properties once the server replies.
            Assert.True(N1_Tests.Wait(() => PhotonNetwork.CurrentRoom.GetMatchId() != null));
            GameServer.MatchRec match;
            lock (srv.State) match = srv.State.Matches[PhotonNetwork.CurrentRoom.GetMatchId()];
            // The player hosts the match on this arena, and it is ranked.
            Assert.Equal((me.Ugid, level, true), (match.Host, match.Arena, match.Ranked));
            Assert.Contains("q7", match.Room);

            // Twenty seconds of play, so the destruction time and session length below are at
            // least 20.
            EngineHost.RunFor(20);
            UserMetricsManager.UserCompletedDestruction(UserMetricsManager.LevelResult.won, 0);
            // The match is closed on the server once the end submission lands.
            Assert.True(N1_Tests.Wait(() => { lock (srv.State) return match.EndedAt != null; }));
            Assert.Equal("battle", match.Kind);
            // The summary records the winner list as [0].
            Assert.Contains("\"winner\":[0]", match.Summary);
            Assert.True(stats.destructionTime >= 20, "time"); Assert.True(stats.rankedMatchesPlayed == 1 && stats.rankedMatchesWon == 1, "ranked"); Assert.True(Logged("MatchEnd"), "end");
            UserMetricsManager.UserCompletedDestruction(UserMetricsManager.LevelResult.won, 0);   // closed already: counted once
            // The repeated completion did not count a second match.
            Assert.Equal(1, stats.matchesPlayed);

            StatisticsManager.Quit();                                   // flushes, reports the session and closes the token
            Assert.True(N1_Tests.Wait(() => EngineHost.QuitRequested));
            Assert.True(Logged("SESSION_END") && Logged(nameof(BellaRenAnalytics.Trigger.ApplicationCloses)) && StatisticsManager.tokenIsClosed);
            // Quitting closed the token on the server.
            lock (srv.State) Assert.DoesNotContain(me.Ugid, srv.State.Tokens.Values);
            // The longest session written to disk covers at least the 20 s played.
            Assert.True(int.Parse(File.ReadAllText(LoginManager.maxDurationPath)) >= 20);
        }
    
        // A player who signed up a week ago gets the match's entry and played events, but none of the first-day cohort's.
        [Fact]
        public void N5_ReturningUserSendsNoFirstDayMatchEvents()
        {
            // Account created a week ago, so the player is outside the day-0 cohort.
            PlayerPrefs.SetInt("createdAt", new u.SmallTime(DateTime.Now.Date.AddDays(-7).AddHours(12)));
            SaveLoadManager.active = new LevelRef("Arena", 0, "q8");
            Add<u.Server>(); Add<SaveLoadManager>(); Add<ScoreManager>(); N3_Tests.Ui(typeof(NUXManager)); Add<StatisticsManager>();
            ScoreManager.gameMode = GameMode.death_match;
            var pc = new GameObject("me"); pc.SetActive(false); PlayerCharacter.localInstance = pc.AddComponent<PlayerCharacter>();
            PhotonNetwork.ConnectUsingSettings(); EngineHost.Step(); PhotonNetwork.JoinOrCreateRoom("q8", null, null); EngineHost.Step();
            NetworkManager.SetStartMode(StartMode.timeTrial);

            UserMetricsManager.DestructionStart();
            // The entry event is logged without its day-0 variant.
            Assert.True(Logged("EntryInTDMPVP"));
            Assert.False(Logged("D0EntryInTDMPVP"));
            EngineHost.RunFor(5);
            UserMetricsManager.UserCompletedDestruction(UserMetricsManager.LevelResult.won, 0);
            // The same holds for the played event at match end.
            Assert.True(Logged("tdmpvp_played"));
            Assert.False(Logged("D0tdmpvp_played"));
        }

        [Fact]
        public void N5_IdleEnterAndExitInAMatch()
        {
            NetworkManager.SetStartMode(StartMode.preLobby);
            var pc = new GameObject("me"); pc.SetActive(false); PlayerCharacter.localInstance = pc.AddComponent<PlayerCharacter>();
            // Only a match in progress is watched for idleness, and the idle flag starts off.
            GameStateManager.gameState = GameState.destruction; StatisticsManager.playerIsIdle = false;
            Add<StatisticsManager>();
            LoginManager.lastInputTime = Time.time;
            // 100 s without input is still under the idle threshold.
            EngineHost.RunFor(100);
            Assert.False(Logged("IdleEnter"));
            // At 130 s the threshold is passed.
            EngineHost.RunFor(30);                                      // two minutes without input
            Assert.True(Logged("IdleEnter") && StatisticsManager.playerIsIdle);
            LoginManager.lastInputTime = Time.time;
            EngineHost.RunFor(5);
            // Input resumed, so exactly one exit event is logged within 5 s.
            var exit = FirebaseAnalytics.Events.Single(e => e.name == "IdleExit");
            Assert.False(StatisticsManager.playerIsIdle);
            Assert.InRange(Convert.ToInt64(exit.parameters[0].Value), 0, 5);   // the idle time at the last check
            GameStateManager.gameState = GameState.earlyMenus;
        }

        [Fact]
        public void N5_AnalyticsQueueOneShotsAndPlayerMerge()
        {
            // With Firebase off and the dependency check not done, events are queued.
            UGen.firebaseDisabled = true; u.BellaRenFirebase.dependenciesChecked = false; BellaRenAnalytics.earlyEvents.Clear();
            BellaRenAnalytics.Trigger.AuthStart.Dispatch();
            Assert.Single(BellaRenAnalytics.earlyEvents);                // kept until the dependency check
            u.BellaRenFirebase.dependenciesChecked = true;
            BellaRenAnalytics.Trigger.AuthStep0.Dispatch();
            Assert.Single(BellaRenAnalytics.earlyEvents);                // after it, dropped
            // With Firebase on, one-shots are cleared so this test's first tutorial event counts.
            UGen.firebaseDisabled = false; BellaRenAnalytics.oneShotEvents.Clear();
            // The tutorial event is logged twice but kept once; HighFive carries the count 3.
            UGen.GALogTutEvent("tut_1"); UGen.GALogTutEvent("tut_1"); BellaRenAnalytics.Trigger.HighFive.Dispatch(3);
            Assert.Single(FirebaseAnalytics.Events.Where(e => e.name == "tut_1"));
            // The int argument is logged as a long parameter.
            Assert.Equal(3L, FirebaseAnalytics.Events.Single(e => e.name == "HighFive").parameters[0].Value);

            // a refreshed record keeps the higher of the local and server counters
            lock (srv.State) me.Meta = "{\"deaths\":3,\"killPoints\":9,\"states\":[4]}";
            // Local deaths 5 beat the server's 3; local kill points 2 lose to 9; the record is
            // dirty.
            LoginManager.player.meta.deaths = 5; LoginManager.player.meta.killPoints = 2; LoginManager.player.meta.dirty = true;
            N4_Tests.Scene();
            bool done = false;
            u.Server.GetPlayerRecord(me.Ugid, http => { u.Server.RefreshPlayer(http); done = true; });
            Assert.True(N1_Tests.Wait(() => done));
            var m = LoginManager.player.meta;
            // Each counter keeps the higher value, 5 and 9, and the record stays dirty.
            Assert.Equal((5, 9, true), (m.deaths, m.killPoints, m.dirty));
            Assert.Contains(4, LoginManager.player.states);             // meta states join the player's states
            lock (srv.State) me.Meta = "";                               // an empty server meta keeps the local counters
            done = false; u.Server.GetPlayerRecord(me.Ugid, http => { u.Server.RefreshPlayer(http); done = true; });
            Assert.True(N1_Tests.Wait(() => done)); Assert.Equal(5, LoginManager.player.meta.deaths);
        }

        // The match's end: the winner's Finished reaches every client, each sends its stats, the postgame screen shows the summary.
        [Fact]
        public void N5_MatchEndBuildsTheSessionSummary()
        {
            // The local player plus two others in one room.
            var ps = Tests.Gameplay.G3_Tests.JoinRoomWith(2); ps[1].NickName = "Bob"; ps[2].NickName = "Cy";
            PlayerCharacter.allPlayers.Clear();
            // One inactive character per player, owned by that player's actor; the local one is
            // team 0, the others team 1.
            var pcs = ps.Select(p => { var go = new GameObject(p.NickName); go.SetActive(false); var pc = go.AddComponent<PlayerCharacter>(); pc.photonView = go.AddComponent<PhotonView>(); pc.photonView.OwnerActorNr = p.ActorNumber; pc.team = (byte)(p.IsLocal ? 0 : 1); PlayerCharacter.allPlayers.Add(pc); return pc; }).ToArray();
            var me = PlayerCharacter.localInstance = pcs[0]; int bob = ps[1].ActorNumber, cy = ps[2].ActorNumber;
            foreach (var src in new[] { bob, cy, cy, -1 }) me.deaths.Add(new DeathRecord(src));       // Cy knocked me out most
            // Two kills of the second player, one of the third, and one non-kill hit: 3 kills, and
            // the second player is the favorite target.
            foreach (var (t, kill) in new[] { (bob, true), (bob, true), (cy, true), (cy, false) }) me.hits.Add(new HitRecord(t, kill, false, false, false, WeaponFamily.melee));
            // Destruction 40 and points 7 are what the summary reports as damage dealt and points.
            me.stats.destruction = 40; ScoreManager.pointsScored = 7; ScoreManager.gameMode = GameMode.death_match; NetworkManager.SetStartMode(StartMode.timeTrial);
            TrophyData Trophy(TrophyType t, string name, params GameMode[] modes)
            {
                // A trophy with no modes gets a null mode list, which leaves it open to every
                // mode.
                var d = ScriptableObject.CreateInstance<TrophyData>(); Set(d, "type", t); Set(d, "name", name); Set(d, "alternateTextName", "Alt " + name); Set(d, "gameModesAllowed", modes.Length == 0 ? null : modes.ToList()); return d;
            }
            var col = ScriptableObject.CreateInstance<TrophyDataCollection>();
            // Only MostCoinsCollected is limited to bowling, so this death-match summary leaves it
            // out.
            Set(col, "collection", Enum.GetValues<TrophyType>().Select(t => t == TrophyType.MostCoinsCollected ? Trophy(t, t + "", GameMode.bowling) : Trophy(t, t + "")).ToArray());
            SingleMonoBehaviour<DataCollectionManager>.instance = null; Set(Add<DataCollectionManager>(), "trophyDataCollection", col);
            SaveLoadManager.active = new LevelRef("Arena", 0, "g-match"); Add<u.Server>(); Add<SaveLoadManager>(); Add<GameStateManager>().enabled = false; Add<LoginManager>().enabled = false;
            // The postgame window and team colors come from the gameplay test helpers.
            Add<ScoreManager>(); var stats = Add<StatisticsManager>(); var post = Tests.Gameplay.G1_Tests.Window<PostgameMultiplayer>(2); Tests.Gameplay.G1_Tests.TeamColors();
            SingleMonoBehaviour<UIManager>.instance = null; Add<UIManager>(); GameStateManager.gameState = GameState.destruction;   // the match runs, two teams at their flags
            // Two inactive team flags at x 0 and x 40; the dirty flag makes the teams reread them.
            Team.markerVoxels = new[] { 0, 40 }.Select(x => { var f = new GameObject("flag") { transform = { position = new Vector3(x, 0, 0) } }; f.SetActive(false); return f.AddComponent<TeamMarkerVoxel>(); }).ToArray(); Team.teamMarkersDirty = true;

            me.CmdFinished(FinishedSelection.teamWon);                                                 // my team won
            // The other two send destruction 10 and 20 and energy 1 and 2 by RPC, as if from their
            // own clients.
            foreach (var i in new[] { 1, 2 }) PhotonServer.SendRpc(ps[i], pcs[i].photonView, PlayerCharacter.Fn.RpcSyncPlayerGameStats, "{\"destruction\":" + i * 10 + ",\"energyCollected\":" + i + "}");   // the others' stats
            // Two seconds let the finish and the stats messages be handled and the window open.
            EngineHost.RunFor(2);
            var sum = Get<SummaryPlayerSession>(post, "_playerSession");
            Assert.True(post.IsOpen && ScoreManager.hasGameEnded && StatisticsManager.wonLastMatch);
            Assert.Equal((3, 4, 4, 40, 7, 1), (sum.kills, sum.deaths, sum.damage.taken, sum.damage.dealt, sum.points, sum.outcome));
            // The third player knocked the local player out twice, so is nemesis; the local match
            // count rises from 3 to 4.
            Assert.Equal(("Cy", "Bob", 4), (sum.nemesis, sum.favoriteTarget, LoginManager.player.matches));
            // MostKills comes first, won by the local player with 3 kills.
            Assert.Equal(("MostKills", me.playerId, 3), (sum.trophies[0].name, sum.trophies[0].playerId, sum.trophies[0].metric));
            Assert.Equal(me.playerId, sum.trophies.Single(t => t.type == TrophyType.MostPoints).playerId);   // 40 blocks against 10 and 20
            Assert.DoesNotContain(sum.trophies, t => t.type == TrophyType.MostCoinsCollected);             // not of this mode
            me.deaths.Clear(); me.deaths.Add(new DeathRecord(-1)); me.hits.Clear();                       // only the baddies got me, I got nobody
            // Rebuilt directly, with the lost result giving outcome 0.
            sum = stats.BuildPlayerSessionSummary(me, UserMetricsManager.LevelResult.lost);
            // With only AI deaths the nemesis is Baddies; with no hits the favorite target is
            // None.
            Assert.Equal(("Baddies", "None", 0), (sum.nemesis, sum.favoriteTarget, sum.outcome));
            foreach (var k in new[] { false, true }) { me.deaths.Add(new DeathRecord(-150)); me.hits.Add(new HitRecord(-150, k, false, false, false, WeaponFamily.melee)); }   // an AI (ids -100 and below) got me most, and I got it
            sum = stats.BuildPlayerSessionSummary(me, UserMetricsManager.LevelResult.lost);
            // An AI id counts as Baddies for both nemesis and favorite target.
            Assert.Equal(("Baddies", "Baddies"), (sum.nemesis, sum.favoriteTarget));
            // Shared player list, data singleton and team flags are reset for later tests.
            PlayerCharacter.allPlayers.Clear(); SingleMonoBehaviour<DataCollectionManager>.instance = null; Team.markerVoxels = new TeamMarkerVoxel[0];
        }
    }
}
