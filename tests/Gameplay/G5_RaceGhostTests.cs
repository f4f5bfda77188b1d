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
            var meta = ScriptableObject.CreateInstance<VoxelMetadata>();
            meta.voxelType = VoxelType.blockRed; meta.VoxelCategories = new List<VoxelCategories>();
            VoxelMetadata.all[(int)VoxelType.blockRed] = null; meta.RegisterSelf();
            var prefabs = new GameObject[VoxelMetadata.all.Length];
            (prefabs[(int)VoxelType.blockRed] = EngineHost.CreatePrefab("block", typeof(VoxelData))).GetComponent<VoxelData>().voxelType = VoxelType.blockRed;
            SaveLoadManager.SetBlockPrefabs(prefabs);
            u.BellaRenFirebase.storage = Firebase.Storage.FirebaseStorage.DefaultInstance;
            LoginManager.user = new UserRecord { ugid = 42 };
            var slm = Add<SaveLoadManager>();

            // the player's car and its recorded run
            var car = new GameObject("car");
            foreach (var x in new[] { 0, 2 })
            {
                var b = new GameObject("b"); b.AddComponent<VoxelData>().voxelType = VoxelType.blockRed;
                b.transform.SetParent(car.transform, false); b.transform.localPosition = new Vector3(x, 0, 0);
            }
            var rec = new RacingGhostArchive { Date = new DateTime(2026, 1, 2), RaceTime = 2f, SerializedGizmoBytes = GameArchive.SaveArchive(car, new u.UGWMeta()) };
            rec.Samples.Add(new RacingGhostSample { TimeStamp = 0, Position = new Vector3(0, 0, 0), Rotation = Quaternion.identity });
            rec.Samples.Add(new RacingGhostSample { TimeStamp = 1, Position = new Vector3(10, 0, 0), Rotation = Quaternion.Euler(0, 90, 0) });
            rec.Samples.Add(new RacingGhostSample { TimeStamp = 2, Position = new Vector3(10, 0, 10), Rotation = Quaternion.Euler(0, 90, 0) });
            var file = RacingGhostArchive.GetFilename(42, "Loop", "_c");
            slm.SaveRacingGhostArchive(42, file, rec);

            RacingGhostArchive got = null;
            slm.LoadRacingGhostArchive(file, a => got = a);
            Assert.Equal(rec.Date, got.Date);
            Assert.Equal(2f, got.RaceTime);
            Assert.Equal(3, got.Samples.Count);
            Assert.True(Quaternion.Angle(got.Samples[1].Rotation, Quaternion.Euler(0, 90, 0)) < 1f);

            int done = 0;
            var ghost = RacingGhost.Create(42, file, g => done++);
            SyncContext.Update(); // main-thread work, drained each frame by the NetworkManager
            EngineHost.Step(1);
            Assert.Equal(2, ghost.GetComponentsInChildren<VoxelData>().Length); // the car is rebuilt, half size
            Assert.Equal(Vector3.zero, ghost.transform.position);
            ghost.StartRace(Time.realtimeSinceStartup);
            EngineHost.RunFor(0.5f);
            Assert.InRange(ghost.transform.position.x, 3.5f, 6.5f);
            Assert.Equal(0, ghost.transform.position.z);
            Assert.Equal(0, done);
            EngineHost.RunFor(2f);
            Assert.Equal(new Vector3(10, 0, 10), ghost.transform.position);
            Assert.Equal(1, done); // called once, on the last segment
            EngineHost.Step(5);
            Assert.Equal(1, done);

            // bad bytes or a wrong version read as no ghost
            Assert.Null(RacingGhostArchive.Deserialize(new byte[0]));
            Assert.Null(RacingGhostArchive.Deserialize(new byte[] { 1, 2, 3 }));
            // another player's ghost is not uploaded
            slm.SaveRacingGhostArchive(7, "other.rga", rec);
            RacingGhostArchive other = rec;
            slm.LoadRacingGhostArchive("other.rga", a => other = a);
            System.Threading.SpinWait.SpinUntil(() => other != rec, 5000); // the download fails off the main thread
            Assert.Null(other);
        }
    }
}
