using UnityEngine;
using UnityEngine.EventSystems;
using UnityStandardAssets.CrossPlatformInput;
using Xunit;
using static Tests.Gameplay.G11_Tests;

namespace Tests.Gameplay
{
    public class G12_LongPressTests : EngineTest
    {
        [Fact]
        public void G12_TouchPadTapPlacesAndLongPressDeletesTheHeldBlock()
        {
            var red = MetaOf(VoxelType.blockRed, 5);
            Prefabs(VoxelType.blockRed);
            var qp = BuildScene(); // the owner builds: the pad may place and delete
            var errs = Errors();
            qp.SetQuickItems(new[] { red }); qp.SelectQuickItemByIndex(0);
            MobileConstructionController.instance.UE_PaintButtonAction(); // one block under the screen centre
            var me = new GameObject("me"); me.SetActive(false); // the local player (its body asleep here)
            PlayerCharacter.localInstance = me.AddComponent<PlayerCharacter>();
            var pad = Add<TouchPad>();
            pad.controlType = TouchPad.ControlType.Camera;
            var centre = new Vector2(Screen.width / 2f, Screen.height / 2f);
            var at = new PointerEventData(null) { position = centre };
            Input.mousePosition = centre;
            Vector3[] Tops() => System.Array.ConvertAll(Blocks(), b => b.transform.position);

            pad.OnPointerDown(at); pad.OnPointerUp(at); // a quick tap builds on the block
            EngineHost.Step(2);
            Assert.Equal(new[] { new Vector3(1, 1, 1), new Vector3(1, 3, 1) }, Tops());

            Input.SetMouseButton(0, true); // held on the top block: gone after 0.75 s
            pad.OnPointerDown(at);
            EngineHost.RunFor(0.5f);
            Assert.Equal(2, Blocks().Length);
            EngineHost.RunFor(0.4f);
            Assert.Equal(new[] { new Vector3(1, 1, 1) }, Tops());
            EngineHost.RunFor(1f); // one delete per press
            Input.SetMouseButton(0, false);
            pad.OnPointerUp(at); // too long for a tap: nothing placed
            EngineHost.Step(2);
            Assert.Single(Blocks());
            UndoStack.Undo(); // the deleted block is one undo step
            EngineHost.Step(2);
            Assert.Equal(2, Blocks().Length);

            Input.SetMouseButton(0, true); // a press that slides off the block is no delete
            pad.OnPointerDown(at);
            EngineHost.Step();
            Input.mousePosition = new Vector2(0, 0);
            EngineHost.RunFor(1f);
            Input.SetMouseButton(0, false);
            pad.OnPointerUp(new PointerEventData(null) { position = Vector2.zero });
            EngineHost.Step(2);
            Assert.Equal(2, Blocks().Length);

            GameStateManager.gameState = GameState.lobby; // not building: a tap does not build
            Input.mousePosition = centre;
            pad.OnPointerDown(at); pad.OnPointerUp(at);
            EngineHost.Step(2);
            Assert.Equal(2, Blocks().Length);
            Assert.Empty(errs);
            PlayerCharacter.localInstance = null; GameStateManager.gameState = GameState.earlyMenus;
        }
    }
}
