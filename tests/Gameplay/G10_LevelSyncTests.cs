/*
 * Exercises SaveLoadManager's renaming, selecting and loading of levels, first against local files
 * only and then against a started GameServer whose player, token and level records the test seeds
 * directly. Level saves a row of blocks to disk and returns the voxel bytes the archive yields,
 * and later assertions compare downloaded or loaded data with it. Menus puts the build scene's
 * GameStateManager back in the early menus before a level is selected. The server test follows a
 * failed and then a successful submit, name checks, the download of a published level, and
 * deletion from a BuildIndexController whose sorts and filters decide which rows stay active.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static Tests.Gameplay.G11_Tests;

namespace Tests.Gameplay
{
    public class G10_LevelSyncTests : EngineTest
    {
        // Saves a local level of n blocks; returns its voxel data as the server keeps it.
        static byte[] Level(string name, int n)
        {
            var level = new GameObject(name);
            for (int i = 0; i < n; i++)
            {
                var b = new GameObject("b", typeof(VoxelData));
                b.GetComponent<VoxelData>().voxelType = VoxelType.blockRed;
                // Blocks are 2 units apart along x and one unit up, so 3 blocks sit at x = 0, 2
                // and 4.
                b.transform.SetParent(level.transform); b.transform.localPosition = new Vector3(i * 2, 1, 0);
            }
            Directory.CreateDirectory(FileLocations.levelPath);
            GameArchive.SaveArchive(FileLocations.LevelNameToFilePath(name), new byte[] { 1 }, level, new u.UGWMeta());
            // The hierarchy is only needed until it is archived, so it is destroyed before the
            // file is read back.
            Object.DestroyImmediate(level);
            // Only the voxel output of the conversion is kept; the image and game mode are
            // discarded.
            GameArchive.ConvertFromFileArchiveToVoxelsAndImageAndGameMode(name, out _, out var voxels, out _);
            return voxels;
        }

        // Back in the menus of the build scene, its state manager's references filled as the scene has them.
        static void Menus()
        {
            // The state manager gets its construction object and filled references, including a
            // shaderless material on the construction ground plane, before its state goes to early
            // menus.
            var gsm = SingleMonoBehaviour<GameStateManager>.instance;
            gsm.constructionObject = ConstructionGameStateManager.instance.gameObject;
            G1_Tests.Fill(gsm).groundPlaneConstruction.material = new Material((Shader)null);
            Add<DebrisHandler>();
            GameStateManager.gameState = GameState.earlyMenus;
        }

        [Fact]
        public void G10_LocalLevelsRenameAndLoadFromTheirFiles()
        {
            MetaOf(VoxelType.blockRed, 5);
            Prefabs(VoxelType.blockRed);
            BuildScene(); // in the player's own room
            var slm = Add<SaveLoadManager>();
            CameraManager.uiCamera = Add<Camera>();
            LoginManager.user = new UserRecord { ugid = 5, meta = new UserRecord.Meta { FirstTimeUserExperience = new[] { "NUE6" } } };
            try
            {
                // Tower is saved to disk and made the active level, with an empty level object as
                // what is open.
                Level("Tower", 3);
                SaveLoadManager.active = new LevelRef("Tower", 0);
                ConstructionGameStateManager.level = new GameObject("level");
                // Renaming writes the open, empty level under the new name and removes the old
                // file.
                slm.RenameLevel("Keep"); // the open level, saved under its new name
                Assert.False(File.Exists(FileLocations.LevelNameToFilePath("Tower")));
                Assert.Equal(0, GameArchive.CountVoxelsFromFile("Keep")); // what is open now: nothing
                // Two frames later the room's display name has followed the rename.
                EngineHost.Step(2);
                Assert.Equal("Keep", PhotonProps.GetDisplayName(Photon.Pun.PhotonNetwork.CurrentRoom));
                // Keep is saved again, now with three blocks, so selecting it has content to load.
                Level("Keep", 3);

                Menus();
                // Cleared so that the wait below can tell when selection has filled it.
                SaveLoadManager.remoteLevelData = null;
                Assert.True(slm.SelectLevel(new LevelRef("Keep", 0), true, true)); // the host opens its file
                Assert.True(EngineHost.RunUntil(() => SaveLoadManager.remoteLevelData != null, 10));
                // For a local level the data handed on is the whole file, byte for byte.
                Assert.Equal(File.ReadAllBytes(FileLocations.LevelNameToFilePath("Keep")), SaveLoadManager.remoteLevelData);
                ConstructionGameStateManager.level = new GameObject("level"); // as entering the level does
                SaveLoadManager.LoadCurrentLevelIntoConstructionLevel();
                // The three saved blocks are rebuilt in the construction level.
                Assert.Equal(3, Blocks().Length);
            }
            finally { LoginManager.user = default; SaveLoadManager.active = null; SaveLoadManager.remoteLevelData = null; SaveLoadManager.loadIntoConstructionMode = false; GameStateManager.gameState = GameState.earlyMenus; CameraManager.uiCamera = null; }
        }

        [Fact]
        public void G10_LevelsSyncWithTheServerLoadFromItAndLeaveThroughTheBuildIndex()
        {
            MetaOf(VoxelType.blockRed, 5);
            Prefabs(VoxelType.blockRed);
            // An in-process server; the finally block stops it, so it does not outlive the test.
            var srv = GameServer.Server.Start();
            try
            {
                BuildScene();
                GameServer.PlayerRec me, other;
                // Both players and my token are created under the server state's lock, and the
                // token is set as the login.
                lock (srv.State) { me = srv.State.CreatePlayer("Builder"); other = srv.State.CreatePlayer("Rival"); LoginManager.SetToken(srv.State.NewToken(me), true); }
                LoginManager.user = new UserRecord { ugid = me.Ugid, meta = new UserRecord.Meta { FirstTimeUserExperience = new[] { "NUE6" } } };
                Add<u.Server>(); Add<StatisticsManager>().enabled = false;
                var slm = Add<SaveLoadManager>();
                slm.gameObject.tag = "mobile"; // the scene's tag names the levels it lists
                // An empty cache, so the titles asserted below come only from the server's answer.
                SaveLoadManager.levelRecordCache = new LevelRecord[0];
                var arenaVoxels = Level("Arena", 2);
                File.Delete(FileLocations.LevelNameToFilePath("Arena")); // only on the server
                lock (srv.State)
                {
                    string at = GameServer.State.Now();
                    // Arena belongs to the rival and carries the mobile tag that this scene lists,
                    // while Classic carries pc, so only Arena comes back in the list.
                    srv.State.Levels[10] = new GameServer.LevelRec { Id = 10, Owner = other.Ugid, Title = "Arena", CreatedAt = at, ActivatedAt = at, Tags = { "mobile" }, Voxels = srv.State.SaveFile(arenaVoxels, "uga") };
                    srv.State.Levels[11] = new GameServer.LevelRec { Id = 11, Owner = other.Ugid, Title = "Classic", CreatedAt = at, ActivatedAt = at, Tags = { "pc" } };
                }
                Level("Tower", 1); Level("Arch", 1); // mine; the second only on this device
                // Errors logged from here on are collected and must stay empty to the end.
                var errs = Errors();

                UnityEngine.Networking.UnityWebRequest.HostRedirect = "http://127.0.0.1:1"; // no reply and no body: the submit fails, the next may go
                bool failed = false;
                // Only the failure callback is given, and the test waits for it.
                slm.SubmitLevel("Tower", null, () => failed = true);
                Assert.True(Network.N1_Tests.Wait(() => failed));
                // Requests go back to the test server for the second submit.
                srv.PointGameHere();
                bool ok = false;
                slm.SubmitLevel("Tower", () => ok = true, null); // sent, then the level list is fetched again
                Assert.True(Network.N1_Tests.Wait(() => ok));
                // Classic is missing from the list because of its pc tag.
                Assert.Equal(new[] { "Arena", "Tower" }, SaveLoadManager.levelRecordCache.Select(r => r.title).OrderBy(t => t));
                Assert.Equal(me.Ugid, slm.GetUnapprovedLevelRecord("Tower").owner); // pending
                Assert.NotNull(slm.GetApprovedLevelRecord("Arena"));
                // Select is lazy: each name is checked inside the assertion below, and the flag is
                // read right after the call, so it counts only if the callback has run by then.
                var names = new[] { "Arena", "Tower", "", "New" }.Select(n => { bool free = false; slm.IsNameAvailable(n, b => free = b); return free; });
                Assert.Equal(new[] { false, true, false, false }, names); // another's title, my own, none, reserved

                // a published level is chosen from the menus: its record is known, its voxels are downloaded
                Menus();
                SaveLoadManager.remoteLevelData = null;
                Assert.True(slm.SelectLevel(new LevelRef(slm.GetApprovedLevelRecord("Arena")), false, false));
                // The state moves to preGame at once, while the voxels arrive later.
                Assert.Equal(GameState.preGame, GameStateManager.gameState);
                Assert.True(Network.N1_Tests.Wait(() => SaveLoadManager.remoteLevelData != null));
                // The downloaded bytes are those stored on the server for Arena.
                Assert.Equal(arenaVoxels, SaveLoadManager.remoteLevelData);
                ConstructionGameStateManager.level = new GameObject("level");
                SaveLoadManager.LoadCurrentLevelIntoConstructionLevel(); // as entering the level does
                Assert.Equal(2, Blocks().Length);
                // Loading the level uses up the downloaded data, leaving it null.
                Assert.Null(SaveLoadManager.remoteLevelData);

                // the build index lists my level (file and pending record) and deletes both
                SingleWindow<BuildIndexController>.instance = null;
                var row = G11_Tests.IndexRow();
                var go = new GameObject("index", typeof(RectTransform));
                // The object stays inactive while the controller is filled and the grid given its
                // row prefab, and is activated only after that.
                go.SetActive(false);
                var index = G1_Tests.Fill(go.AddComponent<BuildIndexController>()); // its modals hidden
                Set(index.gridView, "elementPrefab", row); index.gridView.gameObject.SetActive(true);
                go.SetActive(true);
                string Title(BuildIndexElement e) => Get<TMPro.TextMeshProUGUI>(e, "title").text;
                BuildIndexElement[] Rows() => index.gridView.MenuItems.Where(r => r.activeSelf).Select(r => r.GetComponent<BuildIndexElement>()).ToArray();
                string[] Shown() => Rows().Select(Title).ToArray();
                index.SortByAlphAZ();
                Assert.Equal(new[] { "Arch", "Tower" }, Shown()); // the arena is not mine
                index.SortByAlphZA();
                Assert.Equal(new[] { "Tower", "Arch" }, Shown());
                index.FilterPublished();
                // Tower is only pending and Arch exists only on this device, so the published
                // filter shows neither.
                Assert.Empty(Shown());
                index.FilterPending();
                var tower = Assert.Single(Rows());
                var item = Get<LevelGridElement>(tower, "menuItem");
                // Tower has both a local file and a pending record on the server.
                Assert.True(item.existsOffline);
                Assert.Equal(SubStatus.Pending, item.subStatus);
                tower.DeleteLevel();
                // The local file goes at once, while the cache loses the record only after the
                // server has answered.
                Assert.False(File.Exists(FileLocations.LevelNameToFilePath("Tower")));
                Assert.True(Network.N1_Tests.Wait(() => !SaveLoadManager.levelRecordCache.Any(r => r.title == "Tower")));
                // The server keeps the record and marks it deleted.
                lock (srv.State) Assert.NotNull(srv.State.Levels.Values.Single(l => l.Title == "Tower").DeletedAt);
                index.FilterAllQuirks();
                // With the filters cleared only Arch is left.
                Assert.Equal(new[] { "Arch" }, Shown());
                Rows()[0].DeleteLevel(); // only on this device: off the list at once
                Assert.Empty(Shown());
                // No errors were logged through the whole flow.
                Assert.Empty(errs);
            }
            finally { srv.PointGameHere(); srv.Stop(); LoginManager.user = default; SaveLoadManager.active = null; SaveLoadManager.remoteLevelData = null; SaveLoadManager.levelRecordCache = new LevelRecord[0]; GameStateManager.gameState = GameState.earlyMenus; }
        }
    }
}
