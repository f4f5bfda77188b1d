using System.Linq;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace Tests.Gameplay
{
    // How each mode's own loop or trigger reaches its winner: targets, tower defence, king of the hill, AI waves, flags, ball.
    public class G2_ModeWinTests : EngineTest
    {
        public override void Dispose() // the default mode and settings back for later tests
        {
            CameraManager.camera = null; ScoreManager.gameMode = GameMode.destruction; ScoreManager.allowShortQM = false; SettingBlock.settings[(int)SettingBlock.Setting.forceTimeTrial] = 0;
            base.Dispose();
        }
        static bool Ended() => EngineHost.RunUntil(() => ScoreManager.hasGameEnded, 20000);
        static GameObject Prefab(string name, params string[] children) // a networked flag or ball, or a goal
        {
            var go = EngineHost.CreatePrefab(name, name == "Goal" ? new[] { typeof(IdleAnimator) } : new[] { typeof(PhotonView), typeof(Rigidbody), typeof(SphereCollider), typeof(FlagHandler) });
            foreach (var n in children) new GameObject(n).transform.SetParent(go.transform, false);
            if (go.GetComponent<Rigidbody>() is Rigidbody rb) { rb.isKinematic = true; go.GetComponent<SphereCollider>().isTrigger = true; EngineHost.RegisterResource(name, go); }
            return go;
        }

        [Fact]
        public void G2_ShotTargetsWinThenBaseBreachesLoseTheNextMatch()
        {
            var (sm, pcs, _, _) = G2_Tests.Match(GameMode.targets, 0, 0);
            new GameObject("cm", typeof(PhotonView), typeof(ConstructionManager));
            var meta = ScriptableObject.CreateInstance<VoxelMetadata>(); meta.voxelType = VoxelType.target; meta.durability = 100; meta.isIndestructible = false; meta.dynamics = u.VoxelDynamics.mixed;
            VoxelMetadata.all[(int)VoxelType.target] = null; meta.RegisterSelf();
            var targets = new[] { 1, 2 }.Select(i => { var vd = new GameObject("target(Clone)").AddComponent<VoxelData>(); vd.voxelType = VoxelType.target; vd.SetId(i); return vd; }).ToArray();
            u.VoxelLevel.voxels = new[] { null, targets[0], targets[1] }; u.VoxelStruct.level = new u.VoxelStruct[3];
            sm.DestructionStarted();
            EngineHost.Step();
            targets[0].TakeDamage(150, WeaponFamily.bazooka, default);
            Assert.False(ScoreManager.hasGameEnded); // a target still stands
            targets[1].TakeDamage(150, WeaponFamily.bazooka, default);
            Assert.True(ScoreManager.hasGameEnded && StatisticsManager.wonLastMatch); // all shot: everyone won
            Assert.Equal(2, ScoreManager.pointsScored);

            sm.DestructionModeEnded(); // the next match: tower defence
            ScoreManager.gameMode = GameMode.tower_defence;
            sm.DestructionStarted();
            var me = pcs[0];
            Set(me, "animator", me.gameObject.AddComponent<Animator>()); me.hasJetpack = true;
            ScoreManager.AIDestroyed(pcs[1].playerId, -105, WeaponFamily.melee); // a baddie killed: credit to its killer
            Assert.Equal(1, pcs[1].killCount);
            for (int i = 0; i < 4; i++) ScoreManager.AIReachedBase(-1); // breaches count on every base
            Assert.False(ScoreManager.hasGameEnded);
            ScoreManager.AIReachedBase(0); // the fifth on this base: its player is out, and the match lost
            Assert.True(me.livesLeft == 0 && me.isGhost);
            Assert.True(ScoreManager.hasGameEnded && !StatisticsManager.wonLastMatch);
        }

        [Fact]
        public void G2_KingOfTheHillTeamsTakeTurnsUntilThreePoints()
        {
            var (sm, pcs, _, _) = G2_Tests.Match(GameMode.king_of_the_hill, 0, 1);
            var cam = new GameObject("cam"); cam.SetActive(false); SingleMonoBehaviour<CameraManager>.instance = cam.AddComponent<CameraManager>();
            var hill = new GameObject("hill") { tag = "KingOfTheHillMarker" }; hill.transform.position = new Vector3(10, 0, 0);
            pcs[0].tr.position = new Vector3(11, 1, 1); pcs[1].tr.position = new Vector3(40, 1, 0);
            sm.DestructionStarted();
            EngineHost.RunFor(6f);
            Assert.Equal(0, ScoreManager.teamPoints[0]); // 3 s countdown, then 4 s on the hill
            EngineHost.RunFor(2f);
            Assert.Equal(1, ScoreManager.teamPoints[0]);
            pcs[1].tr.position = hill.transform.position; // the scoring team waits 30 s: the other takes the hill
            EngineHost.RunFor(6f);
            Assert.Equal((1, 1), (ScoreManager.teamPoints[0], ScoreManager.teamPoints[1]));
            Assert.True(Ended());
            Assert.Equal((3, 2), (ScoreManager.teamPoints[0], ScoreManager.teamPoints[1]));
            Assert.True(StatisticsManager.wonLastMatch);
        }

        [Fact]
        public void G2_AiWavesEndWhenClearedOrWhenTimeIsUp()
        {
            var (sm, pcs, _, _) = G2_Tests.Match(GameMode.ai_death_match, 0);
            var me = pcs[0]; me.hp = 100;
            var prefab = EngineHost.CreatePrefab("Wander", typeof(PhotonView), typeof(Rigidbody), typeof(CapsuleCollider), typeof(Pathfinding.Seeker), typeof(BotAI), typeof(Animator), typeof(AiWander));
            foreach (var n in new[] { "mesh", "InvulnBuffFX" }) new GameObject(n, typeof(SkinnedMeshRenderer)).transform.SetParent(prefab.transform, false);
            for (int i = 0; i < 3; i++) PhotonNetwork.DefaultPool.ResourceCache["Creep" + i] = prefab;
            int killed = 0;
            void KillWave() // the wave's baddies, once they have spawned, all shot by this player
            {
                Assert.True(EngineHost.RunUntil(() => AiWander.allAis.Count > 0 || ScoreManager.hasGameEnded, 1000));
                EngineHost.Step(2);
                Assert.All(AiWander.allAis, a => Assert.Equal(1, a.team)); // the team without players
                foreach (var a in AiWander.allAis.ToArray())
                {
                    a.photonView.RPC("RPCAIWanderClearInvulnerable", RpcTarget.All);
                    a.photonView.RPC("RPCAITakeDamage", RpcTarget.All, 500f, me.playerId, (int)WeaponFamily.melee, 0f, 0f);
                    killed++;
                }
                EngineHost.Step(2);
            }
            sm.DestructionStarted();
            for (int wave = 0; wave < 3; wave++)
            {
                KillWave();
                Assert.Equal(wave, sm.aiWave);
                Assert.False(ScoreManager.hasGameEnded);
            }
            Assert.True(Ended()); // the third wave cleared: the team that scored wins
            Assert.True(StatisticsManager.wonLastMatch);
            Assert.Equal(killed, me.killCount); // each kill credited to its killer
            Assert.Equal(killed, ScoreManager.teamPoints[0]);

            sm.DestructionModeEnded(); // the next match: AI time trial, 25 s of endless waves
            ScoreManager.gameMode = GameMode.ai_time_trial; ScoreManager.allowShortQM = true;
            Add<NUXManager>();
            sm.DestructionStarted();
            KillWave(); KillWave();
            Assert.True(sm.aiWave >= 1);
            Assert.True(Ended()); // time up: the team with more kills wins
            Assert.True(StatisticsManager.wonLastMatch && ScoreManager.teamPoints[0] >= 2);
        }

        [Fact]
        public void G2_FlagCarriedToThePadScoresUntilTheCarrierWins()
        {
            var (sm, pcs, _, _) = G2_Tests.Match(GameMode.capture_the_flag, 0, 1);
            Prefab("Flag", "Shield", "FX_Beacon");
            var pad = new GameObject("pad") { tag = "KingOfTheHillMarker" }; pad.transform.position = new Vector3(10, 0, 0);
            new GameObject("spawn") { tag = "FlagSpawner" }.transform.position = new Vector3(10, 0, 0);
            var foe = pcs[1]; // the other player, as this master client sees them
            foe.gameObject.layer = 12; foe.gameObject.AddComponent<SphereCollider>(); foe.enabled = false; foe.hp = 100;
            foe.tr.position = new Vector3(30, 0, 0);
            foe.gameObject.SetActive(true);
            sm.DestructionStarted();
            EngineHost.RunFor(6f);
            Assert.Null(FlagHandler.instance.capturedMe); // the flag waits at its spawner
            foe.tr.position = pad.transform.position; // walks onto it: carries it, standing on the pad
            EngineHost.RunFor(5f);
            Assert.Equal(1, ScoreManager.teamPoints[1]); // 3 s for the first point
            Assert.True(Ended()); // then 4 s, 5 s
            Assert.Equal((0, 3), (ScoreManager.teamPoints[0], ScoreManager.teamPoints[1]));
            Assert.Equal(3, foe.flagsCollected);
            Assert.False(StatisticsManager.wonLastMatch);
        }

        [Fact]
        public void G2_BallThrownIntoTheOtherGoalScoresAndTimeDecides()
        {
            var (sm, pcs, _, _) = G2_Tests.Match(GameMode.daldatec_ball, 0, 1);
            ScoreManager.allowShortQM = true; // a 25 s match
            Prefab("DaldatecBall", "Shield", "FX_Beacon");
            Set(sm, "daldatecBallGoal", Prefab("Goal", "TargetGoal", "ScoreMarker1", "ScoreMarker2", "ScoreMarker3")); // the hoop over each team's marker
            for (int i = 0; i < 2; i++) { Team.markerVoxels[i].gameObject.AddComponent<IdleAnimator>(); Team.markerVoxels[i].transform.position = new Vector3(20 * i, 0, 0); }
            new GameObject("spawn") { tag = "DaldatecBallSpawn" }.transform.position = new Vector3(10, 0, 0);
            G1_Tests.Place<TimerHudController>();
            G1_Tests.Place<NewtonVR.NVRPlayer>(vr => { vr.LeftHand = new GameObject("l").AddComponent<NewtonVR.NVRHand>(); vr.RightHand = new GameObject("r").AddComponent<NewtonVR.NVRHand>(); });
            void Throw(float x) { var b = FlagHandler.instance; b.Grabbed(); EngineHost.Step(); b.transform.position = new Vector3(x, 7, 1); EngineHost.RunFor(1f); } // picked up, let go over a goal
            sm.DestructionStarted();
            EngineHost.RunFor(4f);
            var fh = FlagHandler.instance;
            Assert.True(Team.markerVoxels[1].transform.Find("goal/TargetGoal").gameObject.activeSelf); // the goal this player aims at
            fh.Grabbed();
            Assert.Equal(pcs[0], fh.capturedMe);
            Assert.False(fh.CanInteract(false, null)); // just caught: no other hand takes it for 3 s
            EngineHost.Step();
            Assert.True(fh.capturedMe == null && fh.lastCapturer == pcs[0]); // no longer in the hands: released
            Throw(0); // into its own goal: nothing
            Assert.Equal(0, ScoreManager.teamPoints[0]);
            Throw(20); // into the other team's goal
            Assert.Equal((1, 1), (ScoreManager.teamPoints[0], pcs[0].quirkballGoalsScored));
            Assert.Equal(new Vector3(10, 0, 0), fh.transform.position); // the ball back at its spawn
            Assert.True(Ended()); // time up: the team with more goals wins
            Assert.True(StatisticsManager.wonLastMatch);
            ScoreManager.allowShortQM = false;

            sm.DestructionModeEnded(); // the next match, on a level whose setting block ends it at the third goal
            SettingBlock.settings[(int)SettingBlock.Setting.forceTimeTrial] = 1;
            sm.DestructionStarted();
            EngineHost.RunFor(4f);
            for (int goal = 0; goal < 3; goal++) { Assert.False(ScoreManager.hasGameEnded); Throw(20); EngineHost.RunFor(5f); }
            Assert.True(ScoreManager.hasGameEnded && StatisticsManager.wonLastMatch && ScoreManager.teamPoints[0] == 3);

            sm.DestructionModeEnded(); SettingBlock.settings[(int)SettingBlock.Setting.forceTimeTrial] = 0; ScoreManager.allowShortQM = true;
            sm.DestructionStarted(); EngineHost.RunFor(4f);
            ScoreManager.teamPoints[1] = 1; Object.Destroy(pcs[1].gameObject);   // the leading team's only player leaves
            Assert.True(Ended()); Assert.False(StatisticsManager.wonLastMatch);   // time up all the same: no one present won
            ScoreManager.allowShortQM = false;
        }

        [Fact]
        public void G2_HitsCreditTheKillAndTheAssist()
        {
            var (sm, pcs, ps, _) = G2_Tests.Match(GameMode.death_match, 0, 1, 0);
            var (me, foe, ally) = (pcs[0], pcs[1], pcs[2]);
            foe.livesLeft = 2; foe.hp = 100;
            sm.DestructionStarted();
            EngineHost.RunFor(0.5f);
            foreach (var (by, hp) in new[] { (me.playerId, 60f), (99, 20f), (ally.playerId, -20f) }) // an unknown attacker is credited nothing
                PhotonServer.SendRpc(ps[1], foe.photonView, "RPCPlayerHit", by, hp, 40f, WeaponFamily.melee); // as the foe's client reports them
            PhotonServer.SendRpc(ps[1], foe.photonView, "RPCDeatchMatchPlayerDied", ally.playerId);
            EngineHost.Step(2);
            Assert.Equal((0, 1), (me.killCount, me.assistCount));
            Assert.Equal((1, 0), (ally.killCount, ally.assistCount));
            Assert.Equal((1, 1), (foe.deathCount, foe.livesLeft));
            Assert.Equal((300, 1200, 1), (me.GetScore(), ally.GetScore(), (int)ScoreManager.pointsScored));
            Assert.False(ScoreManager.hasGameEnded); // a life left
        }
    }
}
