/*
 * Builds radial build tools by hand from prefabs, palettes and hub components, then checks which
 * palette is current, which slices it holds and what a touch selects. The first test drives
 * MobileBuildToolController through a palette toggle whose persistent listeners call TouchPalettes
 * and OnToggle, and a touch-pad direction picks a block by way of each slice's pointer-enter
 * event. The second drives BuildToolController with two palettes already in the hierarchy, and
 * checks that after Refresh, opening and paging leave only the paged-to palette active.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

namespace Tests.Gameplay
{
    public class G11_BuildToolTests : EngineTest
    {
        [Fact]
        public void G11_RadialBuildToolBuildsItsSlicesAndPicksTheBlock()
        {
            var red = G11_Tests.MetaOf(VoxelType.blockRed, 5); var blue = G11_Tests.MetaOf(VoxelType.blockBlue, 3);
            // The labels become the slice names checked below.
            red.SetLabel("Red"); blue.SetLabel("Blue");
            G11_Tests.Prefabs(VoxelType.blockRed, VoxelType.blockBlue);
            G11_Tests.BuildScene();
            var errs = G11_Tests.Errors();
            SingleMonoBehaviour<UIManager>.instance = null; Add<UIManager>();
            // The slice prefab: its pointer-enter event calls the item's OnSelect (the radial menu fakes pointer enter).
            var slice = EngineHost.CreatePrefab("slice", typeof(RectTransform), typeof(RadialMenuItem), typeof(BuildToolItem), typeof(OnPointerEnterHandler));
            G11_Tests.Fill(slice.GetComponent<BuildToolItem>(), 0);
            var enter = slice.GetComponent<OnPointerEnterHandler>().onPointerEnter = new UnityEvent();
            // A persistent listener is part of the prefab, so every slice made from it carries the
            // call to OnSelect.
            enter.AddPersistentListener(slice.GetComponent<BuildToolItem>(), "OnSelect", PersistentListenerMode.Void);
            var layout = EngineHost.CreatePrefab("radial", typeof(RectTransform), typeof(RadialMenu), typeof(MobileBuildPalette));
            var blocks = ScriptableObject.CreateInstance<BuildToolPalette>();
            blocks.title = "Blocks"; blocks.metadataList = new List<BuildToolItemMetadata> { red, null, blue }; // a slot left empty is skipped
            var none = ScriptableObject.CreateInstance<BuildToolPalette>(); none.metadataList = new List<BuildToolItemMetadata>();
            // The empty palette comes first, so dropping it makes Blocks the palette that opens.
            var set = ScriptableObject.CreateInstance<BuildToolPaletteCollection>(); set.buildPalettes = new[] { none, blocks };

            SingleMonoBehaviour<MobileBuildToolController>.instance = null;
            var go = new GameObject("buildTool", typeof(RectTransform)); go.SetActive(false);
            var tool = go.AddComponent<MobileBuildToolController>();
            var hubGo = new GameObject("hub"); hubGo.SetActive(false); // shown with the radial menu
            var hub = hubGo.AddComponent<BuildToolHub>();
            hub.components = new BuildToolHubComponents { title = new GameObject("t").AddComponent<TMPro.TextMeshProUGUI>(), category = new GameObject("c").AddComponent<TMPro.TextMeshProUGUI>() };
            tool.components = new BuildToolComponents { palettes = new GameObject("palettes"), arrows = new GameObject("arrows"), hubPC = hub };
            // The tool builds its radial layout from the MobileBuildPalette prefab and its slices
            // from the slice prefab.
            tool.paletteCollection = set; tool.buildLayoutPrefab = layout.GetComponent<MobileBuildPalette>(); tool.prefabs = new BuildToolPrefabs { ItemPrefab = slice };
            go.SetActive(true); // wakes, then hides itself until the build HUD shows it
            // The palette toggle of the build HUD: it builds the palettes once and holds the radial menu open.
            var toggle = new GameObject("paletteToggle", typeof(RectTransform), typeof(Toggle), typeof(MobilePaletteToggle)).GetComponent<Toggle>();
            toggle.onValueChanged.AddPersistentListener(tool, "TouchPalettes", PersistentListenerMode.Void);
            toggle.onValueChanged.AddPersistentListener(toggle.GetComponent<MobilePaletteToggle>(), "OnToggle");
            // The tool hid itself on waking, so it is shown again here, as the build HUD would do.
            tool.gameObject.SetActive(true);
            EngineHost.Step();
            // Turning the toggle on fires both listeners: the palettes are built and the radial
            // menu held open.
            toggle.isOn = true;
            EngineHost.Step(2);

            Assert.True(tool.IsOn);
            var radial = tool.currentPalette; // the empty palette was dropped
            Assert.True(radial.gameObject.activeSelf);
            Assert.Equal("Blocks", tool.components.hub.title);
            // The null slot is skipped, so Blocks yields two slices in list order.
            Assert.Equal(new[] { "Red", "Blue" }, radial.items.ConvertAll(i => i.name));
            // Each slice is bound to its block.
            Assert.All(radial.items, i => Assert.NotNull(i.block));

            // Blue is the second of two slices and lies below.
            radial.radialMenu.OnTouchPadTouch(new TouchPadEventData(null, new Vector2(0, -1))); // the lower slice
            Assert.Equal(VoxelType.blockBlue, ConstructionManager.selectedConstructionType);
            radial.radialMenu.OnTouchPadTouch(new TouchPadEventData(null, new Vector2(0, 1)));
            Assert.Equal(VoxelType.blockRed, ConstructionManager.selectedConstructionType);
            // The upper touch selects the first slice's radial item.
            Assert.Same(radial.items[0].radial, radial.radialMenu.selectedItem);
            // Any logged error is put in the failure message.
            Assert.True(errs.Count == 0, string.Join("\n", errs));
        }

        [Fact]
        public void G11_PagingAfterARefreshClosesTheFirstPalette()
        {
            var red = G11_Tests.MetaOf(VoxelType.blockRed, 5);
            G11_Tests.Prefabs(VoxelType.blockRed);
            G11_Tests.BuildScene();
            var errs = G11_Tests.Errors();
            SingleMonoBehaviour<UIManager>.instance = null; Add<UIManager>();
            // A fresh SaveLoadManager and a logged-in user are set up, and the finally block
            // clears the user again.
            SingleMonoBehaviour<SaveLoadManager>.instance = null; Add<SaveLoadManager>();
            LoginManager.user = new UserRecord { ugid = 1, meta = new UserRecord.Meta() };
            try
            {
                // the slice prefab and hub the palettes take from the scene's mobile build tool
                var slice = EngineHost.CreatePrefab("slice", typeof(RectTransform), typeof(RadialMenuItem), typeof(BuildToolItem));
                G11_Tests.Fill(slice.GetComponent<BuildToolItem>(), 0);
                var hubGo = new GameObject("hub"); hubGo.SetActive(false); // shown with the radial menu
                var hub = hubGo.AddComponent<BuildToolHub>();
                hub.components = new BuildToolHubComponents { title = new GameObject("t").AddComponent<TMPro.TextMeshProUGUI>(), category = new GameObject("c").AddComponent<TMPro.TextMeshProUGUI>() };
                var mobile = new GameObject("mobileTool", typeof(RectTransform)); mobile.SetActive(false);
                // Set as the single mobile build tool, so that the palettes find the slice prefab
                // and hub through it.
                var mt = SingleMonoBehaviour<MobileBuildToolController>.instance = mobile.AddComponent<MobileBuildToolController>();
                mt.prefabs = new BuildToolPrefabs { ItemPrefab = slice }; mt.components = new BuildToolComponents { hubPC = hub };
                // the radial build tool with two palettes of one block each
                var palettes = new GameObject("palettes");
                // Each palette holds only the red block and sits under the shared palettes object
                // the tool is given.
                BuildPalette Palette(string title)
                {
                    var p = new GameObject(title, typeof(RectTransform), typeof(RadialMenu), typeof(BuildPalette)).GetComponent<BuildPalette>();
                    p.title = title; p.metadataList = new List<BuildToolItemMetadata> { red };
                    p.transform.SetParent(palettes.transform);
                    return p;
                }
                var first = Palette("First"); var second = Palette("Second");
                SingleMonoBehaviour<BuildToolController>.instance = null;
                var go = new GameObject("buildToolPC", typeof(RectTransform)); go.SetActive(false);
                var tool = go.AddComponent<BuildToolController>();
                tool.components = new BuildToolComponents { palettes = palettes, arrows = new GameObject("arrows"), hubPC = hub };
                go.SetActive(true);
                // Five frames let the tool wake and settle on the first palette.
                EngineHost.Step(5);
                Assert.Same(first, tool.currentPalette);
                tool.Refresh(); // the palettes are rebuilt and the first is current again
                EngineHost.Step(5);
                // Opening shows the current palette, which is first again.
                tool.Open();
                Assert.True(first.gameObject.activeSelf);
                // Paging moves on to the second palette.
                tool.OpenNextMenu();
                Assert.Same(second, tool.currentPalette);
                Assert.True(second.gameObject.activeSelf);
                Assert.False(first.gameObject.activeSelf); // only the paged-to palette is shown
                Assert.True(errs.Count == 0, string.Join("\n", errs));
            }
            finally { LoginManager.user = default; }
        }
    }
}
