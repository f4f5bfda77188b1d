using Photon.Pun;
using UnityEngine;
using Xunit;

namespace Tests.Gameplay
{
    public class G2_Tests : EngineTest
    {
        [Fact]
        public void G2_KillsScoreTeamPointsPerMode()
        {
            NetworkManager.startMode = StartMode.overmap;
            ScoreManager.hasGameEnded = false;
            ScoreManager.teamPoints = default;
            ScoreManager.RegisterKill(1); // outside a room nothing is written
            Assert.Equal(0, ScoreManager.teamPoints.data);
            G3_Tests.JoinRoomWith(1);
            Team.markerVoxels = new[] { new GameObject("m0").AddComponent<TeamMarkerVoxel>(), new GameObject("m1").AddComponent<TeamMarkerVoxel>() };
            Team.teamMarkersDirty = true; Team.GetMarkers();

            ScoreManager.gameMode = GameMode.death_match;
            ScoreManager.RegisterKill(1); // the killed player's opponent scores
            ScoreManager.RegisterKill(ScoreManager.winningTeamNone);
            Assert.Equal((1, 0, 1), (ScoreManager.teamPoints[0], ScoreManager.teamPoints[1], Team.GetScore(0) + Team.GetScore(1)));
            Assert.True(Team.isWinning(0));
            ScoreManager.gameMode = GameMode.king_of_the_hill; // kills score nothing here
            ScoreManager.RegisterKill(1);
            Assert.Equal(1, ScoreManager.teamPoints[0]);
            ScoreManager.gameMode = GameMode.tag; // free-for-all, but kills score only in deathmatch or rampage
            ScoreManager.RegisterKill(0);
            ScoreManager.gameMode = GameMode.rampage;
            ScoreManager.RegisterKill(0);
            Assert.Equal((1, 1), (ScoreManager.teamPoints[0], ScoreManager.teamPoints[1]));
            EngineHost.Step();
            Assert.Equal(ScoreManager.teamPoints.data, PhotonProps.GetScores(PhotonNetwork.CurrentRoom).data); // shared with the room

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

            var bests = new PlayerGameStats();
            foreach (var kills in new[] { 3f, 7f, 5f })
            {
                var m = new PlayerMatchStats(); m["kills"] = kills; m["deaths"] = 10 - kills;
                bests.MergeFrom(m);
            }
            var k = bests["kills"];
            Assert.Equal((7f, 3f, 5f, 5f, 3), (k.Highest, k.Lowest, k.Last, k.Average, k.Count));
            Assert.False(k.IsNewHighest);
            Assert.Equal(3f, bests["deaths"].Lowest);
            Assert.Equal(0, bests["missing"].Count);
        }
    }
}
