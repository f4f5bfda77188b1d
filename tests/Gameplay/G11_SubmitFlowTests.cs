/*
 * Follows a saved level from the build menu's submit button through the submission window and the
 * server's review states. A level saved while the game mode is destruction is refused with a
 * 'Sandbox' message. After a death match save, the window offers the upload and the server accepts
 * it. Reopening the window then shows the pending status, with the confirm dialog only while the
 * level file still exists. Once the server marks the level activated and the client reloads its
 * level records, an update is offered instead. Finally, the menu's save button writes the file and
 * disables itself, and leaving after a later backup asks whether to save.
 */
using System.IO;
using UnityEngine;
using Xunit;
using static Tests.Gameplay.G11_Tests;

namespace Tests.Gameplay
{
    public class G11_SubmitFlowTests : EngineTest
    {
        [Fact]
        public void G11_BuildMenuSubmitsTheSavedLevelAndTheWindowFollowsItsReview()
        {
            var red = MetaOf(VoxelType.blockRed, 5);
            Prefabs(VoxelType.blockRed);
            // Started outside the try so the finally can stop it; every later touch of srv.State
            // holds its lock.
            var srv = GameServer.Server.Start();
            try
            {
                GameServer.PlayerRec me;
                lock (srv.State) { me = srv.State.CreatePlayer("Builder"); LoginManager.SetToken(srv.State.NewToken(me), true); }
                LoginManager.user = new UserRecord { ugid = me.Ugid, meta = new UserRecord.Meta { FirstTimeUserExperience = new[] { "NUE6" } } };
                LoginManager.player = new ServerPlayer { ugid = me.Ugid, approved = true, meta = new ServerPlayer.Meta(), states = new int[0] }; // no consent gate
                var qp = BuildScene();
                qp.SetQuickItems(new[] { red }); qp.SelectQuickItemByIndex(0);
                MobileConstructionController.instance.UE_PaintButtonAction();
                Add<u.Server>(); Add<StatisticsManager>().enabled = false; CameraManager.uiCamera = Add<Camera>();
                var slm = Add<SaveLoadManager>(); slm.gameObject.tag = "mobile";
                // An empty level cache means the client knows of no server levels, so the name
                // "Tower" is free.
                SaveLoadManager.levelRecordCache = new LevelRecord[0];
                Directory.CreateDirectory(FileLocations.levelPath);
                SaveLoadManager.active = new LevelRef("Tower", 0);
                ScoreManager.gameMode = GameMode.destruction;
                // Writes the level while the mode is destruction. Before the retry, the mode is
                // changed and the file saved again.
                slm.SaveLevelToFile("Tower"); // saved as a sandbox
                WindowManager.stack.Clear(); SingleWindow<ModalWindow>.instance = null; SingleModalContent<DialogBox>.instance = null;
                // A YoungUserProtectionManager instance is set here and cleared again in the
                // finally.
                SingleWindow<YoungUserProtectionManager>.instance = new GameObject("gate").AddComponent<YoungUserProtectionManager>();
                SingleWindow<MobileSubmissionController>.instance = null; SingleWindow<BuildModeMenuController>.instance = null;
                SingleWindow<LevelUpScreen>.instance = null; Ui<LevelUpScreen>().gameObject.SetActive(false); Ui<ModalWindow>(1).gameObject.SetActive(false);
                var box = Ui<DialogBox>(); box.gameObject.SetActive(false);
                var sub = Ui<MobileSubmissionController>();
                // All five dialogs start hidden, so each activeSelf check reflects only what the
                // window turned on.
                foreach (var d in new[] { sub.confirmDialog, sub.successDialog, sub.errorDialog, sub.statusDialog, sub.updateDialog }) d.SetActive(false);
                var errs = Errors();
                var menu = new GameObject("menu", typeof(RectTransform)); menu.SetActive(false);
                // The menu object is inactive while the controller is filled and only activated
                // once it has its fields.
                var bmm = Fill(menu.AddComponent<BuildModeMenuController>(), 0);
                var save = new GameObject("save", typeof(RectTransform), typeof(UnityEngine.UI.Button)).GetComponent<UnityEngine.UI.Button>();
                bmm.saveLabel.transform.SetParent(save.transform); // its button
                menu.SetActive(true);

                // This refusal is shown at once, so the dialog is checked without waiting.
                bmm.OnClickSubmit(); // a sandbox level is refused
                Assert.True(box.isOpen);
                Assert.Contains("'Sandbox'", Get<TMPro.TextMeshProUGUI>(box, "messageField").text);
                box.ExecuteOnAccept();
                ScoreManager.gameMode = GameMode.death_match;
                slm.SaveLevelToFile("Tower");

                bmm.OnClickSubmit(); // the name is free: saved again, the window offers the upload
                // The window opens only after an exchange with the server, so the test polls for
                // it.
                Assert.True(Network.N1_Tests.Wait(() => sub.isPushed));
                Assert.True(sub.confirmDialog.activeSelf);
                Assert.Equal("You've selected \"Tower\" for upload", sub.confirmHeader.text);
                sub.Submit();
                // Success shows only once the server has taken the upload.
                Assert.True(Network.N1_Tests.Wait(() => sub.successDialog.activeSelf));
                sub.Close();

                // Opens the window again and requires it to be pushed before its dialogs are
                // checked.
                void Reopen() { sub.Open(); Assert.True(sub.isPushed); }
                Reopen(); // pending, its file still here: may be sent again
                Assert.Equal("Review is Pending", sub.statusBody.text);
                Assert.True(sub.confirmDialog.activeSelf);
                sub.Close();
                // Deleting the level file is what removes the offer to send it again.
                File.Delete(FileLocations.LevelNameToFilePath("Tower"));
                Reopen(); // pending and no file: the status only
                Assert.True(sub.statusDialog.activeSelf && !sub.confirmDialog.activeSelf);
                sub.Close();

                // Setting ActivatedAt on every server level marks them approved. The client only
                // learns of this through the reload that follows.
                lock (srv.State) foreach (var l in srv.State.Levels.Values) l.ActivatedAt = GameServer.State.Now(); // approved
                bool done = false;
                slm.LoadLevelsFromServerCoroutine(false, () => done = true);
                Assert.True(Network.N1_Tests.Wait(() => done));
                Reopen(); // published: an update is offered
                Assert.True(sub.updateDialog.activeSelf);
                // Only the start of the header is checked, because the rest carries the activation
                // time taken from GameServer.State.Now().
                Assert.StartsWith("\"Tower\" was published on ", sub.updateHeader.text);
                sub.Close();

                bmm.SaveLevel(); // the menu's save button: written again, then greyed out
                // The save rewrites the file, which still holds the one painted block.
                Assert.Equal(1, GameArchive.CountVoxelsFromFile("Tower"));
                Assert.Equal("Save Complete", bmm.saveLabel.text);
                Assert.False(save.interactable);
                // The backup counts as an unsaved edit, which is why leaving brings up the prompt.
                slm.SaveLevelBackup(); // an edit since
                bmm.ExitToIndex(); // leaving asks first
                Assert.True(box.isOpen);
                Assert.Equal("Save changes to your DALDATEC before exiting?", Get<TMPro.TextMeshProUGUI>(box, "messageField").text);
                Assert.Empty(errs);
            }
            finally { srv.Stop(); SingleWindow<YoungUserProtectionManager>.instance = null; LoginManager.user = default; LoginManager.player = null; SaveLoadManager.active = null; SaveLoadManager.levelRecordCache = new LevelRecord[0]; CameraManager.uiCamera = null; }
        }
    }
}
