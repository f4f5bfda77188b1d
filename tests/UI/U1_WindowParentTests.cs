/*
 * Checks that a window loader creates its listed windows under the parent it is given. It also
 * checks that a parent toggle on the same object hides that parent once no window is open and
 * shows it again when a window is pushed. The test clears the window stacks and singleton
 * instances first, then adds a game state manager, a hidden level-up screen and a hidden modal
 * window before building the loader.
 */
using UnityEngine;
using Xunit;

namespace Tests.UI
{
    public class U1_WindowParentTests : EngineTest
    {
        [Fact]
        public void U1_LoadedWindowReopensItsHiddenParent()
        {
            WindowManager.stack.Clear(); WindowManager.nonWindowStack.Clear();
            SingleWindow<ModalWindow>.instance = null; SingleWindow<LevelUpScreen>.instance = null;
            SingleMonoBehaviour<GameStateManager>.instance = null;
            Add<GameStateManager>(); Add<LevelUpScreen>().gameObject.SetActive(false); Add<ModalWindow>().gameObject.SetActive(false);
            var parent = new GameObject("Windows");
            // The loader's object starts inactive, so both components get their fields assigned
            // before they first run on activation.
            var scene = new GameObject("Loader"); scene.SetActive(false);
            var loader = scene.AddComponent<WindowLoader>();
            loader.windowParent = parent.transform;
            loader.windowList = new System.Collections.Generic.List<Window> { Gameplay.G1_Tests.Fill(EngineHost.CreatePrefab("Shop", typeof(RectTransform), typeof(Window)).GetComponent<Window>(), 0) };
            var toggle = scene.AddComponent<WindowParentToggle>();
            toggle.windowParent = parent; toggle.windowLoader = loader;
            scene.SetActive(true);
            EngineHost.Step(1);

            var shop = Assert.Single(loader.loadedWindows);
            Assert.Same(parent.transform, shop.transform.parent);
            // Push then Pop leaves the window stack empty, which is what the toggle reacts to.
            shop.Push(); shop.Pop();
            Assert.False(parent.activeSelf); // no window open: the parent hides
            shop.Push(); // pushed while the parent is hidden: it shows again
            Assert.True(parent.activeSelf && shop.gameObject.activeInHierarchy);
        }
    }
}
