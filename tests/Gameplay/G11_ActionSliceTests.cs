/*
 * Runs the radial build-tool palette through its four action slices inside the engine host. The
 * test builds a construction scene holding two red blocks. It then assembles a slice prefab and a
 * palette of four action metadata entries, each carrying a prefab of one action type, and opens
 * the palette the way the HUD toggle does. Slices are picked by touch direction and by Ctrl
 * shortcuts. After each step the test checks the block count, the undo and redo counters on the
 * selection state manager, rotate mode, and the start of a selection. The helpers always step the
 * engine after their input so the effects are visible to the next assertion.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static Tests.Gameplay.G11_Tests;

namespace Tests.Gameplay
{
    public class G11_ActionSliceTests : EngineTest
    {
        /// <summary>
        /// Sets the label by its private field name and gives the metadata a fresh prefab carrying
        /// a component of type T, so the slice built from it runs that action.
        /// </summary>
        static BuildToolActionMetadata Action<T>(string label) where T : BuildToolAction
        {
            var m = ScriptableObject.CreateInstance<BuildToolActionMetadata>();
            Set(m, "m_label", label);
            m.actionPrefab = EngineHost.CreatePrefab(label, typeof(T));
            return m;
        }

        /// <summary>
        /// The touch position is a direction on the pad, so (0, 1) picks the first item in the up,
        /// right, down, left order. Touch and release use the same event data, so the release
        /// happens on the touched slice, and the two steps give the action time to run.
        /// </summary>
        static void Touch(RadialMenu radial, float x, float y)
        {
            var d = new TouchPadEventData(null, new Vector2(x, y));
            radial.OnTouchPadTouch(d); radial.OnTouchPadUp(d); // touch a slice, then release the pad
            EngineHost.Step(2);
        }

        /// <summary>
        /// Holds Control and the key for one frame, then releases both and steps again, so each
        /// call is one full press and release spread over two frames.
        /// </summary>
        static void Keys(KeyCode k)
        {
            Input.SetKey(KeyCode.LeftControl, true); Input.SetKey(k, true);
            EngineHost.Step();
            Input.SetKey(k, false); Input.SetKey(KeyCode.LeftControl, false);
            EngineHost.Step();
        }

        [Fact]
        public void G11_ActionSlicesUndoRedoRotateAndStartASelection()
        {
            var red = MetaOf(VoxelType.blockRed, 5);
            Prefabs(VoxelType.blockRed);
            var qp = BuildScene();
            var mcc = MobileConstructionController.instance;
            var errs = Errors();
            // Clears the singleton first so the instance the code sees is the UIManager added
            // here.
            SingleMonoBehaviour<UIManager>.instance = null; Add<UIManager>();
            qp.SetQuickItems(new[] { red }); qp.SelectQuickItemByIndex(0);
            // Two paints leave two blocks, so both undo and redo have a block to change.
            mcc.UE_PaintButtonAction(); mcc.UE_PaintButtonAction();

            // The slice prefab: its fill, stroke and the holder the action is placed under are its children.
            var slice = EngineHost.CreatePrefab("slice", typeof(RectTransform), typeof(RadialMenuItem), typeof(BuildToolItem));
            // Each child keeps its local layout because worldPositionStays is false.
            GameObject Child(string n) { var g = new GameObject(n, typeof(RectTransform)); g.transform.SetParent(slice.transform, false); return g; }
            slice.GetComponent<BuildToolItem>().components = new BuildToolItemComponents
            { block = Child("block"), sliceFill = Child("fill").AddComponent<PolygonGraphicFill>(), sliceStroke = Child("stroke").AddComponent<PolygonGraphicStroke>() };
            var layout = EngineHost.CreatePrefab("radial", typeof(RectTransform), typeof(RadialMenu), typeof(MobileBuildPalette));
            var tools = ScriptableObject.CreateInstance<BuildToolPalette>();
            tools.title = "Tools"; // up, right, down, left
            tools.metadataList = new List<BuildToolItemMetadata> { Action<BuildToolActionUndo>("Undo"), Action<BuildToolActionRedo>("Redo"), Action<BuildToolActionRotate>("Rotate"), Action<BuildToolActionClear>("Clear") };
            var set = ScriptableObject.CreateInstance<BuildToolPaletteCollection>(); set.buildPalettes = new[] { tools };
            SingleMonoBehaviour<MobileBuildToolController>.instance = null;
            // The object stays inactive while its references are assigned, so Unity runs the
            // controller's Awake only after everything is wired; the hub below is built the same
            // way.
            var go = new GameObject("buildTool", typeof(RectTransform)); go.SetActive(false);
            var tool = go.AddComponent<MobileBuildToolController>();
            var hubGo = new GameObject("hub"); hubGo.SetActive(false);
            var hub = hubGo.AddComponent<BuildToolHub>();
            hub.components = new BuildToolHubComponents { title = new GameObject("t").AddComponent<TMPro.TextMeshProUGUI>(), category = new GameObject("c").AddComponent<TMPro.TextMeshProUGUI>() };
            tool.components = new BuildToolComponents { palettes = new GameObject("palettes"), arrows = new GameObject("arrows"), hubPC = hub };
            tool.paletteCollection = set; tool.buildLayoutPrefab = layout.GetComponent<MobileBuildPalette>(); tool.prefabs = new BuildToolPrefabs { ItemPrefab = slice };
            go.SetActive(true);
            tool.gameObject.SetActive(true);
            tool.TouchPalettes(); tool.SetPaletteOpen(true); // what the HUD's palette toggle does
            EngineHost.Step(2);
            var radial = tool.currentPalette.radialMenu;
            Assert.True(tool.IsOn);
            // The palette holds only action metadata, so no item may be a block.
            Assert.All(tool.currentPalette.items, i => Assert.True(i.isAction && !i.isBlock));

            // Zeroing the counters means the tuples below count only the steps in this test.
            var ssm = SelectionStateManager.instance; ssm.undos = ssm.redos = 0;
            Touch(radial, 0, 1); // undo
            Assert.Single(Blocks());
            Touch(radial, 1, 0); // redo
            Assert.Equal(2, Blocks().Length);
            Assert.Equal((1, 1), (ssm.undos, ssm.redos));
            Assert.True(tool.IsOn); // action slices keep the palette open
            Keys(KeyCode.Z); // Ctrl+Z reaches the undo slice's action
            Assert.Single(Blocks());
            Keys(KeyCode.Y);
            Assert.Equal(2, Blocks().Length);
            // Trace: undo slice (1,0), redo slice (1,1), Ctrl+Z (2,1), Ctrl+Y (2,2), and this
            // Ctrl+Y leaves it at (2,2).
            Keys(KeyCode.Y); // nothing left to redo: not counted
            Assert.Equal((2, 2), (ssm.undos, ssm.redos));
            Keys(KeyCode.Z); mcc.UE_PaintButtonAction(); // undone, then a new block: the redo is dropped
            Keys(KeyCode.Y);
            // Ctrl+Z raises undos to 3, the paint refills the level to two blocks, and the last
            // Ctrl+Y finds nothing to redo.
            Assert.Equal((3, 2), (ssm.undos, ssm.redos));
            Assert.Equal(2, Blocks().Length);

            tool.SetPaletteOpen(false); // the toggle off: closed; then the wand key holds it open (PC)
            EngineHost.Step();
            Assert.False(tool.IsOn);
            // Mouse button 1 serves as the wand key here.
            Input.SetMouseButton(1, true);
            EngineHost.Step();
            Assert.True(tool.IsOn);
            // (0, -1) is the third item, Rotate.
            Touch(radial, 0, -1); // rotate: closes the tool, drops the held block
            Assert.False(tool.IsOn); // stays closed while the wand key is still held
            Assert.True(ConstructionManager.isInRotateMode);
            Assert.Equal(VoxelType.invalid, ConstructionManager.selectedConstructionType);
            Input.SetMouseButton(1, false);
            EngineHost.Step();

            // Rotate dropped the held block, so red is selected again before the palette reopens.
            qp.SelectQuickItemByIndex(0);
            Input.SetMouseButton(1, true);
            EngineHost.Step();
            Assert.False(ConstructionManager.isInRotateMode); // opening leaves rotate mode
            // (-1, 0) is the fourth item, Clear.
            Touch(radial, -1, 0); // clear: a frame later it starts selecting
            Assert.IsType<BuildToolActionClear>(ssm.selectAction);
            Assert.True(ssm.isPhaseSelect && ssm.pcWandOn);
            // Red is the block last selected on the quick bar.
            Assert.Equal(VoxelType.blockRed, ssm.lastUsedVoxel);
            Assert.Equal(VoxelType.invalid, ConstructionManager.selectedConstructionType);
            Assert.False(tool.IsOn);
            Input.SetMouseButton(1, false);
            EngineHost.Step();
            // The list has gathered logged exceptions since the scene was built.
            Assert.Empty(errs);
        }
    }
}
