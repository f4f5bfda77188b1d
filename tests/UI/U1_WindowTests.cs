using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.UI
{
    public class U1_Tests : EngineTest
    {
        static void ResetUi()
        {
            WindowManager.stack.Clear();
            WindowManager.nonWindowStack.Clear();
            SingleWindow<ModalWindow>.instance = null;
            SingleWindow<LevelUpScreen>.instance = null;
            SingleModalContent<DialogBox>.instance = null;
            SingleMonoBehaviour<GameStateManager>.instance = null;
        }

        [Fact]
        public void U1_WindowsPushAndPopOnTheStack()
        {
            ResetUi();
            var gsm = Add<GameStateManager>();
            Add<LevelUpScreen>().gameObject.SetActive(false);
            var modal = Add<ModalWindow>();
            modal.gameObject.SetActive(false);
            var a = Add<Window>("A");
            var b = Add<Window>("B");
            EngineHost.Step(1);

            a.Push();
            Assert.True(gsm.menuOn && a.IsOpen && a.gameObject.activeSelf);
            b.Push();
            Assert.True(b.IsOpen && !a.gameObject.activeSelf);
            a.Pop(); // not on top: ignored
            Assert.Equal(2, WindowManager.stack.Count);
            b.Pop();
            Assert.True(a.IsOpen && a.gameObject.activeSelf && !b.gameObject.activeSelf);
            b.ReplaceTop();
            Assert.Single(WindowManager.stack);
            Assert.True(b.IsOpen);
            b.Pop();
            Assert.False(WindowManager.hasOpenWindow || gsm.menuOn);

            // escape-all stops at a window that escape may not pop; a network error pops the top
            var c = Add<Window>("C");
            a.Push(); b.Push(); c.Push();
            b.escapePopsThis = false;
            WindowManager.PopAllWindows();
            Assert.True(b.IsOpen && b.gameObject.activeSelf);
            WindowManager.NetworkErrorForWindows();
            Assert.True(a.IsOpen && WindowManager.stack.Count == 1);
        }

        static T Ui<T>(string name) where T : Component => new GameObject(name, typeof(RectTransform)).AddComponent<T>();

        static T Child<T>(Component parent, string name) where T : Component
        {
            var c = new GameObject(name).AddComponent<T>();
            c.transform.SetParent(parent.transform, false);
            return c;
        }

        ModalWindow MakeModal()
        {
            var modal = Add<ModalWindow>();
            Set(modal, "grayBar", new GameObject("gray"));
            Set(modal, "bottomBar", Child<ModalBottomBar>(modal, "bar"));
            Set(modal, "closeButton", Child<Button>(modal, "close"));
            modal.gameObject.SetActive(false);
            return modal;
        }

        [Fact]
        public void U1_DialogBoxModalAndSpinner()
        {
            ResetUi();
            var gsm = Add<GameStateManager>();
            Add<LevelUpScreen>().gameObject.SetActive(false);
            var modal = MakeModal();
            var dlg = Add<DialogBox>();
            foreach (var f in new[] { "messageField", "acceptLabel", "rejectLabel" }) Set(dlg, f, Child<TextMeshProUGUI>(dlg, f));
            foreach (var f in new[] { "acceptButton", "rejectButton" }) Set(dlg, f, Child<Button>(dlg, f));
            var win = Add<Window>("Shop");
            EngineHost.Step(1);
            win.Push();

            int yes = 0, no = 0;
            dlg.Open("Buy?", () => yes++, "Yes", () => no++);
            Assert.True(modal.IsOpen && dlg.isOpen && win.gameObject.activeSelf); // modal keeps the window below shown
            Assert.Equal("Buy?", Get<TextMeshProUGUI>(dlg, "messageField").text);
            Assert.Equal("No", Get<TextMeshProUGUI>(dlg, "rejectLabel").text);
            dlg.ExecuteOnAccept();
            Assert.Equal((1, 0), (yes, no));
            Assert.True(win.IsOpen && !dlg.isOpen && !modal.gameObject.activeSelf);

            // An error dialog blocks normal dialogs until it is answered
            dlg.OpenErrorDialog("Lost connection", () => yes++, "Retry", () => no++, "Quit");
            dlg.Open("Buy again?", () => yes += 10, "Yes");
            Assert.True(dlg.IsErrorAndOpen && modal.ErrorDialogIsOpen);
            Assert.Equal("Lost connection", Get<TextMeshProUGUI>(dlg, "messageField").text);
            Assert.False(Get<Button>(dlg, "rejectButton").gameObject.activeSelf);
            dlg.ExecuteOnAccept();
            Assert.Equal(2, yes);

            // Fatal from a worker thread opens at the next drain (NetworkManager.LateUpdate)
            SyncContext.Install();
            var worker = new System.Threading.Thread(() => DialogBox.Fatal("Corrupt save"));
            worker.Start();
            worker.Join();
            Assert.False(dlg.isOpen);
            SyncContext.Update();
            Assert.True(dlg.IsErrorAndOpen && !modal.closeButton.gameObject.activeSelf);
            Assert.Equal("Corrupt save", Get<TextMeshProUGUI>(dlg, "messageField").text);
        }

        [Fact]
        public void U1_SpinnerAndAlerts()
        {
            ResetUi();
            SingleMonoBehaviour<LoadingSpinner>.instance = null;
            var gsm = Add<GameStateManager>();
            var spinner = Ui<LoadingSpinner>("spinner");
            var icon = new GameObject("icon").AddComponent<RectTransform>();
            Set(spinner, "spinnerIcon", icon);
            var win = Ui<Window>("Store");
            win.transform.SetParent(new GameObject("canvas").transform, false);
            Add<LevelUpScreen>().gameObject.SetActive(false);
            EngineHost.Step(1);
            Assert.False(spinner.gameObject.activeSelf); // hidden at Start
            win.Push();
            bool loaded = false;
            spinner.StartSpinner(() => loaded);
            spinner.StartSpinner();
            EngineHost.RunFor(0.35f);
            Assert.True(spinner.IsSpinning && spinner.transform.parent == win.transform.parent);
            Assert.NotEqual(0f, icon.localEulerAngles.z);
            spinner.StopSpinner(); // the restart replaced the first start, so one stop ends it
            Assert.False(spinner.IsSpinning || spinner.gameObject.activeSelf);
            spinner.StartSpinner(() => loaded);
            loaded = true;
            EngineHost.RunFor(0.4f);
            Assert.False(spinner.IsSpinning);
            spinner.StartSpinner();
            gsm.TurnOffMenus();
            EngineHost.Step(2);
            Assert.False(spinner.IsSpinning); // menus off hides and stops it

            // New-item alerts persist through PlayerPrefs
            NewAlertManager.SetState("skin_red", NewAlertState.Visited);
            Assert.Equal(NewAlertState.Unvisited, NewAlertManager.GetState("skin_blue"));
            PlayerPrefs.Save();
            EngineHost.Reset(); // restart: the alert is read back from the prefs file
            typeof(NewAlertManager).GetField("newAlertsDictionary", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            Assert.True(NewAlertManager.HasEntry("skin_red") && !NewAlertManager.HasEntry("skin_blue"));
            Assert.Equal(NewAlertState.Visited, NewAlertManager.GetState("skin_red"));
        }
    }
}
