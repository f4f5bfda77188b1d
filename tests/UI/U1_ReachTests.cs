using UnityEngine;
using Xunit;
using G1 = Tests.Gameplay.G1_Tests;

namespace Tests.UI
{
    public class U1_ReachTests : EngineTest
    {
        // The map's quick menu opens the gallery over the closed map: on showing, it hides its level info panel.
        [Fact]
        public void U2_QuickMenuOpensTheGallery()
        {
            SingleWindow<GalleryMenuController>.instance = null; PersistantSingletonMonobehaviour<OvermapManager>.instance = null; PersistantSingletonMonobehaviour<QuickMenuHelper>.instance = null; WindowManager.stack.Clear();
            var gallery = G1.Window<GalleryMenuController>(2);
            var info = Get<LevelInfoPanel>(gallery, "levelInfoPanel"); info.gameObject.SetActive(true);
            var srv = GameServer.Server.Start(); SaveLoadManager.levelRecordCache = null;
            try
            {
                Add<QuickMenuHelper>().UE_ShowGallery();
                EngineHost.Step(2);
                Assert.True(gallery.IsOpen && gallery.gameObject.activeSelf && !info.gameObject.activeSelf);
                Assert.True(Network.N1_Tests.Wait(() => SaveLoadManager.levelRecordCache != null)); // it asks for the published levels
            }
            finally { srv.Stop(); }
        }

        // Play on the gallery's level info panel: every row's play panel is hidden, then the level's play action runs.
        [Fact]
        public void U2_GalleryInfoPanelPlayHidesTheRowPanels()
        {
            SingleWindow<GalleryMenuController>.instance = null;
            var gallery = G1.Window<GalleryMenuController>(2);
            var row = G1.Fill(new GameObject("row").AddComponent<PlayIndexElement>(), 0); row.transform.SetParent(gallery.transform);
            var info = Get<LevelInfoPanel>(gallery, "levelInfoPanel"); bool played = false;
            Set(info, "onSubmit", (System.Action)(() => played = true)); // as its Setup for the chosen row hands it
            info.Submit();
            Assert.True(played && !Get<GameObject>(row, "playInfoPanel").activeSelf);
        }

        // The media admin tool's touch toggle: while on, a marker follows the pressed pointer; off, it stays hidden.
        [Fact]
        public void U5_MediaToolMarksTouchesWhileOn()
        {
            SingleMonoBehaviour<TouchIndicator>.instance = null;
            var marker = new GameObject("marker", typeof(RectTransform)).GetComponent<RectTransform>();
            G1.Place<TouchIndicator>(t => Set(t, "marker", marker));
            var tool = G1.Place<MediaAdminTool>(); var check = Get<GameObject>(Get<object>(tool, "_components"), "toggleTouchIndication"); check.SetActive(false); // off, as the scene starts
            try
            {
                tool.UE_ToggleTouchIndication();
                Assert.True(check.activeSelf);
                Input.mousePosition = new Vector3(40, 60, 0); Input.SetMouseButton(0, true); EngineHost.Step();
                Assert.True(marker.gameObject.activeSelf); Assert.Equal(new Vector3(40, 60, 0), marker.position);
                Input.SetMouseButton(0, false); EngineHost.Step();
                Assert.False(marker.gameObject.activeSelf);
                tool.UE_ToggleTouchIndication(); Input.SetMouseButton(0, true); EngineHost.Step();
                Assert.False(marker.gameObject.activeSelf);
            }
            finally { Input.SetMouseButton(0, false); }
        }

        // A build index row's notice button shows the row's notice.
        [Fact]
        public void G10_BuildRowShowsItsNotice()
        {
            var row = G1.Fill(Add<BuildIndexElement>(), 0);
            var note = new GameObject("note").AddComponent<ElementNotification>(); note.gameObject.SetActive(false);
            var label = new GameObject("label").AddComponent<TMPro.TextMeshProUGUI>(); Set(note, "label", label); Set(row, "elementNotification", note);
            row.Notification();
            Assert.True(note.gameObject.activeSelf); Assert.Equal("hello", label.text);
        }

        // The build HUD's block counter: shown, it reads the limit and fills its meter with the blocks left.
        [Fact]
        public void G11_BlockCounterFillsItsMeter()
        {
            SingleMonoBehaviour<SaveLoadManager>.instance = null; SingleMonoBehaviour<ConstructionGameStateManager>.instance = null;
            var fill = new GameObject("meter").AddComponent<UnityEngine.UI.Image>(); fill.fillAmount = 0;
            var meter = fill.gameObject.AddComponent<MeterFill>();
            var label = new GameObject("label").AddComponent<TMPro.TextMeshProUGUI>();
            G1.Place<BlockCountController>(c => { Set(c, "blockCountMeter", meter); Set(c, "blockCountLabel", label); });
            EngineHost.Step();
            Assert.Equal(1f, fill.fillAmount); Assert.Equal("9000 / 9000", label.text); // none placed of the 9000
        }
    }
}
