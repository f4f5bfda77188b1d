/*
 * Runs matches built by another test class's Match helper. One test checks that a dungeon ends
 * once both tagged spawners are destroyed and the last baddie kill is reported. The other two
 * check that a new host carries the match on after the current master client leaves. Those host
 * tests make the other player master, then remove that player from the simulated server so this
 * client becomes master. They then check that king-of-the-hill points and AI-wave endings continue
 * here. Dispose clears the camera, game mode, path graph flag and the Creep0 prefab these tests
 * register.
 */
using System.Linq;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace Tests.Gameplay
{
    // Dungeon spawners and a match carried on by the next host.
    public class G2_HostAndBaseTests : EngineTest
    {
        public override void Dispose()
        {
            CameraManager.camera = null; ScoreManager.gameMode = GameMode.destruction; PathUpdateManager.graphsReady = false;
            PhotonNetwork.DefaultPool.ResourceCache.Remove("Creep0");
            base.Dispose();
        }

        [Fact]
        public void G2_DungeonIsWonOnceEverySpawnerIsDestroyed()
        {
            var (sm, pcs, _, _) = G2_Tests.Match(GameMode.dungeon, 0);
            new GameObject("cm", typeof(PhotonView), typeof(ConstructionManager));
            G8_Tests.Meta(VoxelType.spawn, false, u.VoxelDynamics.kinematic);
            u.VoxelLevel.voxels = new VoxelData[1];
            // Spawners are placed at x 5 and x 10 with ids 1 and 2, each tagged BaddieSpawner.
            var spawners = new[] { 1, 2 }.Select(i => { var s = G8_SpecialBlockTests.Placed<SpawnVoxel>(VoxelType.spawn, new Vector3(5 * i, 0, 0), i); s.gameObject.tag = "BaddieSpawner"; return s; }).ToArray();
            sm.DestructionStarted(); EngineHost.Step();
            // 1e6 damage is far beyond any durability, so each hit destroys its spawner outright.
            spawners[0].TakeDamage(1e6f, WeaponFamily.bazooka, default);
            ScoreManager.AIDestroyed(pcs[0].playerId, -101, WeaponFamily.melee); // a baddie down, one spawner left
            Assert.False(ScoreManager.hasGameEnded);
            spawners[1].TakeDamage(1e6f, WeaponFamily.bazooka, default);
            ScoreManager.AIDestroyed(pcs[0].playerId, -102, WeaponFamily.melee);
            // After the second spawner and the second kill, both spawner objects are inactive, the
            // match has ended, and it counts as won.
            Assert.Equal((false, false, true, true), (spawners[0].gameObject.activeSelf, spawners[1].gameObject.activeSelf, ScoreManager.hasGameEnded, StatisticsManager.wonLastMatch));
        }

        [Fact]
        public void G2_TheNextHostCarriesOnTheHill()
        {
            var (sm, pcs, ps, _) = G2_Tests.Match(GameMode.king_of_the_hill, 0, 1);
            var cam = new GameObject("cam"); cam.SetActive(false); SingleMonoBehaviour<CameraManager>.instance = cam.AddComponent<CameraManager>();
            var nm = Add<NetworkManager>(); nm.enabled = false; // in the room already
            new GameObject("hill") { tag = "KingOfTheHillMarker" }.transform.position = new Vector3(10, 0, 0);
            // This player stands about 1.4 units from the hill at (10, 0, 0); the other stands 30
            // units away.
            pcs[0].tr.position = new Vector3(11, 1, 1); pcs[1].tr.position = new Vector3(40, 1, 0);
            PhotonNetwork.SetMasterClient(ps[1]); EngineHost.Step(); // the other player hosts the match
            sm.DestructionStarted();
            // Nine seconds pass with this player on the hill and no point for team 0, because this
            // client is not the host.
            EngineHost.RunFor(9f);
            Assert.Equal(0, ScoreManager.teamPoints[0]); // the hill is the host's to score
            PhotonServer.RemovePlayer(ps[1]); // the host drops: this client takes over
            EngineHost.Step(2);
            Assert.True(PhotonNetwork.IsMasterClient);
            // Eight seconds as the new host bring team 0 exactly one point.
            EngineHost.RunFor(8f);
            Assert.Equal(1, ScoreManager.teamPoints[0]);
            Assert.Equal(1, PhotonProps.GetScores(PhotonNetwork.CurrentRoom)[0]); // shared with the room as the host
        }

        [Fact]
        public void G2_TheNextHostEndsAiWavesTheOldHostLeft()
        {
            var (sm, pcs, ps, _) = G2_Tests.Match(GameMode.ai_death_match, 0, 0);
            var nm = Add<NetworkManager>(); nm.enabled = false;
            var prefab = EngineHost.CreatePrefab("Creep0", typeof(PhotonView), typeof(Rigidbody), typeof(CapsuleCollider), typeof(Pathfinding.Seeker), typeof(BotAI), typeof(Animator), typeof(AiWander));
            foreach (var n in new[] { "mesh", "InvulnBuffFX" }) new GameObject(n, typeof(SkinnedMeshRenderer)).transform.SetParent(prefab.transform, false);
            PhotonNetwork.DefaultPool.ResourceCache["Creep0"] = prefab;
            PhotonNetwork.SetMasterClient(ps[1]); EngineHost.Step();
            sm.DestructionStarted(); // the other player hosts the waves: one of its baddies is out, and it scored a kill
            // The instantiation data array is passed through unchanged to the baddie on the other
            // player's client.
            PhotonServer.InstantiateFor(ps[1], "Creep0", new Vector3(5, 0, 0), Quaternion.identity, new object[] { (byte)1, (byte)0, (byte)0, -100, float.MaxValue, 1f, 1f, -105 });
            PhotonProps.SetScores(PhotonNetwork.CurrentRoom, new u.Scores { [0] = 1 }); EngineHost.Step();
            Assert.Single(AiWander.allAis);
            EngineHost.RunFor(3f);
            Assert.False(ScoreManager.hasGameEnded);
            PhotonServer.RemovePlayer(ps[1]); // the host drops with its baddies: this client checks the waves are over
            EngineHost.Step(2);
            Assert.Empty(AiWander.allAis);
            Assert.False(ScoreManager.hasGameEnded);
            // The match does not end on the takeover step itself; it is expected to end within
            // RunUntil's 400 limit.
            Assert.True(EngineHost.RunUntil(() => ScoreManager.hasGameEnded, 400));
            Assert.True(StatisticsManager.wonLastMatch);
        }
    }
}
