/*
 * Runs the personal home flow against a GameServer.Server started in process. Asking for the
 * signed-in player's home makes one from a template archive placed in FirebaseStorage.Files, and
 * later requests reuse it. Saving in home mode sends the new voxels, and another player's home is
 * found by owner until it is marked private. Archive builds the template by saving a small level
 * through GameArchive and reading the file back. Server state is shared with the server, so the
 * test locks it while reading or writing, and the finally block puts back the statics the test
 * changed.
 */
using System.IO;
using System.Linq;
using Firebase.Storage;
using UnityEngine;
using Xunit;
using static Tests.Gameplay.G11_Tests;

namespace Tests.Gameplay
{
    public class G10_HomeTests : EngineTest
    {
        /// <summary>
        /// Saves the given number of red blocks, two units apart, with a one-byte thumbnail to the
        /// tmp level file and returns the file's bytes; DestroyImmediate removes the scene object
        /// without waiting for a frame.
        /// </summary>
        static byte[] Archive(int blocks)
        {
            var level = new GameObject("home");
            for (int i = 0; i < blocks; i++)
            {
                var b = new GameObject("b", typeof(VoxelData));
                b.GetComponent<VoxelData>().voxelType = VoxelType.blockRed;
                b.transform.SetParent(level.transform); b.transform.localPosition = new Vector3(i * 2, 1, 0);
            }
            Directory.CreateDirectory(FileLocations.levelPath);
            var path = FileLocations.LevelNameToFilePath("tmp");
            GameArchive.SaveArchive(path, new byte[] { 7 }, level, new u.UGWMeta());
            Object.DestroyImmediate(level);
            return File.ReadAllBytes(path);
        }

        [Fact]
        public void G10_HomesAreMadeFromTheTemplateSavedAndListedThroughTheServer()
        {
            MetaOf(VoxelType.blockRed, 5);
            var srv = GameServer.Server.Start(); var storage = u.BellaRenFirebase.storage;
            try
            {
                GameServer.PlayerRec me, other;
                // Two players exist, and the token signs in the first one.
                lock (srv.State) { me = srv.State.CreatePlayer("Homer"); other = srv.State.CreatePlayer("Marge"); LoginManager.SetToken(srv.State.NewToken(me), true); }
                LoginManager.user = new UserRecord { ugid = me.Ugid, meta = new UserRecord.Meta() };
                Add<u.Server>(); Add<SaveLoadManager>();
                // The cache of personal levels is emptied, so the first lookup goes to the server.
                SaveLoadManager.personalQuirks.Clear();
                FirebaseStorage.Files["gs://game-storage.example/ugw/templates/Home1_ver2.uga"] = Archive(2); // the stored starter home
                u.BellaRenFirebase.storage = FirebaseStorage.DefaultInstance;
                // Counts the voxels in the level's stored voxel file, under the same lock.
                int Count(GameServer.LevelRec l) { lock (srv.State) return GameArchive.CountVoxelsFromVoxels(srv.State.Files[l.Voxels]); }

                LevelRecord home = null;
                SaveLoadManager.GetPersonalDaldatecRecord(r => home = r); // none yet: made from the template
                Assert.True(Network.N1_Tests.Wait(() => { SyncContext.Update(); return home != null; })); // main-thread work, drained each frame by the NetworkManager
                var rec = srv.State.Levels[-home.id]; // kept under its negated id
                Assert.True(rec.IsHome);
                Assert.Equal(me.Ugid, home.owner);
                Assert.Equal(LoginManager.HomeBaseTitle(), home.title);
                // Two voxels, as in the template archive.
                Assert.Equal(2, Count(rec));
                LevelRecord again = null;
                SaveLoadManager.GetPersonalDaldatecRecord(r => again = r); // known: no second home
                Assert.Same(home, again);
                Assert.Single(srv.State.Levels.Values, l => l.IsHome);

                // the owner renovates the home: saving sends the new voxels
                NetworkManager.startMode = StartMode.personalDaldatec;
                SaveLoadManager.active = new LevelRef(home);
                ConstructionGameStateManager.level = new GameObject("level");
                for (int i = 0; i < 3; i++) new GameObject("b", typeof(VoxelData)).transform.SetParent(ConstructionGameStateManager.level.transform);
                // In personal home mode the save goes to the server for the active level, so the
                // file name given is not used on this path.
                SaveLoadManager.instance.SaveLevelToFile("ignored");
                Assert.True(Network.N1_Tests.Wait(() => Count(rec) == 3));

                // visitors see another player's home unless it is private
                lock (srv.State) srv.State.Levels[500] = new GameServer.LevelRec { Id = 500, Owner = other.Ugid, IsHome = true, Title = "Marge's", CreatedAt = "2020-01-01T00:00:00Z" };
                LevelRecord theirs = null; bool none = false;
                // The first callback receives a found home, the second reports none.
                SaveLoadManager.GetPersonalDaldatecByOwner(other.Ugid, r => theirs = r, () => none = true);
                Assert.True(Network.N1_Tests.Wait(() => theirs != null));
                Assert.Equal(-500, theirs.id);
                srv.State.Levels[500].Private = true;
                // The uncached lookup asks the server again; the private home is no longer handed
                // out, so the none callback runs.
                SaveLoadManager.GetPersonalDaldatecByOwnewrNoCache(other.Ugid, r => theirs = null, () => none = true);
                Assert.True(Network.N1_Tests.Wait(() => none));
                // The synchronous lookup then returns null for this owner.
                Assert.Null(SaveLoadManager.GetPersonalDaldatecByOwner(other.Ugid));
            }
            finally { srv.Stop(); LoginManager.user = default; SaveLoadManager.active = null; u.BellaRenFirebase.storage = storage; NetworkManager.startMode = StartMode.overmap; SaveLoadManager.personalQuirks.Clear(); }
        }
    }
}
