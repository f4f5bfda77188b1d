/*
 * Plays the playground mini games through whole matches in one engine-hosted room. Match resets
 * the score and network statics, joins a room, adds Photon players and builds an inactive
 * PlayerCharacter for each, 4 units apart on x, then creates a fresh ScoreManager. Host puts every
 * mini-game component on one object. The tag, infection, roulette, rampage and keep-away phases
 * run one after another on the same host and players, separated by DestructionModeEnded calls, so
 * a height recorded in one phase is still checked in the next. The bowling test adds a
 * GameStateManager, a camera, pins and balls, and plays ten frames.
 */
using System.Linq;
using MiniGame;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace Tests.Gameplay
{
    /// <summary>
    /// Every test here changes static game state, so the resets in Dispose keep one test's match
    /// from carrying into the next.
    /// </summary>
    public class G4_Tests : EngineTest
    {
        public override void Dispose() // what Match() set, back to the game's start values
        {
            ScoreManager.gameMode = GameMode.destruction; ScoreManager.teamPoints = default; NetworkManager.startMode = StartMode.overmap; GameStateManager.gameState = GameState.earlyMenus;
            // Tag.itChanged is a static hook, so a handler set inside a test would otherwise
            // outlive it.
            PlayerCharacter.localInstance = null; PlayerOrAi.all.Clear(); PlayerCharacter.allPlayers.Clear(); Tag.itChanged = null;
            base.Dispose();
        }

        /// <summary>
        /// Builds a player that only carries data. The object stays inactive, so Unity never runs
        /// Awake or Start on its components. The PhotonView's owner ties it to the actor number,
        /// and the PlayerOrAi.all and PlayerCharacter.allPlayers lists are where the mini games
        /// find it.
        /// </summary>
        static PlayerCharacter Pc(int actor, Vector3 pos)
        {
            var go = new GameObject("pc" + actor); go.SetActive(false);
            var pc = go.AddComponent<PlayerCharacter>(); pc.playerAvatar = go.AddComponent<PlayerAvatar>();
            pc.photonView = go.AddComponent<PhotonView>();
            pc.photonView.OwnerActorNr = actor;
            go.transform.position = pos; pc.tr = go.transform; pc.hp = 10;
            PlayerOrAi.all.Add(pc); PlayerCharacter.allPlayers.Add(pc);
            return pc;
        }

        /// <summary>
        /// Order matters here. The room must be joined and the extra players announced, with one
        /// Step each, before their ActorNumbers are read. With others = 2 there are three
        /// characters, at x 0, 4 and 8, and pcs[0] is local.
        /// </summary>
        static (ScoreManager, PlayerCharacter[]) Match(GameMode mode, int others)
        {
            NetworkManager.startMode = StartMode.playground;
            ScoreManager.gameMode = mode;
            ScoreManager.hasGameEnded = false;
            ScoreManager.teamPoints = default;
            PlayerOrAi.all.Clear(); PlayerCharacter.allPlayers.Clear(); LoginManager.player = null;
            PhotonNetwork.ConnectUsingSettings(); EngineHost.Step();
            PhotonNetwork.JoinOrCreateRoom("y17", null, null); EngineHost.Step();
            // The local player comes first, so pcs[0] is always the local client's character; the
            // rest join through PhotonServer as p1, p2 and so on.
            var ps = new[] { PhotonNetwork.LocalPlayer }.Concat(Enumerable.Range(1, others).Select(i => PhotonServer.AddPlayer("p" + i))).ToArray();
            EngineHost.Step();
            var pcs = ps.Select((p, i) => Pc(p.ActorNumber, new Vector3(i * 4, 1, 0))).ToArray();
            PlayerCharacter.localInstance = pcs[0];
            // The singleton is cleared so that the ScoreManager added next is the instance the
            // mini games use, not one left from an earlier test.
            SingleMonoBehaviour<ScoreManager>.instance = null;
            var sm = Add<ScoreManager>();
            // The minimap is built inactive with its controller disabled, then activated, so the
            // component exists and wakes but is never enabled.
            var map = new GameObject("Minimap", typeof(RectTransform)); map.SetActive(false);
            map.AddComponent<MinimapController>().enabled = false; // the HUD's map, hidden
            map.SetActive(true);
            GameStateManager.gameState = GameState.destruction;
            return (sm, pcs);
        }

        /// <summary>
        /// Registers fresh metadata for one voxel type. The slot is nulled first, so a definition
        /// from an earlier test is replaced rather than kept. Rampage leaves indestructible blocks
        /// out of its count.
        /// </summary>
        static void Meta(VoxelType t, bool indestructible)
        {
            VoxelMetadata.all[(int)t] = null;
            var m = ScriptableObject.CreateInstance<VoxelMetadata>(); m.voxelType = t; m.isIndestructible = indestructible; m.durability = 10; m.RegisterSelf();
        }

        /// <summary>
        /// All five mini games share one object and one PhotonView. They are added while the object
        /// is inactive, so their Awake calls run together on SetActive(true), after every component
        /// exists. They stay disabled until a match's mode selects one.
        /// </summary>
        static GameObject Host()
        {
            var host = new GameObject("MiniGames"); host.SetActive(false);
            host.AddComponent<PhotonView>();
            foreach (var t in new[] { typeof(Tag), typeof(Infection), typeof(KeepAway), typeof(Rampage), typeof(HighestPointReached) })
                ((MonoBehaviour)host.AddComponent(t)).enabled = false; // as the scene holds them, off until a match starts
            host.SetActive(true);
            return host;
        }

        [Fact]
        public void G4_PlaygroundMiniGamesPickItInfectAndEnd()
        {
            // Tag with two extra players: three characters in all.
            var (sm, pcs) = Match(GameMode.tag, 2);
            var host = Host();
            Assert.Equal(5, MiniGame.MiniGame.all.Length);
            // DestructionStarted turns on only the mini game that matches ScoreManager.gameMode.
            sm.DestructionStarted();
            Assert.True(Tag.isActive);
            Assert.False(Infection.isActive || KeepAway.isActive || Rampage.isActive);
            PlayerOrAi from = null, to = null;
            // Records the latest change of who is it. from stays null on the first pick because
            // nobody was it before.
            Tag.itChanged = (a, b) => (from, to) = (a, b);
            // Two frames give the host time to choose the first player who is it.
            EngineHost.Step(2);
            var it = Tag.instance.it;
            Assert.Contains(it, pcs);
            Assert.Same(it, to); Assert.Null(from);
            var next = pcs.First(p => p != it);
            // SetIt moves "it" to another player and adds one to that player's TagCount stat.
            Tag.instance.SetIt(next);
            Assert.True(Tag.IsIt(next));
            Assert.Equal(1f, next.stats["TagCount"]);
            Tag.itChanged = null;
            Tag.instance.photonView.RPC("RPCTagItSet", RpcTarget.All, 99); // an unknown player: nobody is it, the host picks again
            Assert.Null(Tag.instance.it);
            // One frame is enough for the host to see that nobody is it and pick again from pcs.
            EngineHost.Step();
            Assert.Contains(Tag.instance.it, pcs);

            // infection: nobody infected for 15 s, then the host picks one; infecting all ends the match
            sm.DestructionModeEnded();
            // Tag is switched off before the mode changes to infection.
            Assert.False(Tag.isActive);
            ScoreManager.gameMode = GameMode.infection;
            sm.DestructionStarted();
            Assert.True(Infection.isActive);
            // Nobody is infected 19 s in, but someone is by 21 s, so the host's pick lands between
            // those marks.
            EngineHost.RunFor(19f);
            Assert.False(Infection.HasInfected());
            EngineHost.RunFor(2f);
            Assert.True(Infection.HasInfected());
            var first = Infection.infected[0];
            // The first infected player is moved to team 3.
            Assert.Equal(3, first.team);
            // Infecting the other two makes all three infected, which ends the match. After these
            // two infections, first's TagCount is expected to read 2.
            foreach (var p in pcs.Where(p => p != first)) Infection.SetInfected(first, p);
            Assert.Equal(3, Infection.infected.Count);
            Assert.Equal(2f, first.stats["TagCount"]);
            Assert.True(ScoreManager.hasGameEnded);
            // pcs[1] was built at y = 1 and has not moved, so its recorded height is 1.
            Assert.Equal(1f, Get<PlayersVar<float>>(HighestPointReached.instance, "height").Get(pcs[1]).v); // the heights climbed, kept through the match

            // the roulette: entering the match, the game state spins a portrait per player; after 6 s the host's pick is infected
            sm.DestructionModeEnded();
            // Teams go back to 0, so nobody carries the infected team into the next infection
            // match.
            foreach (var p in pcs) p.team = 0;
            sm.DestructionStarted();
            // pcs[1] is raised to y = 9 for two frames, then dropped back to 1. The tracker keeps
            // the 9, which is checked at the end of this phase.
            pcs[1].tr.position = new Vector3(4, 9, 0); EngineHost.Step(2); pcs[1].tr.position = new Vector3(4, 1, 0); // a jump
            // The picker singleton is cleared so the one built next takes its place.
            SingleMonoBehaviour<RoulettePicker>.instance = null;
            // Four portrait slots for three players, so one slot has no player.
            var items = Enumerable.Range(0, 4).Select(i => Tests.Meta.M5_Tests.Ui<RoulettePortraitItem>()).ToArray();
            var picker = Tests.Meta.M5_Tests.Ui<RoulettePicker>(r => Set(r, "portraitList", items));
            picker.SetPortraitList(); picker.StartRoulette(); // as GameStateManager does when an infection match starts with nobody infected
            // One item is filled per player, in order, and the unused fourth is hidden.
            Assert.Equal(new[] { true, true, true, false }, items.Select(i => i.gameObject.activeSelf));
            // A portrait counts as lit when its highlight CanvasGroup has any alpha.
            float Lit(RoulettePortraitItem i) => Get<CanvasGroup>(i, "portraitHighlight").alpha;
            // At 3 s the roulette is still spinning: nobody is infected, the portraits are fully
            // shown, and exactly one of the three is lit.
            EngineHost.RunFor(3f);
            Assert.False(Infection.HasInfected());
            Assert.Equal(1f, Get<CanvasGroup>(picker, "portraitGroup").alpha);
            Assert.Single(items.Take(3), i => Lit(i) > 0); // one lit at a time, spinning
            // By 6.5 s the pick is made; Single fails unless exactly one player is infected.
            EngineHost.RunFor(3.5f);
            var chosen = Infection.infected.Single();
            var item = items.Single(i => i.GetPlayer() == chosen);
            Assert.Equal(Color.red, Get<UnityEngine.UI.Image>(item, "portraitBorder").color);
            EngineHost.RunFor(3f); // the pick flickers, then the portraits fade
            // Another 3 s takes the portrait group's alpha to 0.
            Assert.Equal(0f, Get<CanvasGroup>(picker, "portraitGroup").alpha);
            Assert.Equal(9f, Get<PlayersVar<float>>(HighestPointReached.instance, "height").Get(pcs[1]).v);

            // rampage: blocks destroyed score for the hitter's team; the last block ends the match
            sm.DestructionModeEnded();
            ScoreManager.gameMode = GameMode.rampage;
            // Three red blocks and one blue. Only the blue one is marked indestructible, so the
            // red ones are what Rampage counts.
            var blocks = new[] { VoxelType.blockRed, VoxelType.blockRed, VoxelType.blockRed, VoxelType.blockBlue }.Select((t, i) =>
            {
                Meta(t, t == VoxelType.blockBlue);
                var vd = new GameObject("v" + i).AddComponent<VoxelData>(); vd.voxelType = t; return vd;
            }).ToArray();
            // The level's block list, which Rampage reads when the match starts.
            u.VoxelLevel.voxels = blocks;
            blocks[0].gameObject.SetActive(false); // already gone when the match starts
            // pcs[0] is on team 0 and the other two on team 1, so each team has a player who
            // breaks a block below.
            pcs[0].team = 0; pcs[1].team = 1; pcs[2].team = 1;
            sm.DestructionStarted();
            // Three destroyable red blocks; the inactive one already counts as destroyed, so two
            // more hits finish the count.
            Assert.Equal((3, 1), (Rampage.totalDestroyableBlocks, Rampage.blocksDestroyed));
            Rampage.BlockDestroyed(pcs[0]);
            Assert.False(ScoreManager.hasGameEnded);
            Rampage.BlockDestroyed(pcs[1]); // a remote player's block scores on its own client
            Assert.True(ScoreManager.hasGameEnded);
            // Team 0 scored for the local player's block. The remote player's block added nothing
            // to team 1 on this client, yet both players' block stats count it.
            Assert.Equal((1, 0), (ScoreManager.teamPoints[0], ScoreManager.teamPoints[1]));
            Assert.Equal((1, 1), (pcs[0].stats.blocksDestroyed, pcs[1].stats.blocksDestroyed));

            // keep away: the host drops the ball in three seconds, and only one
            sm.DestructionModeEnded();
            ScoreManager.gameMode = GameMode.keepAway;
            // The ball prefab goes into Photon's default pool under the name the mini game
            // instantiates, with the components it uses.
            PhotonNetwork.DefaultPool.ResourceCache["KeepAwayBall"] = EngineHost.CreatePrefab("KeepAwayBall", typeof(PhotonView), typeof(Rigidbody), typeof(FlagHandler));
            sm.DestructionStarted();
            // Nothing at 2.5 s and a ball by 5.5 s, so the drop happens between the two.
            EngineHost.RunFor(2.5f);
            Assert.Null(FlagHandler.instance);
            EngineHost.RunFor(3f);
            var ball = FlagHandler.instance;
            Assert.NotNull(ball);
            var at = ball.transform.position; // above the players (then falling)
            // The players stand at x 0, 4 and 8 on z = 0; the box x −4..12, z −4..4 is that spread
            // widened by 4 on each side.
            Assert.True(at.x >= -4 && at.x <= 12 && at.z >= -4 && at.z <= 4);
            // Even 5.5 s in, only one FlagHandler exists, so the drop has not been repeated.
            Assert.Single(Object.FindObjectsOfType<FlagHandler>());
        }

        [Fact]
        public void G4_BowlingCallsStrikesAndSparesOverTenFrames()
        {
            var (sm, pcs) = Match(GameMode.bowling, 1);
            NetworkManager.startMode = StartMode.joinLevel;
            pcs[1].team = 1;
            // Team 1 starts 2 points up, so a leading team exists when the tenth frame ends.
            ScoreManager.AddTeamPoints(1, 2);
            // The manager is disabled so its own updates don't move the game. Its floating-text
            // prefab carries the TextMeshPro that Said reads the calls from.
            var gsm = Add<GameStateManager>(); gsm.enabled = false; GameStateManager.gameState = GameState.destruction;
            gsm.floatingTextPrefab = EngineHost.CreatePrefab("ft", typeof(TMPro.TextMeshPro), typeof(FloatingText));
            CameraManager.camera = new GameObject("cam").AddComponent<Camera>();
            Meta(VoxelType.bowlingPin, false);
            // Builds a pin or ball, marked by its tag, on the floor at (x, 0, z). The body is
            // kinematic, so physics leaves it where the test puts it.
            VoxelData Item(string tag, float x, float z)
            {
                var vd = new GameObject(tag).AddComponent<VoxelData>(); vd.voxelType = VoxelType.bowlingPin;
                vd.gameObject.tag = tag; vd.transform.position = new Vector3(x, 0, z);
                vd.rb = vd.gameObject.AddComponent<Rigidbody>(); vd.rb.isKinematic = true; // placed blocks, held still here
                return vd;
            }
            // Two pins 20 units down the lane at x 0 and 1, and two balls at the start.
            var pins = new[] { Item("BowlingPin", 0, 20), Item("BowlingPin", 1, 20) };
            var balls = new[] { Item("BowlingBall", 0, 0), Item("BowlingBall", 1, 0) };
            // SaveLoadManager is handed the BowlingManager prefab, which the match start spawns as
            // the lane.
            Set(Add<SaveLoadManager>(), "bowlingManager", EngineHost.CreatePrefab("Bowling", typeof(BowlingManager)));
            sm.DestructionStarted(); // one lane is set up
            EngineHost.RunFor(1f);
            // The lane sits at the pins' midpoint: x = (0 + 1) / 2 = 0.5, z = 20.
            Assert.Equal(new Vector3(0.5f, 0, 20), Object.FindObjectOfType<BowlingManager>().transform.position);
            // Joins every shown text with commas, so a lone call reads exactly Strike! or Spare!.
            string Said() => string.Join(",", Object.FindObjectsOfType<TMPro.TextMeshPro>().Select(t => t.text));
            for (int frame = 0; frame < 10; frame++)
            {
                // Each frame both pins are tipped 90° so they read as down. In frame 0 only the
                // first ball has moved up the lane, a strike; in frame 1 both have, a spare.
                foreach (var p in pins) p.transform.rotation = Quaternion.Euler(90, 0, 0);
                balls[0].transform.position = new Vector3(0, 0, 18);
                if (frame == 1) balls[1].transform.position = new Vector3(1, 0, 18);
                // 1.3 s lets the call appear; the remaining 3.7 s of the frame lets the lane
                // reset.
                EngineHost.RunFor(1.3f);
                if (frame < 2) Assert.Equal(frame == 0 ? "Strike!" : "Spare!", Said()); // one ball or both used
                EngineHost.RunFor(3.7f); // all pins seen down three times: the lane resets
                // After the reset the pins stand upright again, with transform.up close to +y, and
                // the first ball is back at the origin.
                Assert.True(pins.All(p => p.transform.up.y > 0.99f) && balls[0].transform.position == Vector3.zero);
                Assert.Equal(frame == 9, ScoreManager.hasGameEnded); // after ten frames the leading team wins
            }
        }
    }
}
