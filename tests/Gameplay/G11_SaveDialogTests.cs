/*
 * Drives the build menu's "save as" flow against an in-process game server. A player and a rival
 * are created, the rival owns a level titled "Castle", and the player paints one red block before
 * opening the save window from the build menu. Saving under the rival's title must open the modal
 * dialog with the name-in-use message and write no file, and dismissing that dialog leaves the
 * window open. Saving as "Tower" then closes the window, writes a file holding the one block and
 * makes "Tower" the active level. The finally block stops the server and resets the static login,
 * level and camera fields so later tests do not see them.
 */
using System.IO;
using UnityEngine;
using Xunit;
using static Tests.Gameplay.G11_Tests;

namespace Tests.Gameplay
{
    public class G11_SaveDialogTests : EngineTest
    {
        [Fact]
        public void G11_SaveDialogSavesUnderAFreeNameAndRefusesATakenOne()
        {
            // The server is started before the try, so the finally only runs Stop on a server that
            // did start.
            var srv = GameServer.Server.Start();
            try
            {
                var red = MetaOf(VoxelType.blockRed, 5);
                Prefabs(VoxelType.blockRed);
                GameServer.PlayerRec me, other;
                // Every change to srv.State here takes its lock. The token ties the client's
                // requests to "Builder", not to "Rival".
                lock (srv.State) { me = srv.State.CreatePlayer("Builder"); other = srv.State.CreatePlayer("Rival"); LoginManager.SetToken(srv.State.NewToken(me), true); }
                // Level 99 belongs to the rival and carries the title that the first save attempt
                // collides with.
                lock (srv.State) srv.State.Levels[99] = new GameServer.LevelRec { Id = 99, Owner = other.Ugid, Title = "Castle", CreatedAt = "2020-01-01T00:00:00Z" };
                // The client's user has the same ugid as the server's "Builder" record, so the new
                // level is saved as that player's.
                LoginManager.user = new UserRecord { ugid = me.Ugid, meta = new UserRecord.Meta() };
                var qp = BuildScene();
                qp.SetQuickItems(new[] { red }); qp.SelectQuickItemByIndex(0);
                // Paints exactly one block, which is why the saved file is expected to hold a
                // single voxel.
                MobileConstructionController.instance.UE_PaintButtonAction();
                Add<u.Server>(); Add<SaveLoadManager>(); Add<ScoreManager>(); CameraManager.uiCamera = Add<Camera>();
                Directory.CreateDirectory(FileLocations.levelPath);
                // The active level is the new-level entry, which is why the name field starts out
                // empty.
                SaveLoadManager.active = new LevelRef(SaveLoadManager.newLevelString, 0);
                // the build menu, the save window (its game-type toggles) and the modal dialog, as the scene holds them
                WindowManager.stack.Clear(); SingleWindow<ModalWindow>.instance = null; SingleWindow<LevelUpScreen>.instance = null; SingleModalContent<DialogBox>.instance = null;
                SingleWindow<SaveOptionsMenuController>.instance = null; SingleWindow<BuildModeMenuController>.instance = null;
                Ui<LevelUpScreen>().gameObject.SetActive(false); Ui<ModalWindow>(1).gameObject.SetActive(false);
                var box = Ui<DialogBox>(); box.gameObject.SetActive(false);
                var dlg = Ui<SaveOptionsMenuController>(1);
                // The window reads gameTypeToggles, so it gets an array of fresh toggles, and the
                // first of them is expected on once it opens.
                Set(dlg, "gameTypeToggles", System.Array.ConvertAll(new int[13], _ => new GameObject("t").AddComponent<UnityEngine.UI.Toggle>()));
                dlg.gameObject.SetActive(false);
                var errs = Errors();
                // The menu object stays inactive while its fields are filled, so the controller's
                // Awake and OnEnable only run once it has them.
                var menu = new GameObject("menu", typeof(RectTransform)); menu.SetActive(false);
                var bmm = Fill(menu.AddComponent<BuildModeMenuController>(), 0);
                Get<Component>(bmm, "saveLabel").transform.SetParent(new GameObject("save", typeof(RectTransform), typeof(UnityEngine.UI.Button)).transform); // its button
                menu.SetActive(true);
                bmm.SaveLevelOptions(); // the menu's "save as"
                Assert.True(dlg.isPushed);
                var input = Get<TMPro.TMP_InputField>(dlg, "m_inputField");
                Assert.Equal("", input.text); // a new level has no name yet
                Assert.True(Get<UnityEngine.UI.Toggle[]>(dlg, "gameTypeToggles")[0].isOn); // death match by default

                input.text = "Castle"; // another player's title
                dlg.ClickedSaveButton();
                // The name check has not finished when ClickedSaveButton returns, so the test
                // polls until the dialog shows.
                Assert.True(Network.N1_Tests.Wait(() => box.isOpen));
                Assert.Equal("DALDATEC Name is already in use!", Get<TMPro.TextMeshProUGUI>(box, "messageField").text);
                // A refused name writes nothing to disk.
                Assert.False(File.Exists(FileLocations.LevelNameToFilePath("Castle")));
                box.ExecuteOnAccept(); // the player dismisses it
                Assert.True(dlg.isPushed);

                input.text = "Tower";
                dlg.ClickedSaveButton();
                // The window closing is the sign that the save went through.
                Assert.True(Network.N1_Tests.Wait(() => !dlg.isPushed));
                Assert.Equal(1, GameArchive.CountVoxelsFromFile("Tower"));
                Assert.Equal("Tower", SaveLoadManager.active.name);
                Assert.Empty(errs);
            }
            finally { srv.Stop(); LoginManager.user = default; SaveLoadManager.active = null; CameraManager.uiCamera = null; }
        }
    }
}
