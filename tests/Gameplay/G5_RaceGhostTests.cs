/*
 * Two race tests. The first saves a recorded ghost run, made from a two-block car and three timed
 * samples, through SaveLoadManager, reads it back, and plays it as a RacingGhost that moves
 * between samples and calls its finish callback once. It also checks that bad bytes, and a file
 * saved for another player, give no ghost. The second builds three trigger goals and drives the
 * local player through them, using RaceGoalManager and the outpost race's RaceComposable. It
 * checks checkpoints, laps, ranks from a peer's times and from a host's sync, and which goal ends
 * a lap once the finish is destroyed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Tests.Gameplay
{
    public class G5_Tests : EngineTest
    {
        [Fact]
        public void G5_GhostArchiveSavesLoadsAndPlaysBack()
        {
            // A car archive can only be rebuilt into blocks once its block type has metadata and a
            // prefab. The prefab array is indexed by voxel type.
            var meta = ScriptableObject.CreateInstance<VoxelMetadata>();
            meta.voxelType = VoxelType.blockRed; meta.VoxelCategories = new List<VoxelCategories>();
            VoxelMetadata.all[(int)VoxelType.blockRed] = null; meta.RegisterSelf();
            var prefabs = new GameObject[VoxelMetadata.all.Length];
            (prefabs[(int)VoxelType.blockRed] = EngineHost.CreatePrefab("block", typeof(VoxelData))).GetComponent<VoxelData>().voxelType = VoxelType.blockRed;
            SaveLoadManager.SetBlockPrefabs(prefabs);
            u.BellaRenFirebase.storage = Firebase.Storage.FirebaseStorage.DefaultInstance;
            // The signed-in player is ugid 42, the ugid the run is saved under.
            LoginManager.user = new UserRecord { ugid = 42 };
            var slm = Add<SaveLoadManager>();

            // the player's car and its recorded run
            var car = new GameObject("car");
            // Two blocks, at x 0 and 2, make up the car that is archived into the run.
            foreach (var x in new[] { 0, 2 })
            {
                var b = new GameObject("b"); b.AddComponent<VoxelData>().voxelType = VoxelType.blockRed;
                b.transform.SetParent(car.transform, false); b.transform.localPosition = new Vector3(x, 0, 0);
            }
            // The archive carries the car's serialized blocks so the ghost can be drawn as that
            // car.
            var rec = new RacingGhostArchive { Date = new DateTime(2026, 1, 2), RaceTime = 2f, SerializedGizmoBytes = GameArchive.SaveArchive(car, new u.UGWMeta()) };
            // Samples at 0, 1 and 2 s. The run goes along +x to (10, 0, 0) in the first second,
            // then along +z to (10, 0, 10), turned 90° about y.
            rec.Samples.Add(new RacingGhostSample { TimeStamp = 0, Position = new Vector3(0, 0, 0), Rotation = Quaternion.identity });
            rec.Samples.Add(new RacingGhostSample { TimeStamp = 1, Position = new Vector3(10, 0, 0), Rotation = Quaternion.Euler(0, 90, 0) });
            rec.Samples.Add(new RacingGhostSample { TimeStamp = 2, Position = new Vector3(10, 0, 10), Rotation = Quaternion.Euler(0, 90, 0) });
            // The file name is built from the player's ugid, the track title and a suffix.
            var file = RacingGhostArchive.GetFilename(42, "Loop", "_c");
            slm.SaveRacingGhostArchive(42, file, rec);

            RacingGhostArchive got = null;
            // The asserts read got right after the call, so this load is expected to finish before
            // it returns.
            slm.LoadRacingGhostArchive(file, a => got = a);
            Assert.Equal(rec.Date, got.Date);
            Assert.Equal(2f, got.RaceTime);
            Assert.Equal(3, got.Samples.Count);
            // The rotation is compared within 1° rather than exactly.
            Assert.True(Quaternion.Angle(got.Samples[1].Rotation, Quaternion.Euler(0, 90, 0)) < 1f);

            // Counts finish callbacks.
            int done = 0;
            var ghost = RacingGhost.Create(42, file, g => done++);
            SyncContext.Update(); // main-thread work, drained each frame by the NetworkManager
            EngineHost.Step(1);
            Assert.Equal(2, ghost.GetComponentsInChildren<VoxelData>().Length); // the car is rebuilt, half size
            // Before StartRace, the ghost waits at its first sample, the origin.
            Assert.Equal(Vector3.zero, ghost.transform.position);
            ghost.StartRace(Time.realtimeSinceStartup);
            // Half a second into the first segment, a straight line puts x at 5. The range
            // 3.5..6.5 allows for frame timing, and z is still 0.
            EngineHost.RunFor(0.5f);
            Assert.InRange(ghost.transform.position.x, 3.5f, 6.5f);
            Assert.Equal(0, ghost.transform.position.z);
            Assert.Equal(0, done);
            // 2.5 s in total is past the 2 s race time, so the ghost rests on the last sample.
            EngineHost.RunFor(2f);
            Assert.Equal(new Vector3(10, 0, 10), ghost.transform.position);
            Assert.Equal(1, done); // called once, on the last segment
            // Five more frames must not fire the callback again.
            EngineHost.Step(5);
            Assert.Equal(1, done);

            // bad bytes or a wrong version read as no ghost
            Assert.Null(RacingGhostArchive.Deserialize(new byte[0]));
            Assert.Null(RacingGhostArchive.Deserialize(new byte[] { 1, 2, 3 }));
            // another player's ghost is not uploaded
            slm.SaveRacingGhostArchive(7, "other.rga", rec);
            // other starts as rec, so any change, null included, ends the wait.
            RacingGhostArchive other = rec;
            slm.LoadRacingGhostArchive("other.rga", a => other = a);
            System.Threading.SpinWait.SpinUntil(() => other != rec, 5000); // the download fails off the main thread
            Assert.Null(other);
        }

        /// <summary>
        /// Creates an instance of a non-public nested type by name, through its non-public
        /// constructor, then sets the named fields by reflection. The race test uses it to fill the
        /// serialized field groups of HUDEdgeEffectManager and RaceGoal.
        /// </summary>
        static object Nested(Type owner, string name, params (string f, object v)[] fields)
        {
            var o = Activator.CreateInstance(owner.GetNestedType(name, System.Reflection.BindingFlags.NonPublic), true);
            foreach (var (f, v) in fields) Set(o, f, v);
            return o;
        }

        [Fact]
        public void G5_OutpostRaceCountsGoalsLapsAndRanks()
        {
            // Two players in the room, given ugids 42 and 7. The signed-in user becomes 42 and is
            // restored at the end.
            var p = G3_Tests.JoinRoomWith(1);
            p[0].SetUGID(42); p[1].SetUGID(7);
            var user = LoginManager.user;
            LoginManager.user = new UserRecord { ugid = 42 };
            GameStateManager.gameState = GameState.destruction;
            // The singletons are cleared so the components added next become the instances.
            RaceGoalManager.instance = null; RaceDirectionalArrow.instance = null; HUDEdgeEffectManager.instance = null; DeluxeTonemapper.instance = null;
            var mgr = Add<RaceGoalManager>();
            Add<RaceDirectionalArrow>(); Add<DeluxeTonemapper>();
            Set(Add<HUDEdgeEffectManager>(), "_edgeColors", Nested(typeof(HUDEdgeEffectManager), "Colors"));
            // Both race games go on one object while it is inactive, and stay disabled.
            var host = new GameObject("MiniGames"); host.SetActive(false);
            host.AddComponent<Photon.Pun.PhotonView>();
            host.AddComponent<MiniGame.QuickMatchRace>().enabled = false; // the scene holds each race game, off until chosen
            var outpost = host.AddComponent<MiniGame.OutpostRace>(); outpost.enabled = false;
            host.SetActive(true);
            // The outpost race's RaceComposable does the counting. It is set to two laps, and
            // RaceGoalManager is pointed at it.
            var race = Get<MiniGame.RaceComposable>(outpost, "_race");
            race.TotalLapCount = 2;
            mgr.Race = race;

            var effect = EngineHost.CreatePrefab("effect");
            var goals = new RaceGoal[3];
            // Three goals at x 10, 20 and 30, each a 2-unit trigger box. Each object is inactive
            // while RaceGoal's field groups are filled, so RaceGoal wakes with them in place.
            for (int i = 0; i < 3; i++)
            {
                var go = new GameObject("goal" + i); go.SetActive(false);
                go.transform.position = new Vector3(10 * (i + 1), 0, 0);
                var c = go.AddComponent<BoxCollider>(); c.isTrigger = true; c.size = Vector3.one * 2;
                var g = goals[i] = go.AddComponent<RaceGoal>();
                // No cosmetics and no labels, and the same empty prefab serves as both collect
                // effects.
                var none = new GameObject[0];
                Set(g, "_components", Nested(typeof(RaceGoal), "Components", ("defaultCosmetics", none), ("defaultTargetCosmetics", none),
                    ("finishCosmetics", none), ("finishTargetCosmetics", none), ("billboard", go.transform), ("text", new TMPro.TextMeshPro[0])));
                Set(g, "_data", Nested(typeof(RaceGoal), "Data"));
                Set(g, "_prefabs", Nested(typeof(RaceGoal), "Prefabs", ("collectEffect", effect), ("finishCollectEffect", effect)));
                go.SetActive(true);
            }
            EngineHost.Step(1); // the goals register in order, hidden
            Assert.Equal(3, mgr.TotalGoalCount);
            Assert.Same(goals[2], mgr.FinalGoal);
            Assert.False(goals[0].gameObject.activeSelf);

            // The local racer: on the player layer and owned by p[0]. It has a collider and a
            // kinematic Rigidbody, which Unity needs before a goal's trigger fires.
            var me = new GameObject("me"); me.SetActive(false); me.layer = Layer.player;
            var pv = me.AddComponent<Photon.Pun.PhotonView>(); pv.OwnerActorNr = p[0].ActorNumber;
            var pc = me.AddComponent<PlayerCharacter>(); pc.photonView = pv;
            me.AddComponent<BoxCollider>(); me.AddComponent<Rigidbody>().isKinematic = true;
            me.SetActive(true);
            PlayerCharacter.localInstance = pc;
            // GameStart, then RaceStart, makes the first goal current and shows the goals ahead.
            race.GameStart(false);
            race.RaceStart();
            Assert.Same(goals[0], mgr.CurrentGoal);
            Assert.True(goals[1].gameObject.activeSelf && goals[2].gameObject.activeSelf);

            // Teleports into the goal and steps two frames so the trigger entry is handled. It
            // then goes back to the origin for one frame, so the next call enters a trigger
            // afresh.
            void Drive(int goal) { me.transform.position = goals[goal].transform.position; EngineHost.Step(2); me.transform.position = Vector3.zero; EngineHost.Step(1); }
            Drive(1); // not the current goal yet
            Assert.Equal(0, race.CheckpointCount);
            Drive(0);
            Assert.Equal(1, race.CheckpointCount);
            Assert.False(goals[0].gameObject.activeSelf);
            Assert.Same(goals[1], mgr.CurrentGoal);
            Assert.Same(goals[0], mgr.PreviousGoal);
            // Goals 1 and 2 complete lap one with 3 checkpoints; with TotalLapCount 2, the next
            // lap is the final one.
            Drive(1); Drive(2);
            Assert.Equal(1, race.CompletedLapCount); // a lap: the goals come back for the next one
            Assert.True(race.IsFinalLap);
            Assert.Same(goals[0], mgr.CurrentGoal);
            Assert.True(goals[0].gameObject.activeSelf);

            // ugid 7 reports 6 checkpoints (2 laps × 3 goals, the whole race) in 1 s, so it has
            // finished and ranks first.
            race.OnReceiveCheckpointRaceTime(7, 6, 1f); // the other racer finished
            Assert.Equal(1, race.GetRank(7));
            Assert.Equal(2, race.GetRank(42));
            Assert.True(race.TryGetFinished(7, out var fin) && fin);
            // A ugid that was never heard from has no rank.
            Assert.False(race.TryGetRank(99, out _));
            // The second lap finishes the race for 42, with 6 checkpoints, placing second behind
            // 7.
            Drive(0); Drive(1); Drive(2);
            Assert.False(race.IsRaceInProgress);
            Assert.Equal(2, race.Rank);
            Assert.Equal(6, race.CheckpointCount);
            // a host's score sync: unfinished racers rank by checkpoints before time
            race.OnSyncScores(new[] { 42, 7 }, new[] { 5f, 1f }, new[] { 4, 2 }, new[] { false, false });
            // 42 has 4 checkpoints to 7's 2, so 42 ranks first even though its 5 s is longer than
            // 1 s.
            Assert.Equal(new[] { 1, 2 }, new[] { race.GetRank(42), race.GetRank(7) });
            UnityEngine.Object.DestroyImmediate(goals[2].gameObject);
            Assert.Same(goals[1], mgr.FinalGoal); // the finish removed: the goal before it ends a lap
            race.GameEnd();
            Assert.Null(MiniGame.RaceComposable.activeInstance);
            // The host and the statics set here are put back for later tests.
            UnityEngine.Object.DestroyImmediate(host);
            PlayerCharacter.localInstance = null; LoginManager.user = user;
        }
    }
}
