/*
 * Drives the team logic through a fake Photon room and checks what Team decides: party grouping,
 * skill balancing, late joiners, lobby re-placement, friendly fire and target choice. The tests
 * change process-wide statics (start mode, game mode, marker voxels, player lists), so each sets
 * the ones it needs first, and the targeting test clears the player lists when it ends. The
 * assignment checks call EngineHost.Step around every Photon change and every team choice, so
 * property updates land before they are read.
 */
using System.Linq;
using Photon.Pun;
using UnityEngine;
using Xunit;
using PhotonPlayer = Photon.Realtime.Player;

namespace Tests.Gameplay
{
    public class G3_Tests : EngineTest
    {
        /// <summary>
        /// Connects, joins or creates the room and adds the requested number of server-side
        /// players, stepping after each call so the callbacks run. The local player is always
        /// element 0, followed by p1..pN in order.
        /// </summary>
        internal static PhotonPlayer[] JoinRoomWith(int others)
        {
            PhotonNetwork.ConnectUsingSettings();
            EngineHost.Step();
            PhotonNetwork.JoinOrCreateRoom("g-match", null, null);
            EngineHost.Step();
            var ps = new[] { PhotonNetwork.LocalPlayer }.Concat(Enumerable.Range(1, others).Select(i => PhotonServer.AddPlayer("p" + i))).ToArray();
            EngineHost.Step();
            return ps;
        }

        /// <summary>
        /// Replaces the marker voxels with n fresh ones and flags them dirty before calling
        /// GetMarkers. The later assertions expect Team.Count and isFreeForAll to follow n.
        /// </summary>
        static void Markers(int n)
        {
            Team.markerVoxels = Enumerable.Range(0, n).Select(i => new GameObject("marker").AddComponent<TeamMarkerVoxel>()).ToArray();
            Team.teamMarkersDirty = true;
            Team.GetMarkers();
        }

        [Fact]
        public void G3_TeamsKeepPartiesTogetherAndBalanceSkill()
        {
            NetworkManager.startMode = StartMode.overmap;
            ScoreManager.gameMode = GameMode.death_match;
            var p = JoinRoomWith(3);
            // UGIDs run 1 to 4. Only the first two players share party 5, and the assertion
            // expects them to land together on team 0.
            for (int i = 0; i < 4; i++) { p[i].SetUGID(i + 1); p[i].SetPartyId(i < 2 ? 5L : 0L); }
            EngineHost.Step();
            Team.ChooseTeamForAllPlayers();
            EngineHost.Step();
            Assert.Equal(new byte[] { 0, 0, 1, 1 }, p.Select(x => x.GetTeam(9)).ToArray()); // the party of two first

            // without parties, skill balances two against two
            float[] skill = { 0.9f, 0.5f, 0.4f, 0.1f };
            for (int i = 0; i < 4; i++) { p[i].SetPartyId(0L); p[i].SetSkill(skill[i]); }
            EngineHost.Step();
            Team.ChooseTeamForAllPlayers();
            EngineHost.Step();
            // Only the pairing is checked, not which team number each pair gets. The expected
            // split is 1.0 against 0.9 total skill.
            var t = p.Select(x => x.GetTeam(9)).ToArray();
            Assert.Equal(2, t.Count(x => x == 0));
            Assert.Equal(t[0], t[3]); // 0.9 + 0.1 against 0.5 + 0.4

            // a late joiner goes to the emptiest of three teams
            Markers(3);
            // With three markers, teams 0 and 1 already hold two players each, so the empty third
            // team (index 2) is the expected choice.
            var late = PhotonServer.AddPlayer("late");
            EngineHost.Step();
            Team.ChooseTeamForPlayer(late);
            EngineHost.Step();
            Assert.Equal(2, late.GetTeam(9));
            Assert.False(Team.isFreeForAll);
            Assert.Equal(3, Team.Count);

            // a joiner in a match lobby with two flags: everyone is placed again, the joiner keeps its side
            Markers(2); NetworkManager.startMode = StartMode.timeTrial; GameStateManager.gameState = GameState.lobby;
            // j joins p[2]'s party 7, while p[0], p[1] and late are put in party 5, so the
            // expected result puts late on team 0 and j on team 1.
            var j = PhotonServer.AddPlayer("j"); late.SetUGID(5); j.SetUGID(6); p[2].SetPartyId(7L); j.SetPartyId(7L);
            foreach (var x in new[] { p[0], p[1], late }) x.SetPartyId(5L);
            // The game state goes back to earlyMenus right after the choice, before the teams are
            // read, so later tests start from the menus.
            EngineHost.Step(); Team.ChooseTeamForPlayer(j); EngineHost.Step(); GameStateManager.gameState = GameState.earlyMenus;
            Assert.Equal(new byte[] { 0, 0, 1, 1, 0, 1 }, p.Append(late).Append(j).Select(x => x.GetTeam(9)).ToArray());
        }

        [Fact]
        public void G3_FriendlyFireAndTargetingFollowTeams()
        {
            NetworkManager.startMode = StartMode.overmap;
            ScoreManager.gameMode = GameMode.death_match;
            PlayerOrAi.all.Clear();
            PlayerCharacter.allPlayers.Clear();
            // The GameObject stays inactive, so PlayerCharacter's Awake never runs. Only the
            // fields set here (owner actor, transform, team, hp) are in play, and the list
            // registration is done by hand.
            PlayerCharacter Pc(byte team, Vector3 pos, int actor)
            {
                var go = new GameObject("pc"); go.SetActive(false);
                var pc = go.AddComponent<PlayerCharacter>();
                pc.photonView = go.AddComponent<PhotonView>();
                pc.photonView.OwnerActorNr = actor;
                go.transform.position = pos; pc.tr = go.transform; pc.team = team; pc.hp = 10;
                PlayerOrAi.all.Add(pc); PlayerCharacter.allPlayers.Add(pc);
                return pc;
            }
            var me = Pc(0, Vector3.zero, 1);
            var mate = Pc(0, new Vector3(0, 0, 5), 2);
            var foe = Pc(1, new Vector3(1, 0, 10), 3);
            var far = Pc(1, new Vector3(0, 0, 40), 4);
            Markers(2);
            // Actor 2 is the teammate and actor 3 the foe. Actor 1 is the player itself, and an
            // actor number with no character (77) counts as friendly, while -5 does not.
            Assert.True(Team.IsPhotonPlayerIdFriendlyFire(me, 2));
            Assert.False(Team.IsPhotonPlayerIdFriendlyFire(me, 3));
            Assert.True(Team.IsPhotonPlayerIdFriendlyFire(me, 1)); // self
            Assert.True(Team.IsPhotonPlayerIdFriendlyFire((byte)0, 77)); // unknown attacker
            Assert.False(Team.IsPhotonPlayerIdFriendlyFire((byte)0, -5));
            // The teammate at z=5 is passed over for the foe at z=10. Once the foe's hp is 0, the
            // far foe at z=40 is chosen, and once that one is invisible there is no target.
            Assert.Same(foe, Targeting.FindBestTarget(Vector3.zero, Vector3.forward, 0, 0.5f, 48, 0.5f, 0, me));
            foe.hp = 0;
            Assert.Same(far, Targeting.FindBestTarget(Vector3.zero, Vector3.forward, 0, 0.5f, 48, 0.5f, 0, me));
            far.isInvisible = true;
            Assert.Null(Targeting.FindBestTarget(Vector3.zero, Vector3.forward, 0, 0.5f, 48, 0.5f, 0, me));

            Markers(1); // one marker: free-for-all, everyone is a target and nothing is friendly
            Assert.True(Team.isFreeForAll);
            Assert.False(Team.IsPhotonPlayerIdFriendlyFire(me, 2));
            // The teammate is now the nearest target on the aim line.
            Assert.Same(mate, Targeting.FindBestTarget(Vector3.zero, Vector3.forward, 0, 0.5f, 48, 0.5f, 0, me));
            PlayerOrAi.all.Clear(); PlayerCharacter.allPlayers.Clear();
        }
    }
}
