/*
 * Tests for match scoring. They check how kills add team points in each mode, how a player's score
 * and the match length follow the mode, how personal bests merge, and how a death match ends with
 * trophies. Match builds the shared match scene that the other gameplay test classes also use.
 * ScoreManager keeps its mode, points and ended flag in static fields, so each test sets them
 * first and resets them before it finishes, and Dispose resets them again.
 */
using System.Linq;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace Tests.Gameplay
{
    public class G2_Tests : EngineTest
    {
        public override void Dispose() // the default mode and settings back for later tests
        {
            CameraManager.camera = null; ScoreManager.gameMode = GameMode.destruction; ScoreManager.allowShortQM = false;
            base.Dispose();
        }

        [Fact]
        public void G2_KillsScoreTeamPointsPerMode()
        {
            // The overmap start mode plus the cleared points make the first RegisterKill run with
            // no room, so its result is known.
            NetworkManager.startMode = StartMode.overmap;
            ScoreManager.hasGameEnded = false;
            ScoreManager.teamPoints = default;
            ScoreManager.RegisterKill(1); // outside a room nothing is written
            Assert.Equal(0, ScoreManager.teamPoints.data);
            G3_Tests.JoinRoomWith(1);
            Team.markerVoxels = new[] { new GameObject("m0").AddComponent<TeamMarkerVoxel>(), new GameObject("m1").AddComponent<TeamMarkerVoxel>() };
            // Setting the dirty flag makes GetMarkers rebuild from the new marker array instead of
            // keeping markers from an earlier test.
            Team.teamMarkersDirty = true; Team.GetMarkers();

            ScoreManager.gameMode = GameMode.death_match;
            ScoreManager.RegisterKill(1); // the killed player's opponent scores
            // Here the team id is the "no winner" value, and it adds to neither team, so the
            // points stay at 1 to 0. Team.GetScore also sums to 1, which shows Team reads the same
            // points.
            ScoreManager.RegisterKill(ScoreManager.winningTeamNone);
            Assert.Equal((1, 0, 1), (ScoreManager.teamPoints[0], ScoreManager.teamPoints[1], Team.GetScore(0) + Team.GetScore(1)));
            Assert.True(Team.isWinning(0));
            ScoreManager.gameMode = GameMode.king_of_the_hill; // kills score nothing here
            ScoreManager.RegisterKill(1);
            Assert.Equal(1, ScoreManager.teamPoints[0]);
            // The tag kill adds nothing, while the rampage kill of team 0 gives team 1 a point,
            // which gives the 1 to 1 below.
            ScoreManager.gameMode = GameMode.tag; // free-for-all, but kills score only in deathmatch or rampage
            ScoreManager.RegisterKill(0);
            ScoreManager.gameMode = GameMode.rampage;
            ScoreManager.RegisterKill(0);
            Assert.Equal((1, 1), (ScoreManager.teamPoints[0], ScoreManager.teamPoints[1]));
            // The room's copy of the scores is only compared after a step.
            EngineHost.Step();
            Assert.Equal(ScoreManager.teamPoints.data, PhotonProps.GetScores(PhotonNetwork.CurrentRoom).data); // shared with the room

            // After the match has ended, AddTeamPoints is ignored and team 0 keeps its 1. The flag
            // is cleared again so later tests can score.
            ScoreManager.hasGameEnded = true;
            ScoreManager.AddTeamPoints(0, 5);
            Assert.Equal(1, ScoreManager.teamPoints[0]);
            ScoreManager.hasGameEnded = false;
        }

        [Fact]
        public void G2_PlayerScoreDurationsAndBests()
        {
            var go = new GameObject("pc"); go.SetActive(false);
            var pc = go.AddComponent<PlayerCharacter>();
            // Only the hit with its second flag set counts as the kill, and only the one with its
            // third flag set counts as the assist, as the 1 and 1 below show.
            pc.hits.Add(new HitRecord(5, true, false, false, false, WeaponFamily.melee));
            pc.hits.Add(new HitRecord(6, false, true, false, false, WeaponFamily.melee));
            pc.hits.Add(new HitRecord(7, false, false, false, false, WeaponFamily.melee));
            pc.flagsCollected = 1;
            pc.stats.blocksDestroyed = 10; pc.stats.energyCollected = 4; pc.stats.timeIt = 2;
            ScoreManager.allowShortQM = false;
            ScoreManager.gameMode = GameMode.death_match;
            Assert.Equal((1, 1), (pc.killCount, pc.assistCount));
            Assert.Equal(3800 + 1200 + 300 + 50, pc.GetScore());
            Assert.Equal(180f, ScoreManager.GetCurrentMatchDuration());
            ScoreManager.gameMode = GameMode.capture_the_flag;
            // Between death match and capture the flag, only the second term of the sum changes,
            // from 1200 to 600.
            Assert.Equal(3800 + 600 + 300 + 50, pc.GetScore());
            ScoreManager.gameMode = GameMode.rampage;
            Assert.Equal(15, pc.GetScore());
            ScoreManager.gameMode = GameMode.tag;
            Assert.Equal(128, pc.GetScore());
            ScoreManager.gameMode = GameMode.infection;
            Assert.Equal(230400 - 128, pc.GetScore());
            ScoreManager.allowShortQM = true;
            Assert.Equal(22f, ScoreManager.GetCurrentMatchDuration());
            ScoreManager.allowShortQM = false;
            PlayerCharacter.localInstance = pc; RecordingTools.showFloatingText = false; // points are credited with the text turned off too
            // With floating text off, Create returns null, but the 25 points are still added to
            // the player's destruction stat.
            Assert.Null(FloatingText.Create(25, Vector3.zero, -2));
            RecordingTools.showFloatingText = true; PlayerCharacter.localInstance = null;
            Assert.Equal(25, pc.stats.destruction);

            var bests = new PlayerGameStats();
            // Kills of 3, 7 and 5 give highest 7, lowest 3, last 5, average 5 and count 3.
            // IsNewHighest is false because the last value, 5, did not beat 7. Deaths run 7, 3, 5,
            // so their lowest is 3.
            foreach (var kills in new[] { 3f, 7f, 5f })
            {
                var m = new PlayerMatchStats(); m["kills"] = kills; m["deaths"] = 10 - kills;
                bests.MergeFrom(m);
            }
            var k = bests["kills"];
            Assert.Equal((7f, 3f, 5f, 5f, 3), (k.Highest, k.Lowest, k.Last, k.Average, k.Count));
            Assert.False(k.IsNewHighest);
            Assert.Equal(3f, bests["deaths"].Lowest);
            // A key that was never merged gives an entry with a count of 0 rather than failing.
            Assert.Equal(0, bests["missing"].Count);
        }

        /// <summary>
        /// Builds an inactive player for the given actor number and team with one life. It adds the
        /// player to both global player lists, which Match clears before it builds the new ones.
        /// </summary>
        internal static PlayerCharacter Pc(int actor, byte team)
        {
            var go = new GameObject("pc" + actor); go.SetActive(false);
            var pc = go.AddComponent<PlayerCharacter>();
            pc.photonView = go.AddComponent<PhotonView>(); pc.photonView.OwnerActorNr = actor;
            pc.tr = go.transform; pc.team = team; pc.livesLeft = 1;
            PlayerOrAi.all.Add(pc); PlayerCharacter.allPlayers.Add(pc);
            return pc;
        }

        // A match scene in the given mode: one player per team entry (the first is this client, the master), team
        // markers, the trophy data, the results window and a fresh ScoreManager in the destruction state.
        internal static (ScoreManager sm, PlayerCharacter[] pcs, Photon.Realtime.Player[] ps, PostgameMultiplayer post) Match(GameMode mode, params byte[] teams)
        {
            NetworkManager.startMode = StartMode.joinLevel;
            ScoreManager.gameMode = mode;
            // The static points carry over from earlier tests, so they are zeroed here.
            ScoreManager.teamPoints = default; ScoreManager.pointsScored = 0;
            PlayerOrAi.all.Clear(); PlayerCharacter.allPlayers.Clear();
            PhotonNetwork.ConnectUsingSettings(); EngineHost.Step();
            PhotonNetwork.JoinOrCreateRoom("m7", null, null); EngineHost.Step(); // a match room: prefix and instance number
            // The first team entry is the local player, and each later entry adds a server player
            // named p0, p1 and so on. For example, teams 0, 1, 0 give LocalPlayer, p0 and p1.
            var ps = new[] { PhotonNetwork.LocalPlayer }.Concat(teams.Skip(1).Select((_, i) => PhotonServer.AddPlayer("p" + i))).ToArray(); EngineHost.Step();
            Team.markerVoxels = new[] { new GameObject("m0", typeof(BoxCollider)), new GameObject("m1", typeof(BoxCollider)) }.Select(g => { g.SetActive(false); return g.AddComponent<TeamMarkerVoxel>(); }).ToArray();
            Team.teamMarkersDirty = true; Team.GetMarkers();
            G1_Tests.TeamColors();
            // Player i gets the actor number of ps[i], so RPCs sent as ps[i] reach that player's
            // view.
            var pcs = teams.Select((t, i) => Pc(ps[i].ActorNumber, t)).ToArray();
            PlayerCharacter.localInstance = pcs[0];
            LoginManager.player = new ServerPlayer { name = "Ada", meta = new ServerPlayer.Meta() };
            var gsm = Add<GameStateManager>(); gsm.enabled = false;
            gsm.floatingTextPrefab = EngineHost.CreatePrefab("ft", typeof(TMPro.TextMeshPro), typeof(FloatingText));
            var trophies = ScriptableObject.CreateInstance<TrophyDataCollection>(); // each trophy and the modes it is given in
            Set(trophies, "collection", System.Enum.GetValues<TrophyType>().Select(type =>
            {
                var d = ScriptableObject.CreateInstance<TrophyData>(); Set(d, "type", type);
                // Only MostKills is limited to one mode, capture the flag. A death match result
                // therefore never lists it.
                Set(d, "gameModesAllowed", type == TrophyType.MostKills ? new System.Collections.Generic.List<GameMode> { GameMode.capture_the_flag } : null);
                return d;
            }).ToArray());
            // The object stays inactive until the trophy collection is set, so the manager sees
            // that collection when it becomes active.
            var data = new GameObject("data"); data.SetActive(false);
            Set(data.AddComponent<DataCollectionManager>(), "trophyDataCollection", trophies);
            data.SetActive(true);
            G1_Tests.Place<StatisticsManager>(); G1_Tests.Place<SaveLoadManager>(); Add<u.Server>();
            var bar = new GameObject("Healthbar"); bar.SetActive(false); // the name plate over others, with its meter
            G1_Tests.Path(bar.transform, "Contents/MeterElement/Background", typeof(MeshRenderer));
            var barPrefab = G1_Tests.Fill(bar.AddComponent<HealthbarBillboard>()); EngineHost.MakePrefab(bar); bar.SetActive(true);
            G1_Tests.Place<UIManager>(ui => Set(ui, "healthbarPrefab", barPrefab));
            CameraManager.camera = new GameObject("camera").AddComponent<Camera>();
            var games = new GameObject("MiniGames", typeof(PhotonView)); games.SetActive(false); // off until a match starts
            foreach (var t in new[] { typeof(MiniGame.Tag), typeof(MiniGame.Infection) }) ((MonoBehaviour)games.AddComponent(t)).enabled = false;
            games.SetActive(true);
            // The level reference uses the same name as the room joined above.
            SaveLoadManager.active = new LevelRef("Arena", 7, "m7");
            var post = G1_Tests.Window<PostgameMultiplayer>(2);
            // The instance is cleared so the manager left by an earlier test is not the one in
            // use.
            SingleMonoBehaviour<ScoreManager>.instance = null;
            var sm = Add<ScoreManager>();
            sm.daldatecBallScoreEffects = new GameObject("fx");
            GameStateManager.gameState = GameState.destruction;
            return (sm, pcs, ps, post);
        }

        [Fact]
        public void G2_LastTeamStandingWinsTheMatchWithTrophies()
        {
            var (sm, pcs, ps, post) = Match(GameMode.death_match, 0, 1);
            var (me, foe) = (pcs[0], pcs[1]);
            sm.DestructionStarted();
            me.stats.shotsFired = 4;
            ScoreManager.RegisterKill(1);

            // Each team still has a player with lives left, so the match goes on.
            ScoreManager.CheckVictoryConditions(); // both teams still alive
            Assert.False(ScoreManager.hasGameEnded);
            // With the foe's last life gone, only team 0 is left, and this client, on team 0,
            // wins.
            foe.livesLeft = 0;
            ScoreManager.CheckVictoryConditions();
            Assert.True(ScoreManager.hasGameEnded && StatisticsManager.wonLastMatch);
            EngineHost.RunFor(1.5f);
            // The trophies wait for the other player's match stats, so 1.5 s alone does not
            // produce them.
            Assert.Null(sm.trophyResults); // waiting for the other player's stats
            PhotonServer.SendRpc(ps[1], foe.photonView, "RpcSyncPlayerGameStats", JsonUtility.ToJson(new PlayerMatchStats { shotsFired = 9 }));
            EngineHost.Step(2);
            var t = sm.trophyResults;
            // The foe's 9 shots beat this player's 4.
            Assert.Equal((foe.playerId, 9), (t.mostShotsFired.winner, t.mostShotsFired.value));
            Assert.Equal(new[] { me.playerId, foe.playerId }, t.playerScores.Select(x => x.photonPlayerId));
            // The win was counted once on the logged-in player that Match set up.
            Assert.Equal(1, LoginManager.player.matches);
            Assert.True(post.IsOpen); // the results, with this mode's trophies
            var won = Get<SummaryPlayerSession>(post, "_playerSession").trophies;
            Assert.Contains(won, x => x.type == TrophyType.MostShotsFired && x.playerId == foe.playerId);
            Assert.DoesNotContain(won, x => x.type == TrophyType.MostKills);
            var bests = SettingsManager.persistentStats; // this match folded into the saved personal stats
            Assert.Equal((4, 4f / 3, 0f), (bests.shotsFiredBest, bests.shotsFiredAverage, bests.KillCountAverage));
            ScoreManager.hasGameEnded = false;
        }
    }
}
