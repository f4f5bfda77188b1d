/*
 * Exercises the build selection tools on a stack of two painted red blocks, one at (1,1,1) and one
 * at (1,3,1). A tap selects the top block, and a move places it where the build cursor points
 * after the camera shifts. A replace swaps the selected block's kind for the palette's current
 * block. Each action is checked to be undone by a single Undo call, and no errors may be logged.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using static Tests.Gameplay.G11_Tests;

namespace Tests.Gameplay
{
    public class G11_SelectionTests : EngineTest
    {
        /// <summary>
        /// Sorts block positions by x, then y, so the asserts do not depend on the order Blocks()
        /// returns. After the move, (1,1,1) sorts before (5,1,1).
        /// </summary>
        static Vector3[] At() => Blocks().Select(b => b.transform.position).OrderBy(p => p.x).ThenBy(p => p.y).ToArray();

        [Fact]
        public void G11_SelectionMovesAndReplacesBlocksWithOneUndoEach()
        {
            var red = MetaOf(VoxelType.blockRed, 5); var blue = MetaOf(VoxelType.blockBlue, 3);
            Set(red, "friendlyId", "r"); Set(blue, "friendlyId", "b");
            Prefabs(VoxelType.blockRed, VoxelType.blockBlue);
            var qp = BuildScene();
            var mcc = MobileConstructionController.instance;
            Get<Component>(BuildPaletteController.instance, "blockExtraTextLabel").transform.SetParent(BuildPaletteController.instance.transform); // its row in the prefab
            var errs = Errors();
            qp.SetQuickItems(new[] { red });
            qp.SelectQuickItemByIndex(0);
            // The palette's open group holds both kinds, with red current, so the replace step has
            // a group to take the new kind from.
            var bricks = ScriptableObject.CreateInstance<BlockGroup>(); bricks.metadataList = new System.Collections.Generic.List<BuildToolItemMetadata> { red, blue };
            Set(BuildPaletteGroup.CurrentGroup, "groupInfo", bricks); Set(BuildPaletteGroup.CurrentGroup, "currentMetadata", red); // the palette's open group, on the red block
            // Two paints stack the blocks, giving positions (1,1,1) and (1,3,1).
            mcc.UE_PaintButtonAction(); mcc.UE_PaintButtonAction();
            mcc.SetSelectState();
            TapMode();
            Tap(); // selects the top block
            var sel = BuildSelectionController.instance; var confirm = BuildSelectionConfirm.instance;
            var cam = CameraManager.instance.transform;

            sel.UE_DoMoveAction(); // its preview follows the build cursor
            // With the camera at x 5, the moved block ends up at (5,1,1) on the ground, beside the
            // block left behind.
            cam.position = new Vector3(5, 11, 1);
            // The frames let the preview follow the cursor before the move is confirmed.
            EngineHost.Step(2);
            confirm.UE_ConfirmSelection();
            EngineHost.Step(2);
            Assert.Equal(new[] { new Vector3(1, 1, 1), new Vector3(5, 1, 1) }, At());
            // Confirming the move also empties the selection.
            Assert.Empty(ConstructionManager.SelectedBlockList);
            mcc.Undo(); // one step puts it back
            EngineHost.Step(2);
            Assert.Equal(new[] { new Vector3(1, 1, 1), new Vector3(1, 3, 1) }, At());

            // Putting the camera back over the stack makes the next tap land on the top block
            // again.
            cam.position = new Vector3(1, 11, 1);
            EngineHost.Step(2);
            Tap(); // selects the top block again
            sel.UE_DoReplaceAction();
            Assert.True(SelectionStateManager.instance.isPhaseChoose);
            Tap(); // picks the selected red block as the kind to replace
            // Only the selected block counts, even though the lower block is also red.
            Assert.Equal(1, SelectionStateManager.instance.ReplaceCount);
            confirm.UE_ConfirmSelection();
            Assert.True(SelectionStateManager.instance.isPhaseReplace);
            var item = new GameObject("blue", typeof(RectTransform)).AddComponent<BuildPaletteItem>();
            item.SetVoxelMetadata(blue);
            BuildPaletteGroup.CurrentGroup.SetBlock(item); // the palette's blue block is the new kind
            // The second confirm applies the replacement with the kind now current in the palette.
            confirm.UE_ConfirmSelection();
            EngineHost.Step(2);
            // Ordered by height, the bottom block stays red and the top one turns blue, and
            // neither block moves.
            Assert.Equal(new[] { VoxelType.blockRed, VoxelType.blockBlue }, Blocks().OrderBy(b => b.transform.position.y).Select(b => b.voxelType));
            Assert.Equal(new[] { new Vector3(1, 1, 1), new Vector3(1, 3, 1) }, At());
            // The replace is also a single undo step, after which both blocks are red again.
            mcc.Undo();
            EngineHost.Step(2);
            Assert.All(Blocks(), b => Assert.Equal(VoxelType.blockRed, b.voxelType));
            Assert.Empty(errs);
        }
    }
}
