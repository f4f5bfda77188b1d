/*
 * Tests the mobile build index against a started GameServer: a row's rating stars, the version
 * picker and the delete confirmation held by MobileBuildIndexWindows, and the jump to a level from
 * its autosave. A second test enters build mode from the lobby and follows the elevation slider
 * and the view and play toggles across the camera, the HUD and the input canvas. Modal makes a
 * filled component on an object with a CanvasGroup, so a window counts as shown or hidden by its
 * alpha; Version also gives each row its five status icons. Dispose stops the server and resets
 * the static state both tests change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.Gameplay.G11_Tests;

namespace Tests.Gameplay
{
    public class G11_BuildHudTests : EngineTest
    {
        /// <summary>
        /// Held in a field so that Dispose can stop the server even when an assertion fails.
        /// </summary>
        GameServer.Server srv;
        static T Modal<T>() where T : Component => Fill(new GameObject(typeof(T).Name, typeof(RectTransform), typeof(CanvasGroup)).AddComponent<T>(), 0);
        static string Text(object o, string f) => Get<TextMeshProUGUI>(o, f).text;
        /// <summary>
        /// The assertions read 1 as shown and 0 as hidden.
        /// </summary>
        static float Alpha(Component c) => c.GetComponent<CanvasGroup>().alpha;
        static LevelVersionElement Version() { var r = Modal<LevelVersionElement>(); Set(r, "statusIcons", Array.ConvertAll(new int[5], _ => new GameObject())); return r; }

        public override void Dispose()
        {
            // Resets every static the tests set, so the next test starts from the early menus with
            // no user, active level or cached records.
            srv?.Stop(); LoginManager.user = default; SaveLoadManager.active = null; PlayerCharacter.localInstance = null; SaveLoadManager.levelRecordCache = new LevelRecord[0];
            GameStateManager.isRestarting = false; NetworkManager.startMode = StartMode.overmap; GameStateManager.gameState = GameState.earlyMenus; base.Dispose();
        }

        // The mobile build index: a row's stars (the aggregate, then my vote), a level's versions, delete behind a confirm.
        [Fact]
        public void G11_BuildIndexRatesPicksVersionsAndDeletes()
        {
            srv = GameServer.Server.Start();
            NetworkManager.startMode = StartMode.overmap; GameStateManager.isRestarting = false; u.BellaRenFirebase.remoteConfigInitialized = false;
            // Connecting and joining room b1 gives the outpost reference below a room to name.
            Photon.Pun.PhotonNetwork.ConnectUsingSettings(); EngineHost.Step();
            Photon.Pun.PhotonNetwork.JoinOrCreateRoom("b1", null, null); EngineHost.Step();
            G1_Tests.Scene(); Add<NetworkManager>().enabled = false;
            SaveLoadManager.active = new LevelRef("Outpost", 1, "b1"); // the browser is opened in an outpost
            var slm = SingleMonoBehaviour<SaveLoadManager>.instance; slm.gameObject.tag = "mobile";
            var me = srv.State.CreatePlayer("Builder"); LoginManager.SetToken(srv.State.NewToken(me), true);
            LoginManager.user = new UserRecord { ugid = me.Ugid, meta = new UserRecord.Meta() };
            string at = GameServer.State.Now();
            var tower = srv.State.Levels[20] = new GameServer.LevelRec { Id = 20, Owner = me.Ugid, Title = "Tower", CreatedAt = at, UpdatedAt = at, ActivatedAt = at, Tags = { "mobile" } };
            // The average of 3.5 lights four stars.
            tower.Ratings[me.Ugid + 1] = 3; tower.Ratings[me.Ugid + 2] = 4; // 7 stars from 2 players: shown as 4
            Directory.CreateDirectory(FileLocations.levelPath); Directory.CreateDirectory(FileLocations.levelBackupPath);
            foreach (var n in new[] { "Tower", "Arch" }) GameArchive.SaveArchive(FileLocations.LevelNameToFilePath(n), new byte[] { 1 }, new GameObject(n), new u.UGWMeta());
            // The backup copy gives Tower an autosave version.
            File.Copy(FileLocations.LevelNameToFilePath("Tower"), FileLocations.LevelNameToBackupFilePath("Tower")); // an autosave
            EngineHost.RegisterResource("Data/Templates/Colors", new TextAsset("[]"));
            // The private static color map is reset through reflection, so it is not left over
            // from an earlier test.
            typeof(ColorManager).GetField("m_colorMap", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
            // The level list is fetched into the cache before the index is built, so Tower has its
            // server record.
            bool ok = false; slm.LoadLevelsFromServerCoroutine(false, () => ok = true);
            Assert.True(Network.N1_Tests.Wait(() => ok));
            var errs = Errors();
            SingleMonoBehaviour<MobileBuildIndexWindows>.instance = null; var wins = Add<MobileBuildIndexWindows>();
            wins.confirmDelete = Modal<MobileConfirmDelete>(); wins.selectModal = Modal<BuildIndexSelectModal>(); wins.versionSelect = Modal<MobileLevelVersionSelect>();
            var versions = new[] { Version(), Version(), Version() }; var autosave = Version();
            Set(wins.versionSelect, "levelElements", versions); Set(wins.versionSelect, "autosaveElement", autosave);
            var row = IndexRow(); // the row prefab with its five rating stars
            var rating = new GameObject("rating", typeof(RectTransform)).AddComponent<DaldatecRatingController>(); rating.transform.SetParent(row.transform);
            Set(rating, "ratingStars", Array.ConvertAll(new int[5], _ => { var s = new GameObject("star").AddComponent<Button>(); s.targetGraphic = s.gameObject.AddComponent<Image>(); s.transform.SetParent(rating.transform); return s; }));
            Set(row.GetComponent<BuildIndexElement>(), "daldatecRating", rating);
            // The index is filled and given its row prefab while inactive, then activated.
            SingleWindow<BuildIndexController>.instance = null; var go = new GameObject("index", typeof(RectTransform)); go.SetActive(false);
            var index = G1_Tests.Fill(go.AddComponent<BuildIndexController>());
            Set(index.gridView, "elementPrefab", row); index.gridView.gameObject.SetActive(true); go.SetActive(true);
            BuildIndexElement[] Rows() => index.gridView.MenuItems.Where(r => r.activeSelf).Select(r => r.GetComponent<BuildIndexElement>()).ToArray();
            BuildIndexElement Row(string t) => Rows().Single(e => Text(e, "title") == t);

            var stars = Get<Button[]>(Get<DaldatecRatingController>(Row("Tower"), "daldatecRating"), "ratingStars");
            // Four cyan and one white: the aggregate before any vote of mine.
            Assert.Equal(new[] { Color.cyan, Color.cyan, Color.cyan, Color.cyan, Color.white }, stars.Select(s => s.targetGraphic.color));
            stars[4].onClick.Invoke(); // five stars from me: the stars locked until the server answers
            Assert.False(stars[0].interactable);
            // The stars become interactable again once the server has answered.
            Assert.True(Network.N1_Tests.Wait(() => stars[0].interactable));
            Assert.All(stars, s => Assert.Equal(Color.green, s.targetGraphic.color)); // my own vote, in the player colour
            // The server has stored my vote of five under my ugid.
            Assert.Equal(5, tower.Ratings[me.Ugid]);

            Row("Tower").OpenSelectModal(); wins.selectModal.Build(); // published, on this device and autosaved: pick a version
            // Two of the three version rows are shown, for the published record and the local
            // file.
            Assert.Equal(new[] { "Published", "In Progress" }, versions.Where(v => v.gameObject.activeSelf).Select(v => Text(v, "statusLabel")));
            // The autosave row names the level, and picking the level marked it as loaded with a
            // backup.
            Assert.True(Text(autosave, "levelName") == "[autosave] Tower" && slm.loadedWithBackup);
            Row("Arch").OpenSelectModal(); wins.selectModal.Delete(); // only on this device: deleted after the confirm
            // Delete first shows the confirmation instead of deleting.
            Assert.Equal(1f, Alpha(wins.confirmDelete));
            wins.confirmDelete.yesButton.onClick.Invoke();
            Assert.False(File.Exists(FileLocations.LevelNameToFilePath("Arch")));
            Assert.Equal(new[] { "Tower" }, Rows().Select(e => Text(e, "title"))); // off the list at once
            // After the confirm, the confirmation, the select modal and the version picker are all
            // hidden.
            Assert.Equal(0f, Alpha(wins.confirmDelete) + Alpha(wins.selectModal) + Alpha(wins.versionSelect));
            index.FilterAllQuirks();
            Assert.Equal(new[] { "Tower" }, Rows().Select(e => Text(e, "title")));

            autosave.Submit(); // building from the autosave: off to the level, loaded from its backup
            EngineHost.Step(5);
            // The network manager is set to go from the menu to Tower's backup in construction.
            Assert.Equal((StartMode.menuToLevel, "Tower", true, true), (NetworkManager.startMode, NetworkManager.MenuToLevelRef.name, NetworkManager.menuToLevelIsBackup, NetworkManager.menuToLevelIsConstruction));
            Assert.Empty(errs);
            // The exit routine that the submit started is stopped, as the test ends without
            // reaching the level.
            Get<EvviNex.TRoutines.TRoutine>(SingleMonoBehaviour<GameStateManager>.instance, "exitToLevelTRoutine").Stop();
        }

        // From the lobby into build: first person, build controls, height slider; the view toggle goes birds-eye and
        // back, the play toggle to playing (game HUD back, build controls and grid off) and back.
        [Fact]
        public void G11_EnterBuildInFirstPersonThenTheTogglesSwitchViewAndPlay()
        {
            // The red block is owned and unlocked at level 1, so the palette can offer it.
            var red = MetaOf(VoxelType.blockRed, 5); red.owned = true; red.unlockLevel = 1; Set(red, "friendlyId", "r"); Prefabs(VoxelType.blockRed);
            G9_Tests.GizmoData();
            BuildScene();
            var gsm = SingleMonoBehaviour<GameStateManager>.instance; gsm.constructionObject = ConstructionGameStateManager.instance.gameObject;
            G1_Tests.Fill(gsm).groundPlaneConstruction.material = new Material((Shader)null);
            Add<DebrisHandler>(); Add<NetworkManager>().enabled = false;
            SingleWindow<BuildModeMenuController>.instance = null; G1_Tests.Window<BuildModeMenuController>();
            LoginManager.user = new UserRecord { ugid = 5, meta = new UserRecord.Meta() };
            SingleMonoBehaviour<MusicManager>.instance = null; Add<MusicManager>();
            SingleMonoBehaviour<SplashScreen>.instance = null; G1_Tests.Place<SplashScreen>(null, new GameObject("SplashCanvas", typeof(Canvas)).transform);
            // The HUD's container is what the assertions watch to see the game HUD shown or
            // hidden.
            HUDBehaviour<HUDBase>.instance = null; var hud = Get<GameObject>(Get<object>(G1_Tests.Place<HUDBase>(), "_components"), "container");
            SingleMonoBehaviour<MobileInputCanvasController>.instance = null; var inputs = G1_Tests.Place<MobileInputCanvasController>();
            SingleMonoBehaviour<ElevationSliderController>.instance = null; var elev = G1_Tests.Place<ElevationSliderController>();
            Palette(new List<BuildToolItemMetadata> { red }, red, red, red, red); // the palette build mode opens
            var mcc = MobileConstructionController.instance;
            // The slider gets a maximum of 40 and is wired to the construction controller, so
            // moving it reaches OnSliderChange.
            var slider = Get<Slider>(elev, "elevationSlider"); slider.maxValue = 40; slider.onValueChanged.AddListener(mcc.OnSliderChange);
            // The view toggle is placed under the controller's build-mode toggle object.
            var view = G1_Tests.Fill(new GameObject("view", typeof(RectTransform)).AddComponent<BuildModeToggle>());
            view.transform.SetParent(Get<GameObject>(mcc, "buildModeToggle").transform);
            var me = new GameObject("me"); me.SetActive(false); (PlayerCharacter.localInstance = me.AddComponent<PlayerCharacter>()).tr = me.transform; // my avatar, asleep
            var errs = Errors();
            GameStateManager.gameState = GameState.lobby; SaveLoadManager.active = new LevelRef("Tower", 0); // my level's lobby
            BuildTopBar.instance.UE_EnterBuildMode();
            EngineHost.Step(2);
            // Entering build mode puts the player in construction, with the birds-eye view off and
            // the camera in first person.
            Assert.True(GameStateManager.isStateConstruction && !view.IsOn && !CameraManager.isThirdPerson); // in first person
            // The construction controls are shown and the game HUD is hidden.
            Assert.True(inputs.constructionControls.activeSelf && !hud.activeSelf);
            Assert.Equal((14f, "14"), (slider.value, Text(elev, "elevationLabel")));
            slider.value = 7.2f; // dragged: snapped to the 2-unit grid, the label counts from the floor; the camera follows the finger
            // 7.2 snaps to 8 on the slider, while the camera height stays at the dragged 7.2.
            Assert.Equal((8f, "6", 7.2f), (slider.value, Text(elev, "elevationLabel"), (float)Math.Round(CameraManager.instance.transform.position.y, 3)));

            view.ToggleBuildMode(); // the birds-eye button
            // The birds-eye button turns the toggle on and the camera to third person.
            Assert.True(view.IsOn && CameraManager.isThirdPerson);
            view.ToggleBuildMode(); view.UE_ToggleBuildPlayMode(); // back in first person, then play
            // Playing brings the HUD back and turns off the construction controls and the
            // construction ground plane.
            Assert.True(view.IsOn && hud.activeSelf && !inputs.constructionControls.activeSelf && !gsm.groundPlaneConstruction.enabled);
            view.UE_ToggleBuildPlayMode();
            // Toggling play again restores the build controls and the ground plane and hides the
            // HUD.
            Assert.True(!view.IsOn && !hud.activeSelf && inputs.constructionControls.activeSelf && gsm.groundPlaneConstruction.enabled);
            Assert.Empty(errs);
        }
    }
}
